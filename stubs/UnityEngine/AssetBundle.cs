// Stand-in for the Unity engine (UnityEngine.AssetBundle): a file of assets built for the player.
// Unity's serialized bundle format is not rebuilt; a bundle file here is JSON listing its prefabs:
//   {"assets":[{"name":"Shop03","active":true,"components":["ShopController"],
//               "position":[0,0,0],"children":[{"name":"EventEnvironment"}]}]}
// Components are named by type (full name or plain name). Loaded prefabs are assets: they are
// not in the scene and wake nothing until instantiated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			var bundle = new AssetBundle();
			bundle.name = Path.GetFileNameWithoutExtension(path);
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
			{
				foreach (JsonElement asset in document.RootElement.GetProperty("assets").EnumerateArray())
				{
					GameObject prefab = Build(asset, null);
					bundle.assets[prefab.name] = prefab;
				}
			}
			return bundle;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			Object asset;
			// Only the prefab's own name is matched, ignoring case, whereas Unity also accepts the
			// asset's full path in the bundle.
			return assets.TryGetValue(name, out asset) ? asset as T : null;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (var asset in assets.Values)
					DestroyImmediate(asset);
			assets.Clear();
		}

		private static GameObject Build(JsonElement spec, Transform parent)
		{
			var go = new GameObject(spec.GetProperty("name").GetString());
			if (parent == null)
				go.IsAsset = true;
			else
				go.transform.SetParent(parent, false);
			JsonElement value;
			if (spec.TryGetProperty("active", out value) && !value.GetBoolean())
				go.SetActive(false);
			if (spec.TryGetProperty("position", out value))
			{
				float[] p = value.EnumerateArray().Select(v => v.GetSingle()).ToArray();
				go.transform.localPosition = new Vector3(p[0], p[1], p[2]);
			}
			if (spec.TryGetProperty("components", out value))
				foreach (JsonElement typeName in value.EnumerateArray())
					go.AddComponent(FindComponentType(typeName.GetString()));
			if (spec.TryGetProperty("children", out value))
				foreach (JsonElement child in value.EnumerateArray())
					Build(child, go.transform);
			return go;
		}

		private static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (System.Reflection.ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		private static Type FindComponentType(string typeName)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(assembly => LoadableTypes(assembly))
				.FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.FullName == typeName || t.Name == typeName));
			if (type == null)
				throw new InvalidDataException("No component type " + typeName);
			return type;
		}
	}
}
