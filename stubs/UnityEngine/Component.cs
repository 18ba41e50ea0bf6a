// Stand-in for the Unity engine (UnityEngine.Component, Behaviour): a part of a GameObject.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Components forward lookups and their name to their GameObject; destroying one removes it
	/// from that object's list and, for scripts, from the player loop.
	/// </summary>
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public override string name
		{
			get { return gameObject != null ? gameObject.name : base.name; }
			set { if (gameObject != null) gameObject.name = value; else base.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return gameObject.GetComponentInParent<T>();
		}

		internal override void DestroyNow()
		{
			if (IsDestroyed)
				return;
			if (this is Transform)
				throw new InvalidOperationException("Destroying the transform component is not allowed.");
			var behaviour = this as MonoBehaviour;
			if (behaviour != null)
				PlayerLoop.Removed(behaviour);
			gameObject.Components.Remove(this);
			base.DestroyNow();
		}
	}

	public class Behaviour : Component
	{
		private bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				var behaviour = this as MonoBehaviour;
				if (behaviour != null && gameObject.activeInHierarchy)
					PlayerLoop.EnabledChanged(behaviour, value);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return _enabled && gameObject != null && gameObject.activeInHierarchy; }
		}
	}
}
