// Stand-in for the Unity engine (UnityEngine.Object): the base of engine objects, with Unity's
// "destroyed equals null" comparison and end-of-frame Destroy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Destroyed objects equal null and test false; Destroy is queued on the player loop,
	/// DestroyImmediate acts at once.
	/// </summary>
	public class Object
	{
		private static int nextInstanceId = 1;
		private readonly int instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
		private string _name;

		internal bool IsDestroyed;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj != null)
				PlayerLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (obj != null)
				obj.DestroyNow();
		}

		public static Object Instantiate(Object original)
		{
			return ObjectCloner.Clone(original);
		}

		/// <summary>
		/// Unity keeps the object when a new scene loads; here this does nothing.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		internal virtual void DestroyNow()
		{
			IsDestroyed = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return GameObject.All.Where(g => g.activeInHierarchy)
				.SelectMany(g => g.Components).OfType<T>().ToArray();
		}

		public static implicit operator bool(Object exists)
		{
			return !ReferenceEquals(exists, null) && !exists.IsDestroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = ReferenceEquals(x, null) || x.IsDestroyed;
			bool yNull = ReferenceEquals(y, null) || y.IsDestroyed;
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && IsDestroyed;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", name, GetType().FullName);
		}
	}
}
