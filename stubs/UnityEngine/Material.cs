// Stand-in for the Unity engine (UnityEngine.Material): a material holds its textures by property
// name; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material(Shader shader)
		{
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
