// Stand-in for the Unity engine (UnityEngine.GameObject): a named object holding components in a
// transform hierarchy; every live one is known to the player loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Each GameObject starts with its Transform and joins a shared list that the static finds
	/// search; adding scripts or changing activity is reported to the player loop.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> All = new List<GameObject>();
		internal readonly List<Component> Components = new List<Component>();
		private bool _activeSelf = true;

		/// <summary>An asset loaded from a bundle (a prefab): never part of the running scene.</summary>
		internal bool IsAsset;

		public GameObject(string name)
		{
			this.name = name;
			tag = "Untagged";
			transform = new Transform();
			transform.gameObject = this;
			Components.Add(transform);
			lock (All)
				All.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var type in components)
				AddComponent(type);
		}

		public Transform transform { get; private set; }
		public string tag { get; set; }
		public int layer { get; set; }
		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get { return !IsAsset && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy)
				PlayerLoop.ActiveChanged(this, activeInHierarchy);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(required.Required) == null)
					AddComponent(required.Required);
			var component = (Component)Activator.CreateInstance(componentType, true);
			component.gameObject = this;
			Components.Add(component);
			var behaviour = component as MonoBehaviour;
			if (behaviour != null && activeInHierarchy)
				PlayerLoop.Awaken(behaviour);
			return component;
		}

		public T GetComponent<T>()
		{
			return Components.OfType<T>().FirstOrDefault();
		}

		public Component GetComponent(Type type)
		{
			return Components.FirstOrDefault(type.IsInstanceOfType);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return transform.SelfAndDescendants()
				.Where(t => includeInactive || t.gameObject.activeInHierarchy)
				.SelectMany(t => t.gameObject.Components.OfType<T>()).ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var found = t.gameObject.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}

		public static GameObject Find(string name)
		{
			lock (All)
				return All.FirstOrDefault(g => g.activeInHierarchy && (g.name == name || g.transform.Path().EndsWith("/" + name)));
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		/// <summary>
		/// An undefined tag just gives no match here, while Unity throws for a tag the project does
		/// not define.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			lock (All)
				return All.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
		}

		internal override void DestroyNow()
		{
			if (IsDestroyed)
				return;
			foreach (Transform child in transform.Children.ToArray())
				child.gameObject.DestroyNow();
			foreach (var component in Components.ToArray())
				if (component != transform)
					component.DestroyNow();
			transform.SetParent(null);
			transform.IsDestroyed = true;
			base.DestroyNow();
			lock (All)
				All.Remove(this);
		}
	}
}
