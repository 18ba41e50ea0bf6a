using System;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Efa.Character;
using EvdaFen.Fob;
using EvdaFen.Imaging;
using UnityEngine;

namespace EvdaFen.Efa
{
	/// <summary>
	/// Builds scene objects from a preloaded EfaBundle: a root with EfaRootComponent, the bones of
	/// its skeleton, one part per mesh (renderer, material with the part's default shader and the
	/// bundle's texture, MaterialComponent), and animation clips from its animation .fob files.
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

			/// <summary>The object whose Animation plays the clips; curve paths are relative to it.</summary>
			public Transform AnimationRoot;
			public EfaRootComponent BodyComponent;
			public EfaRootComponent HeadComponent;
			public AnimLayers AnimationLayers = AnimLayers.All;

			/// <summary>One clip for all the requested layers, instead of one clip per layer.</summary>
			public bool CombineLayers = true;
			public bool MecanimAnimation;

			/// <summary>Tracks that name no layer are kept too (under layer 0 when not combined).</summary>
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
					textures[decoded.Key] = created;
				}
			}

			foreach (FobLoader fob in _efa.FobLoaders.Where(fob => !fob.isAnimation))
			{
				ImportBones(fob);
			}
			if (options.IgnoreMesh)
			{
				return;
			}
			foreach (FobLoader fob in _efa.FobLoaders.Where(fob => !fob.isAnimation))
			{
				foreach (FobMesh mesh in fob.Meshes)
				{
					ImportMesh(mesh, textures);
				}
			}
		}

		private void ImportBones(FobLoader fob)
		{
			// Parents come before their children in a skeleton, so one pass places every bone.
			foreach (FobBone bone in fob.Bones)
			{
				if (EfaComponent.Bones.ContainsKey(bone.Name))
				{
					continue;
				}
				Transform parent;
				if (string.IsNullOrEmpty(bone.Parent) || !EfaComponent.Bones.TryGetValue(bone.Parent, out parent))
				{
					parent = EfaGameObject.transform;
				}
				Transform boneTransform = new GameObject(bone.Name).transform;
				boneTransform.SetParent(parent, false);
				boneTransform.localPosition = bone.Position;
				boneTransform.localRotation = bone.Rotation;
				EfaComponent.Bones.Add(bone.Name, boneTransform);
			}
		}

		private void ImportMesh(FobMesh fobMesh, Dictionary<string, Texture2D[]> textures)
		{
			var part = new GameObject(fobMesh.Name);
			part.transform.SetParent(EfaGameObject.transform, false);

			var mesh = new Mesh();
			mesh.name = fobMesh.Name;
			mesh.vertices = fobMesh.Vertices;
			mesh.triangles = fobMesh.Triangles;
			mesh.uv = fobMesh.UV;
			EfaComponent.Meshes.Add(mesh);

			var material = new Material(EfaLoader.GetShader(EfaLoader.GetDefaultShaderName(fobMesh.Material)));
			material.name = fobMesh.Material;
			Texture2D[] partTextures;
			// A part names its texture; in a bundle of one texture, a part naming none uses it.
			if (!textures.TryGetValue(fobMesh.Texture ?? string.Empty, out partTextures) && textures.Count == 1 && string.IsNullOrEmpty(fobMesh.Texture))
			{
				partTextures = textures.Values.First();
			}
			if (partTextures != null)
			{
				material.SetTexture("_MainTex", partTextures[0]);
				if (partTextures.Length > 1)
				{
					material.SetTexture("_Alpha", partTextures[1]);
				}
			}

			Renderer renderer;
			if (fobMesh.BoneNames != null && fobMesh.BoneNames.Length > 0)
			{
				var skinned = part.AddComponent<SkinnedMeshRenderer>();
				skinned.sharedMesh = mesh;
				skinned.bones = fobMesh.BoneNames.Select(boneName =>
				{
					Transform bone;
					return EfaComponent.Bones.TryGetValue(boneName, out bone) ? bone : null;
				}).ToArray();
				skinned.rootBone = skinned.bones.FirstOrDefault(bone => bone != null);
				EfaComponent.SkinnedMeshRenderers.Add(skinned);
				renderer = skinned;
			}
			else
			{
				part.AddComponent<MeshFilter>().sharedMesh = mesh;
				var meshRenderer = part.AddComponent<MeshRenderer>();
				EfaComponent.MeshRenderers.Add(meshRenderer);
				renderer = meshRenderer;
			}
			renderer.sharedMaterial = material;

			var materialComponent = part.AddComponent<MaterialComponent>();
			materialComponent.Material = material;
			materialComponent.MaterialBaseTexture = partTextures != null ? partTextures[0] : null;
			EfaComponent.Parts.Add(materialComponent);
		}

		/// <summary>
		/// Adds one dictionary of clips per animation .fob of the bundle, keyed by layer (or by the
		/// requested layers when they are combined), with curves bound under options.AnimationRoot.
		/// </summary>
		public void ImportAnimationClips(ImportOptions options)
		{
			foreach (FobLoader fob in _efa.FobLoaders.Where(fob => fob.isAnimation))
			{
				var clips = new Dictionary<AnimLayers, AnimationClip>();
				if (options.CombineLayers)
				{
					AnimationClip clip = AnimationClipBuilder.Build(_efa.AssetId, fob, options, options.AnimationLayers, options.WithUnknownLayer);
					if (clip != null)
					{
						clips.Add(options.AnimationLayers, clip);
					}
				}
				else
				{
					foreach (AnimLayers layer in AnimationClipBuilder.SingleLayers(options.AnimationLayers))
					{
						AnimationClip clip = AnimationClipBuilder.Build(_efa.AssetId, fob, options, layer, false);
						if (clip != null)
						{
							clips.Add(layer, clip);
						}
					}
					if (options.WithUnknownLayer)
					{
						AnimationClip clip = AnimationClipBuilder.Build(_efa.AssetId, fob, options, 0, true);
						if (clip != null)
						{
							clips.Add(0, clip);
						}
					}
				}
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

			internal static IEnumerable<AnimLayers> SingleLayers(AnimLayers layers)
			{
				for (int bit = 1; bit != 0 && bit <= (int)layers; bit <<= 1)
				{
					if (((int)layers & bit) != 0)
					{
						yield return (AnimLayers)bit;
					}
				}
			}

			/// <summary>
			/// A clip of the .fob's tracks in the given layers (and those naming no layer when
			/// withUnknownLayer); null when none of them reaches a bone under the animation root.
			/// </summary>
			internal static AnimationClip Build(string animationAssetName, FobLoader fob, ImportOptions options, AnimLayers layers, bool withUnknownLayer)
			{
				var clip = new AnimationClip();
				clip.name = layers == 0 ? animationAssetName : GetAnimationClipName(animationAssetName, layers);
				clip.legacy = !options.MecanimAnimation;
				bool any = false;
				foreach (FobTrack track in fob.Tracks)
				{
					bool inLayers = track.Layer == 0 ? withUnknownLayer : (track.Layer & layers) != 0;
					string path;
					if (!inLayers || !TryGetBonePath(track.Bone, options, out path))
					{
						continue;
					}
					SetCurve(clip, path, "localPosition.x", track.Times, track.Positions.Select(p => p.x).ToArray(), fob.SmoothAnimationTangents);
					SetCurve(clip, path, "localPosition.y", track.Times, track.Positions.Select(p => p.y).ToArray(), fob.SmoothAnimationTangents);
					SetCurve(clip, path, "localPosition.z", track.Times, track.Positions.Select(p => p.z).ToArray(), fob.SmoothAnimationTangents);
					SetCurve(clip, path, "localRotation.x", track.Times, track.Rotations.Select(r => r.x).ToArray(), fob.SmoothAnimationTangents);
					SetCurve(clip, path, "localRotation.y", track.Times, track.Rotations.Select(r => r.y).ToArray(), fob.SmoothAnimationTangents);
					SetCurve(clip, path, "localRotation.z", track.Times, track.Rotations.Select(r => r.z).ToArray(), fob.SmoothAnimationTangents);
					SetCurve(clip, path, "localRotation.w", track.Times, track.Rotations.Select(r => r.w).ToArray(), fob.SmoothAnimationTangents);
					any = true;
				}
				if (!any)
				{
					UnityEngine.Object.DestroyImmediate(clip);
					return null;
				}
				return clip;
			}

			private static bool TryGetBonePath(string boneName, ImportOptions options, out string path)
			{
				path = null;
				Transform root = options.AnimationRoot;
				if (root == null)
				{
					return false;
				}
				Transform bone = FindBone(options.BodyComponent, boneName) ?? FindBone(options.HeadComponent, boneName) ?? FindUnder(root, boneName);
				var names = new List<string>();
				for (Transform t = bone; t != null; t = t.parent)
				{
					if (t == root)
					{
						names.Reverse();
						path = string.Join("/", names.ToArray());
						return true;
					}
					names.Add(t.name);
				}
				return false;
			}

			private static Transform FindBone(EfaRootComponent component, string boneName)
			{
				Transform bone;
				return component != null && component.Bones.TryGetValue(boneName, out bone) ? bone : null;
			}

			private static Transform FindUnder(Transform root, string boneName)
			{
				foreach (Transform child in root)
				{
					if (child.name == boneName)
					{
						return child;
					}
					Transform found = FindUnder(child, boneName);
					if (found != null)
					{
						return found;
					}
				}
				return null;
			}

			/// <summary>Keys with tangents through the neighbouring keys when smoothed, straight lines otherwise.</summary>
			private static void SetCurve(AnimationClip clip, string path, string property, float[] times, float[] values, bool smooth)
			{
				var keys = new Keyframe[times.Length];
				for (int i = 0; i < times.Length; i++)
				{
					int before = Math.Max(i - 1, 0), after = Math.Min(i + 1, times.Length - 1);
					float inSlope = Slope(times, values, before, i), outSlope = Slope(times, values, i, after);
					if (smooth)
					{
						inSlope = outSlope = Slope(times, values, before, after);
					}
					keys[i] = new Keyframe(times[i], values[i], inSlope, outSlope);
				}
				clip.SetCurve(path, typeof(Transform), property, new AnimationCurve(keys));
			}

			private static float Slope(float[] times, float[] values, int from, int to)
			{
				float span = times[to] - times[from];
				return span > 0f ? (values[to] - values[from]) / span : 0f;
			}
		}
	}
}
