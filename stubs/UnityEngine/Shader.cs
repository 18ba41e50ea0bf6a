// Stand-in for the Unity engine (UnityEngine.Shader): shaders known by name. Any name is found
// (the project's shaders are not here to check against); one object per name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();

		private Shader(string name)
		{
			this.name = name;
		}

		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			lock (Loaded)
			{
				Shader shader;
				if (!Loaded.TryGetValue(name, out shader))
					Loaded[name] = shader = new Shader(name);
				return shader;
			}
		}
	}
}
