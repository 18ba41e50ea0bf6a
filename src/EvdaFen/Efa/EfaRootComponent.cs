using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EvdaFen.Efa
{
	/// <summary>
	/// The root of an imported .efa asset: its bones by name, its renderers, the textures made
	/// for it and the materials of its parts. With CleanUpOnDestroy set, destroying it destroys
	/// those textures, materials and meshes too.
	/// </summary>
	public class EfaRootComponent : MonoBehaviour
	{
		public Dictionary<string, Transform> Bones = new Dictionary<string, Transform>();
		public List<Texture2D> Textures = new List<Texture2D>();
		public List<MeshRenderer> MeshRenderers = new List<MeshRenderer>();
		public List<SkinnedMeshRenderer> SkinnedMeshRenderers = new List<SkinnedMeshRenderer>();
		public List<Mesh> Meshes = new List<Mesh>();
		public bool CleanUpOnDestroy;

		/// <summary>Shoe heights, in metres; the rig is raised by them while the asset is worn.</summary>
		public float HeelHeight;
		public float ShoeHeight;

		// The parts the importer made; kept here because the parts' objects are gone by the time
		// the root's OnDestroy runs.
		internal readonly List<MaterialComponent> Parts = new List<MaterialComponent>();

		public MaterialComponent[] MaterialComponents
		{
			get { return Parts.Where(part => part != null).ToArray(); }
		}

		public IEnumerable<Material> Materials
		{
			get { return MaterialComponents.Select(materialComponent => materialComponent.Material).Where(material => material != null); }
		}

		/// <summary>
		/// Turns every skinned part into a still mesh in the pose its bones hold now: each gets a
		/// MeshFilter and MeshRenderer with the baked mesh and the same material.
		/// </summary>
		public void BakeMesh()
		{
			foreach (SkinnedMeshRenderer skinned in SkinnedMeshRenderers.ToArray())
			{
				var baked = new Mesh();
				baked.name = skinned.sharedMesh.name;
				skinned.BakeMesh(baked);
				Meshes.Add(baked);

				GameObject part = skinned.gameObject;
				Material material = skinned.sharedMaterial;
				DestroyImmediate(skinned);

				part.AddComponent<MeshFilter>().sharedMesh = baked;
				var meshRenderer = part.AddComponent<MeshRenderer>();
				meshRenderer.sharedMaterial = material;
				MeshRenderers.Add(meshRenderer);
			}
			SkinnedMeshRenderers.Clear();
		}

		void OnDestroy()
		{
			if (!CleanUpOnDestroy)
			{
				return;
			}
			foreach (MaterialComponent part in Parts)
			{
				Destroy(part.Material);
			}
			foreach (Texture2D texture in Textures)
			{
				Destroy(texture);
			}
			foreach (Mesh mesh in Meshes)
			{
				Destroy(mesh);
			}
		}
	}
}
