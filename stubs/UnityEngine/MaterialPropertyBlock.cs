// Stand-in for the Unity engine (UnityEngine.MaterialPropertyBlock): named shader values that a
// renderer uses over its material's own.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Values share one name-keyed dictionary; a missing name or one holding another type reads as
	/// the default.
	/// </summary>
	public sealed class MaterialPropertyBlock
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void Clear()
		{
			values.Clear();
		}

		public void SetTexture(string name, Texture value)
		{
			values[name] = value;
		}

		public void SetVector(string name, Vector4 value)
		{
			values[name] = value;
		}

		public void SetColor(string name, Color value)
		{
			values[name] = value;
		}

		public Texture GetTexture(string name)
		{
			return Get<Texture>(name);
		}

		public Vector4 GetVector(string name)
		{
			return Get<Vector4>(name);
		}

		public Color GetColor(string name)
		{
			return Get<Color>(name);
		}

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			values.Clear();
			if (other != null)
				foreach (var pair in other.values)
					values[pair.Key] = pair.Value;
		}

		private T Get<T>(string name)
		{
			object value;
			return values.TryGetValue(name, out value) && value is T ? (T)value : default(T);
		}
	}
}
