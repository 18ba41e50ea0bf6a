// Stand-in for the Unity engine (UnityEngine.Object.Instantiate): copies a GameObject with its
// children and components; fields that point into the copied hierarchy point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Cloning builds the copied hierarchy and blank components first while mapping each original
	/// to its copy, then copies component fields, swapping references into the copy for their
	/// counterparts, and awakens scripts last.
	/// </summary>
	internal static class ObjectCloner
	{
		public static Object Clone(Object original)
		{
			var component = original as Component;
			GameObject source = component != null ? component.gameObject : original as GameObject;
			// Unity's Instantiate also copies other objects, such as materials; this stub throws
			// for anything but a GameObject or component.
			if (source == null)
				throw new ArgumentException("Instantiate copies GameObjects and their components only.");

			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyHierarchy(source, null, map);
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>())
				PlayerLoop.Awaken(behaviour);
			return component != null ? map[component] : copy;
		}

		private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name);
			copy.tag = source.tag;
			copy.layer = source.layer;
			if (!source.activeSelf)
				copy.SetActive(false);
			map[source] = copy;
			map[source.transform] = copy.transform;
			if (parent != null)
				copy.transform.SetParent(parent, false);
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (var component in source.Components)
			{
				if (component is Transform)
					continue;
				var clone = (Component)Activator.CreateInstance(component.GetType(), true);
				clone.gameObject = copy;
				copy.Components.Add(clone);
				map[component] = clone;
			}
			foreach (Transform child in source.transform)
				CopyHierarchy(child.gameObject, copy.transform, map);
			return copy;
		}

		private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			// The player loop's own state (MonoBehaviour) and the owner (Component) are not copied.
			for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
				if (type != typeof(MonoBehaviour))
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						field.SetValue(to, Remap(field.GetValue(from), map));
		}

		private static object Remap(object value, Dictionary<Object, Object> map)
		{
			var obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			var array = value as Array;
			if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			var list = value as IList;
			if (list != null && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list)
					copy.Add(Remap(item, map));
				return copy;
			}
			var dictionary = value as IDictionary;
			if (dictionary != null && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[1]))
			{
				var copy = (IDictionary)Activator.CreateInstance(value.GetType());
				foreach (DictionaryEntry entry in dictionary)
					copy.Add(entry.Key, Remap(entry.Value, map));
				return copy;
			}
			return value;
		}
	}
}
