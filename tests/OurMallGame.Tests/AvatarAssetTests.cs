/*
 * Exercises AssetEfaService against .efa archives that the constructor writes into the streaming
 * assets folder before the service component exists. The constructor sets up FileRequestManager,
 * writes five zip archives with MakeEfa, and adds a SpawnPool under the service's pool name and
 * one under "SpawnPool (Baked)". Only then does it add the service. The tests spawn, share and
 * release assets. They check that materials stay per spawn, and that shared override textures and
 * animation clips are destroyed only when their last holder lets go.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EvdaFen;
using EvdaFen.Efa;
using EvdaFen.Efa.Character;
using EvdaFen.IO;
using OurMallGame.Services;
using PathologicalGames;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class AvatarAssetTests : TestScene
	{
		private readonly AssetEfaService assets;

		public AvatarAssetTests()
		{
			// This runs ahead of the MakeEfa calls, whose first step asks StoragePath.Instance for
			// the streaming assets path.
			FileRequestManager.Instantiate(StoragePath.Instantiate(ApplicationDetails.CurrentDetails), PlatformFileUtilities.Instantiate());
			// The body's parts are the rig's hand and forearm bones the locators hang on.
			MakeEfa("Female_body_new.efa", new[] { "Bip01 R Hand", "Bip01 L Hand", "Bip01 L Forearm", "skin" }, false);
			// The spawn test expects the "tougue" part to come out inactive while "face" stays
			// active.
			MakeEfa("UniversalHead_new.pc.efa", new[] { "face", "tougue" }, false);
			MakeEfa("shirt.efa", new[] { "shirt" }, false);
			// A second shirt archive; the override test uses it as the texture source for
			// shirt.efa.
			MakeEfa("shirt-red.efa", new[] { "shirt" }, false);
			// The one animation archive. Its .fob entries start with "animation", and MakeEfa
			// writes no PNG for it.
			MakeEfa("animation.7.efa", new[] { "walk" }, true);
			// Both pools exist before AssetEfaService is added on the next line.
			foreach (string pool in new[] { AssetEfaService.AssetSpawnPoolName, "SpawnPool (Baked)" })
				new GameObject(pool).AddComponent<SpawnPool>();
			assets = new GameObject("AssetEfaService").AddComponent<AssetEfaService>();
		}

		/// <summary>An .efa archive in the streaming assets: a .fob per part (mesh or animation) and a 4x4 texture.</summary>
		private static void MakeEfa(string name, string[] fobs, bool animation)
		{
			// The archive is named as given, e.g. "shirt.efa". Its folder is created first because
			// File.Create does not make missing folders.
			string path = StoragePath.Instance.GetStreamingAssetsPath(name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var png = new MemoryStream();
			// 4 x 4 pixels at 4 bytes (RGBA) each gives a 64-byte buffer, encoded to PNG in
			// memory.
			new ImageWriter().WritePng(new byte[4 * 4 * 4], 4, 4, ColorComponents.RedGreenBlueAlpha, png);
			using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
			{
				// Each part becomes "<part>.fob" holding a header word, a newline and "data". For
				// example, part "shirt" gives shirt.fob holding "mesh\ndata".
				foreach (string fob in fobs)
					using (var stream = zip.CreateEntry(fob + ".fob").Open())
						stream.Write(Encoding.UTF8.GetBytes((animation ? "animation" : "mesh") + "\ndata"));
				// Mesh archives get one texture named after the archive without its last
				// extension. For example, shirt-red.efa gives textures/shirt-red.png, and
				// UniversalHead_new.pc.efa gives textures/UniversalHead_new.pc.png.
				if (!animation)
					using (var stream = zip.CreateEntry("textures/" + Path.GetFileNameWithoutExtension(name) + ".png").Open())
						stream.Write(png.ToArray());
			}
		}

		[Fact]
		public void BodiesAndHeadsSpawnWithTheirLocatorsOwnMaterialsAndHiddenTongue()
		{
			EfaRootComponent body = assets.SpawnBody(null);
			// A null argument spawns the default body. The "Money" and "Bag" locators must hang
			// under the hand and forearm bones written into the body archive.
			Assert.Equal(body.Bones["Bip01 R Hand"], body.Bones["Money"].parent);
			Assert.Equal(body.Bones["Bip01 L Forearm"], body.Bones["Bag"].parent);
			// Four materials, one per .fob in Female_body_new.efa.
			Assert.Equal(4, body.MaterialComponents.Length);
			foreach (MaterialComponent part in body.MaterialComponents)
			{
				Assert.Same(part.Material, part.GetComponent<Renderer>().sharedMaterial);
				Assert.NotNull(part.Material.GetTexture("_MainTex"));
			}
			// A second spawn must not share the first one's material, so changing one body's
			// material leaves the other alone.
			Assert.NotSame(body.MaterialComponents[0].Material, assets.SpawnBody(null).MaterialComponents[0].Material);

			EfaRootComponent head = assets.SpawnHead(null);
			Assert.False(head.Bones["tougue"].gameObject.activeSelf);
			Assert.True(head.Bones["face"].gameObject.activeSelf);
		}

		[Fact]
		public void ASharedTemplateGetsItsTextureOverrideCountedPerSpawnAndFreedWithTheLastDespawn()
		{
			// Both spawns take shirt.efa's mesh with shirt-red.efa's texture, so they must share
			// one override texture.
			EfaRootComponent first = assets.SpawnAsset("shirt.efa", "shirt-red.efa", null);
			EfaRootComponent second = assets.SpawnAsset("shirt.efa", "shirt-red.efa", null);
			Texture texture = first.GetComponent<MaterialPropertyBlockSetter>().TextureOverrides[0].Value;
			Assert.Same(texture, second.GetComponent<MaterialPropertyBlockSetter>().TextureOverrides[0].Value);
			// The expected name joins the override archive's name with "_Main:0".
			Assert.Equal("shirt-red.efa_Main:0", texture.name);

			// The texture survives the first despawn. The second, last despawn destroys it, which
			// Unity's overloaded == then reports as null.
			assets.DespawnAsset(first);
			Assert.True(texture != null);
			assets.DespawnAsset(second);
			Assert.True(texture == null);
			// The despawned roots only compare equal to null once a frame has passed.
			Frames(1);
			Assert.True(first == null && second == null);
		}

		[Fact]
		public void AnimationClipsAreSharedByNameAndDestroyedWithTheirLastRelease()
		{
			AnimationClip clip = assets.GetAnimationClip("animation.7.efa", AnimLayers.All);
			// The clip name is the archive name, "@" and the layer.
			Assert.Equal("animation.7.efa@All", clip.name);
			Assert.Same(clip, assets.GetAnimationClip("animation.7.efa", AnimLayers.All));
			Assert.True(assets.IsReferenceCounted(clip));
			// Two gets need two releases: the clip outlives the first release and is destroyed by
			// the second.
			assets.ReleaseAnimationClip(clip);
			Assert.True(clip != null);
			assets.ReleaseAnimationClip(clip);
			Assert.True(clip == null);
			// An archive with no animation gives a null clip rather than throwing.
			Assert.Null(assets.GetAnimationClip("shirt.efa", AnimLayers.All));
		}

		[Fact]
		public void BakedAssetsAreStillMeshesInTheRigsPoseAndPreloadedBundlesAreReused()
		{
			// Baking leaves no skinned renderer. Instead there is one plain MeshRenderer whose
			// mesh keeps the part's name.
			EfaRootComponent baked = assets.SpawnBakedAsset("shirt.efa", "shirt.efa");
			Assert.Empty(baked.SkinnedMeshRenderers);
			Assert.Single(baked.MeshRenderers);
			Assert.Equal("shirt", baked.MeshRenderers[0].GetComponent<MeshFilter>().sharedMesh.name);

			bool preloaded = false;
			// PreloadEfa takes the asset and animation archive lists and reports completion
			// through the callback. The test waits for true.
			assets.PreloadEfa(new[] { "shirt-red.efa" }, new[] { "animation.7.efa" }, done => preloaded = done, null);
			Until(() => preloaded);
			EfaBundle shirt = assets.GetAssetEfa("shirt-red.efa", null);
			Assert.True(shirt.Loaded);
			// A second get returns the same preloaded bundle object instead of loading it again.
			Assert.Same(shirt, assets.GetAssetEfa("shirt-red.efa", null));
			Assert.True(assets.GetAnimationEfa("animation.7.efa", null).HasAnimations);
		}
	}
}
