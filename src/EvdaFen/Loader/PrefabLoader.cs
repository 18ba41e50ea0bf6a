using System.Collections;
using System.IO;
using EvdaFen.IO;
using UnityEngine;

namespace EvdaFen.Loader
{
	/// <summary>
	/// Loads the prefab of an asset bundle, one shared loader per identifier. A bundle named
	/// "Project/AssetBundles/Shop03/Shop03_L02" is the downloaded file "Shop03_L02.assetbundle" in
	/// the streaming assets, holding the prefab "Shop03_L02".
	/// </summary>
	public class PrefabLoader : AbstractLoader
	{
		public string AssetBundleName { get; private set; }
		public GameObject Prefab { get; private set; }

		/// <summary>Whether an uncompressed bundle may be loaded as it is.</summary>
		public bool AllowUncompressed { get; private set; }

		private AssetBundle _assetBundle;

		public static PrefabLoader GetOrCreate(string identifier, string assetBundleName)
		{
			var loader = GetOrCreate<PrefabLoader>(identifier);
			// A loader already holding another bundle under this identifier drops it first.
			if (loader.AssetBundleName != assetBundleName && loader.Started)
			{
				loader.UnloadAll();
				loader = GetOrCreate<PrefabLoader>(identifier);
			}
			loader.AssetBundleName = assetBundleName;
			return loader;
		}

		/// <summary>Loads in the calling frame: the returned enumerator finishes without waiting.</summary>
		public IEnumerator Load(bool allowUncompressed)
		{
			AllowUncompressed = allowUncompressed;
			return base.Load(false);
		}

		protected override IEnumerator StartLoad(bool async = false)
		{
			string prefabName = Path.GetFileName(AssetBundleName);
			string path = StoragePath.Instance.GetStreamingAssetsPath(prefabName + ".assetbundle");
			_assetBundle = AssetBundle.LoadFromFile(path);
			if (_assetBundle == null)
			{
				ThrowError("No asset bundle " + AssetBundleName);
			}
			Prefab = _assetBundle.LoadAsset<GameObject>(prefabName);
			if (Prefab == null)
			{
				ThrowError(AssetBundleName + " holds no prefab " + prefabName);
			}
			Progress = 1f;
			yield break;
		}

		protected override void OnAllReleased(ReferenceCounter referenceCounter)
		{
			base.OnAllReleased(referenceCounter);
			if (_assetBundle != null)
			{
				_assetBundle.Unload(true);
				_assetBundle = null;
			}
			Prefab = null;
		}
	}
}
