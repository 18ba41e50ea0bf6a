/*
 * Builds a small .efa zip in the streaming-assets folder, preloads it with EfaBundle and checks
 * what the preload exposes: the parsed definition, the fob loaders, the textures that pass the
 * decompression filter and the raw texture bytes. It then preloads a file that is not a zip and
 * checks that the failure callback receives the asset id derived from its path.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EvdaFen;
using EvdaFen.Efa;
using EvdaFen.IO;
using StbImageWriteSharp;
using Xunit;

namespace OurMallGame.Tests
{
	public class EfaBundleTests : TestScene
	{
		/// <summary>
		/// Writes one entry into the archive and disposes the entry stream before returning,
		/// because in Create mode only one entry may be open at a time.
		/// </summary>
		private static void Add(ZipArchive zip, string name, byte[] content)
		{
			using (var stream = zip.CreateEntry(name).Open())
				stream.Write(content, 0, content.Length);
		}

		[Fact]
		public void PreloadsDefinitionFobsAndFilteredTexturesOrReportsABrokenFile()
		{
			var storage = StoragePath.Instantiate(new ApplicationDetails("omg", "2.87.0"));
			var png = new MemoryStream();
			// A 4-by-2 RGBA image takes 4*2*4 bytes, one byte per channel; the Width check below
			// expects this 4.
			new ImageWriter().WritePng(new byte[4 * 2 * 4], 4, 2, ColorComponents.RedGreenBlueAlpha, png);
			string path = storage.GetStreamingAssetsPath("3DPackages", "shirt.efa");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
			{
				Add(zip, "shirt.xml", Encoding.UTF8.GetBytes("<Asset><SmoothTangents>true</SmoothTangents></Asset>"));
				Add(zip, "shirt.fob", Encoding.UTF8.GetBytes("mesh\nv 0 0 0"));
				Add(zip, "walk.fob", Encoding.UTF8.GetBytes("animation\nkey 0"));
				Add(zip, "textures/shirt.png", png.ToArray());
				Add(zip, "textures/shirt_NM.png", png.ToArray());
				Add(zip, "textures/extra.png", png.ToArray());
			}

			var bundle = new EfaBundle("3DPackages/shirt.efa") { DefaultTextures = true, NeedTextureData = true };
			// The filter holds "textures/SHIRT" in another case and also "textures/shirt_NM", yet
			// the assertions expect only "textures/shirt" to be decompressed and only shirt.png
			// kept as texture data; extra.png is unlisted and is left out as well.
			bundle.TextureDecompressionFilterList.Add("textures/SHIRT");
			bundle.TextureDecompressionFilterList.Add("textures/shirt_NM");
			string failed = null;
			// Preload reports a failure by calling back with the asset id, so failed staying null
			// means no failure.
			bundle.Preload(id => failed = id);
			Assert.Null(failed);
			Assert.True(bundle.Loaded);
			// The asset id joins the path's segments with colons: "3DPackages/shirt.efa" gives
			// "3DPackages:shirt.efa", and both slash kinds split alike, as "a/b\\c.efa" giving
			// "a:b:c.efa" shows.
			Assert.Equal("3DPackages:shirt.efa", bundle.AssetId);
			Assert.Equal(bundle.AssetId, bundle.MaterialCustomizer.AssetId);
			Assert.True(bundle.AssetDefinition.SmoothTangents);
			Assert.Equal(new[] { "shirt.fob", "walk.fob" }, bundle.FobLoaders.Select(f => f.Filename));
			Assert.True(bundle.HasAnimations && bundle.FobLoaders.All(f => f.SmoothAnimationTangents));
			Assert.Equal(new[] { "textures/shirt" }, bundle.DecompressedTextures.Keys);
			Assert.Equal(4, bundle.DecompressedTextures["textures/shirt"].Width);
			Assert.Equal(new[] { "textures/shirt.png" }, bundle.TextureDatas.Keys);

			string broken = Path.Combine(RunFolder, "broken.efa");
			File.WriteAllText(broken, "not a zip");
			// The broken file lies under RunFolder rather than streaming assets, so the bundle is
			// flagged to take its path as absolute.
			bundle = new EfaBundle(broken) { IsAbsoluteFilePath = true };
			bundle.Preload(id => failed = id);
			Assert.Equal(EfaBundle.GetAssetIdFromPath(broken), failed);
			Assert.Equal("a:b:c.efa", EfaBundle.GetAssetIdFromPath("a/b\\c.efa"));
		}
	}
}
