// Stand-in for the Unity engine (UnityEngine.Material): a material holds its textures and numbers by
// property name, and has the properties set on it; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Material(Shader shader)
		{
		}

		public Material(Material source)
		{
			name = source.name;
			textures = new Dictionary<string, Texture>(source.textures);
			floats = new Dictionary<string, float>(source.floats);
		}

		public bool HasProperty(string name)
		{
			return textures.ContainsKey(name) || floats.ContainsKey(name);
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
		}

		public Texture GetTexture(string name)
		{
			Texture value;
			textures.TryGetValue(name, out value);
			return value;
		}
	}
}
