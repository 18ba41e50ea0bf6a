using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvdaFen.Efa.Character;
using EvdaFen.Fob;
using EvdaFen.Imaging;
using UnityEngine;

namespace EvdaFen.Efa
{
	/// <summary>
	/// Builds scene objects from a preloaded EfaBundle: a root with EfaRootComponent, one part per
	/// mesh .fob (a skinned renderer, a material with the part's default shader and the bundle's
	/// texture, MaterialComponent), and one animation clip per animation .fob.
	/// </summary>
	public class EfaAssetImporter
	{
		public class ImportOptions
		{
			public bool IgnoreAsset;
			public bool IgnoreMesh;
			public bool IgnoreMorph;
			public bool IgnoreTexture;
			public bool IgnoreAnimation;

			/// <summary>Textures are made non-readable (their pixels freed from memory) after upload.</summary>
			public bool MakeNonReadable = true;
			public int TextureMipLevel;
			public int MinTextureRes;

			/// <summary>When set, the asset is imported into this component instead of a new root.</summary>
			public EfaRootComponent EfaComponent;

			/// <summary>
			/// The rig the clips are made for. A .fob's data is kept as FobLoader reads it, so a
			/// clip holds no curves and these settings only name and key it.
			/// </summary>
			public Transform AnimationRoot;
			public EfaRootComponent BodyComponent;
			public EfaRootComponent HeadComponent;
			public AnimLayers AnimationLayers = AnimLayers.All;
			public bool CombineLayers = true;
			public bool MecanimAnimation;
			public bool WithUnknownLayer;
		}

		public GameObject EfaGameObject { get; private set; }
		public EfaRootComponent EfaComponent { get; private set; }
		public List<Dictionary<AnimLayers, AnimationClip>> AnimationClips { get; private set; }

		private EfaBundle _efa;

		public EfaAssetImporter()
		{
			AnimationClips = new List<Dictionary<AnimLayers, AnimationClip>>();
		}

		public void Import(EfaBundle efa, ImportOptions options = null)
		{
			_efa = efa;
			options = options ?? new ImportOptions();
			if (!options.IgnoreAsset)
			{
				ImportAsset(options);
			}
			if (!options.IgnoreAnimation)
			{
				ImportAnimationClips(options);
			}
		}

		private void ImportAsset(ImportOptions options)
		{
			if (options.EfaComponent != null)
			{
				EfaComponent = options.EfaComponent;
				EfaGameObject = EfaComponent.gameObject;
			}
			else
			{
				EfaGameObject = new GameObject(_efa.AssetId);
				EfaComponent = EfaGameObject.AddComponent<EfaRootComponent>();
			}

			var textures = new Dictionary<string, Texture2D[]>(StringComparer.OrdinalIgnoreCase);
			if (!options.IgnoreTexture)
			{
				foreach (KeyValuePair<string, TextureDecoder> decoded in _efa.DecompressedTextures)
				{
					var created = new Texture2D[decoded.Value.TextureCount];
					for (int i = 0; i < created.Length; i++)
					{
						created[i] = decoded.Value.CreateTexture(false, options.MakeNonReadable, i, (uint)options.TextureMipLevel, options.MinTextureRes);
						created[i].name = i == 0 ? decoded.Key : decoded.Key + "_" + i;
						EfaComponent.Textures.Add(created[i]);
					}
					textures[Path.GetFileName(decoded.Key)] = created;
				}
			}

			// One part per mesh .fob, named after the file. The parts are the asset's nodes: the
			// rig and the locators find them among the bones by name.
			foreach (FobLoader fob in _efa.FobLoaders.Where(fob => !fob.isAnimation))
			{
				string partName = Path.GetFileNameWithoutExtension(fob.Filename);
				if (EfaComponent.Bones.ContainsKey(partName))
				{
					continue;
				}
				var part = new GameObject(partName);
				part.transform.SetParent(EfaGameObject.transform, false);
				EfaComponent.Bones.Add(partName, part.transform);
				if (!options.IgnoreMesh)
				{
					ImportMesh(part, textures);
				}
			}
		}

		private void ImportMesh(GameObject part, Dictionary<string, Texture2D[]> textures)
		{
			var mesh = new Mesh();
			mesh.name = part.name;
			EfaComponent.Meshes.Add(mesh);

			var material = new Material(EfaLoader.GetShader(EfaLoader.GetDefaultShaderName(part.name)));
			material.name = part.name;
			Texture2D[] partTextures;
			// The texture named like the part, else the bundle's first texture.
			if (!textures.TryGetValue(part.name, out partTextures))
			{
				partTextures = textures.Values.FirstOrDefault();
			}
			if (partTextures != null)
			{
				material.SetTexture("_MainTex", partTextures[0]);
				if (partTextures.Length > 1)
				{
					material.SetTexture("_Alpha", partTextures[1]);
				}
			}

			var skinned = part.AddComponent<SkinnedMeshRenderer>();
			skinned.sharedMesh = mesh;
			skinned.rootBone = EfaGameObject.transform;
			skinned.sharedMaterial = material;
			EfaComponent.SkinnedMeshRenderers.Add(skinned);

			var materialComponent = part.AddComponent<MaterialComponent>();
			materialComponent.Material = material;
			materialComponent.MaterialBaseTexture = partTextures != null ? partTextures[0] : null;
			EfaComponent.Parts.Add(materialComponent);
		}

		/// <summary>
		/// Adds one dictionary per animation .fob of the bundle, holding its clip under the
		/// requested layers. The clip is named after the asset and the layers, the name the
		/// service's caches know it by.
		/// </summary>
		public void ImportAnimationClips(ImportOptions options)
		{
			foreach (FobLoader fob in _efa.FobLoaders.Where(fob => fob.isAnimation))
			{
				var clip = new AnimationClip();
				string clipName = AnimationClipBuilder.GetAnimationClipName(_efa.AssetId, options.AnimationLayers);
				clip.name = string.IsNullOrEmpty(clipName) ? _efa.AssetId : clipName;
				var clips = new Dictionary<AnimLayers, AnimationClip>();
				clips.Add(options.AnimationLayers, clip);
				AnimationClips.Add(clips);
			}
		}

		public static class AnimationClipBuilder
		{
			/// <summary>The name of the clip of an animation asset for the given layers; empty for no layer.</summary>
			public static string GetAnimationClipName(string animationAssetName, AnimLayers layers)
			{
				if (layers == 0)
				{
					return string.Empty;
				}
				return string.Format("{0}@{1}", animationAssetName, layers);
			}
		}
	}
}
