/*
 * Tests texture decoding and encoding by building small inputs in memory and checking what the
 * decoders and encoders return. Pvr writes PVR files from a header and raw bytes. Bytes and Pixels
 * supply byte patterns whose values are easy to trace, and Save puts files under the run folder
 * that TestScene creates for each test. The tests cover block layouts across mip levels and
 * surfaces, the exceptions raised for bad input, PNG and JPEG decoding, joining ETC1 colour and
 * alpha into ETC2 and splitting them back, and the ETC1 and PVRTC encoders.
 */
using System;
using System.IO;
using System.Linq;
using EvdaFen.Imaging;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class TextureTests : TestScene
	{
		/// <summary>A PVR v3 file: header, 4 bytes of metadata, then the data as given.</summary>
		private static byte[] Pvr(PixelFormat format, int width, int height, int surfaces, int mips, byte[] data)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			writer.Write(0x03525650u);
			writer.Write(0u);
			writer.Write((ulong)format);
			writer.Write(0u);
			writer.Write(0u);
			// The trailing 4 is the metadata size, and the 0 written after it is those four
			// metadata bytes, so the data starts right after them.
			foreach (int value in new[] {height, width, 1, surfaces, 1, mips, 4, 0})
				writer.Write(value);
			writer.Write(data);
			return stream.ToArray();
		}

		private static byte[] Bytes(int count, int seed = 0)
		{
			// Each byte is i * 7 + seed, wrapped to a byte. For a count of up to 256 every value
			// differs, so a wrong offset in a Skip/Take check shows up as a mismatch.
			return Enumerable.Range(0, count).Select(i => (byte)(i * 7 + seed)).ToArray();
		}

		private string Save(string name, byte[] content)
		{
			string path = Path.Combine(RunFolder, name);
			File.WriteAllBytes(path, content);
			return path;
		}

		/// <summary>RGBA32 pixels: x * 40 red, y * 60 green, blue 200, alpha 255 on the left half, 0 on the right.</summary>
		private static byte[] Pixels(int width, int height)
		{
			var pixels = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int p = (y * width + x) * 4;
					pixels[p] = (byte)(x * 40);
					pixels[p + 1] = (byte)(y * 60);
					pixels[p + 2] = 200;
					// For a width of 6, pixel 7 is x 1, y 1, which gives 40, 60, 200, 255. That is
					// the value checked after the PNG decode.
					pixels[p + 3] = (byte)(x < width / 2 ? 255 : 0);
				}
			return pixels;
		}

		private static Texture2D Readable(int size, bool mipChain)
		{
			var texture = new Texture2D(size, size, TextureFormat.RGBA32, mipChain);
			// Twice the top level's size, which is more than a full RGBA32 chain needs: for size
			// 8, 512 bytes against 256 + 64 + 16 + 4 = 340.
			texture.LoadRawTextureData(Bytes(size * size * 8));
			// A makeNoLongerReadable of false keeps the pixels readable, which the encoders
			// require; the unreadable case passes true instead.
			texture.Apply(false, false);
			texture.name = "shirt";
			return texture;
		}

		[Fact]
		public void DecodesPvrFilesWithMipLevelsAndStreamsSurfaces()
		{
			// ETC1 8x8 with 4 levels: 32, 8, 8 and 8 bytes.
			byte[] etc1 = Bytes(56);
			var decoder = TextureDecoder.Create(Save("etc1.pvr", Pvr(PixelFormat.ETC1, 8, 8, 1, 4, etc1)));
			Assert.IsType<PvrDecoder>(decoder);
			decoder.Decode();
			Assert.Equal(TextureFormat.ETC_RGB4, decoder.TextureFormat);
			Assert.Equal(4u, decoder.MaxMipLevel);
			// Level 0 is 2x2 blocks of 8 bytes, so 32 bytes, which puts level 1 of surface 0 at
			// bytes 32..39.
			Assert.Equal(etc1.Skip(32).Take(8), decoder.GetTextureData(0, 1));
			var texture = decoder.CreateTexture(false, true, 0, 1);
			Assert.Equal(4, texture.width);
			Assert.Equal(TextureFormat.ETC_RGB4, texture.format);
			// A texture with a mip chain is given every level from the one asked for.
			texture = decoder.CreateTexture(true, true, 0, 1);
			Assert.Equal(TextureFormat.ETC_RGB4, texture.format);
			// Levels 1 to 3 of the 4, because the chain starts at the level asked for.
			Assert.Equal(3, texture.mipmapCount);
			decoder.FreeResources();

			// PVRTC 4bpp 8x8, two surfaces of two levels, stored level by level: 32 bytes each.
			byte[] pvrtc = Bytes(128, 3);
			string path = Save("pair.pvr", Pvr(PixelFormat.PVRTCI_4bpp_RGBA, 8, 8, 2, 2, pvrtc));
			decoder = TextureDecoder.Create(path, true);
			decoder.Decode();
			// The layout is level 0 surface 0, level 0 surface 1, level 1 surface 0, level 1
			// surface 1. Surface 1 of level 0 is therefore bytes 32..63, and of level 1 bytes
			// 96..127.
			Assert.Equal(pvrtc.Skip(32).Take(32), decoder.GetTextureData(1));
			Assert.Equal(pvrtc.Skip(96), decoder.GetTextureData(1, 1));
			texture = decoder.CreateTexture(false, true, 1);
			Assert.Equal(TextureFormat.PVRTC_RGBA4, texture.format);
			Assert.Equal(8, texture.height);
		}

		[Fact]
		public void ShortUnknownOrTruncatedFilesRaiseErrors()
		{
			Assert.Throws<InvalidOperationException>(() => TextureDecoder.Create(new MemoryStream(new byte[] {0x50, 0x56, 0x52})));
			// Sixty-four bytes of the pattern match no known header.
			Assert.Throws<NotSupportedException>(() => TextureDecoder.Create(new MemoryStream(Bytes(64))));
			// The header reads, but the unknown format fails only when Decode runs.
			var unknown = TextureDecoder.Create(new MemoryStream(Pvr((PixelFormat)27, 8, 8, 1, 1, Bytes(64))));
			Assert.Throws<NotImplementedException>(() => unknown.Decode());
			// Cut inside the header, so reading it runs out of stream.
			byte[] header = Pvr(PixelFormat.ETC1, 8, 8, 1, 1, new byte[0]).Take(20).ToArray();
			var shortHeader = TextureDecoder.Create(new MemoryStream(header));
			Assert.Throws<EndOfStreamException>(() => shortHeader.Decode());
			// Three levels need 32 + 8 + 8 = 48 bytes, but only 40 follow the header.
			var truncated = TextureDecoder.Create(new MemoryStream(Pvr(PixelFormat.ETC1, 8, 8, 1, 3, Bytes(40))));
			Assert.Throws<InvalidOperationException>(() => truncated.Decode());
		}

		[Fact]
		public void DecodesPngAndJpegFiles()
		{
			byte[] pixels = Pixels(6, 4);
			var png = new MemoryStream();
			new ImageWriter().WritePng(pixels, 6, 4, ColorComponents.RedGreenBlueAlpha, png);
			var decoder = TextureDecoder.Create(new MemoryStream(png.ToArray()));
			Assert.IsType<PngDecoder>(decoder);
			decoder.Decode();
			Assert.Equal(TextureFormat.RGBA32, decoder.TextureFormat);
			Assert.Equal(pixels, decoder.GetTextureData(0));
			var texture = decoder.CreateTexture(false, false);
			Assert.Equal(new Color32(40, 60, 200, 255).ToString(), texture.GetPixels32()[7].ToString());

			// Halved once the header is known.
			decoder = TextureDecoder.Create(new MemoryStream(png.ToArray()));
			// The callback runs once the header is known, halving 6x4 to 3x2.
			decoder.Decode(new MemoryStream(png.ToArray()), d => { d.TargetWidth = 3; d.TargetHeight = 2; });
			Assert.Equal(3, decoder.Width);
			Assert.Equal(3 * 2 * 4, decoder.GetTextureData(0).Length);

			var jpeg = new MemoryStream();
			new ImageWriter().WriteJpg(Enumerable.Repeat((byte)120, 16 * 16 * 3).ToArray(), 16, 16, ColorComponents.RedGreenBlue, jpeg, 90);
			decoder = TextureDecoder.Create(Save("grey.jpg", jpeg.ToArray()), true);
			Assert.IsType<JpegDecoder>(decoder);
			decoder.Decode();
			byte[] data = decoder.GetTextureData(0);
			Assert.Equal(16 * 16 * 3, data.Length);
			// JPEG is lossy, so grey 120 is only checked to within 5.
			Assert.All(data, b => Assert.InRange(b, 115, 125));
			texture = decoder.CreateTexture();
			Assert.Equal(TextureFormat.RGB24, texture.format);

			Assert.True(texture.LoadImage(png.ToArray()));
			Assert.Equal(TextureFormat.RGBA32, texture.format);
			Assert.False(texture.LoadImage(Bytes(30)));
		}

		[Fact]
		public void CombinesEtc1ColourAndAlphaIntoEtc2AndSplitsThemBack()
		{
			// Two levels, 8x8 then 4x4; the alpha is 255 or 0 in every block, values both formats hold exactly.
			byte[] pixels = Pixels(8, 8);
			byte[] small = Pixels(4, 4).Select((b, i) => i % 4 == 3 ? (byte)255 : b).ToArray();
			byte[] color0 = ETC1Encoder.EncodeETC1(pixels, 8, 8), color1 = ETC1Encoder.EncodeETC1(small, 4, 4);
			// Colour and alpha go in as two surfaces, level by level: colour 0, alpha 0, colour 1,
			// alpha 1.
			byte[] file = color0.Concat(ETC1Encoder.EncodeETC1Alpha(pixels, 8, 8))
				.Concat(color1).Concat(ETC1Encoder.EncodeETC1Alpha(small, 4, 4)).ToArray();
			var decoder = TextureDecoder.Create(new MemoryStream(Pvr(PixelFormat.ETC1, 8, 8, 2, 2, file)));
			decoder.Decode();

			decoder.CombineAlphaIfPossible();
			Assert.Equal(TextureFormat.ETC2_RGBA8, decoder.TextureFormat);
			Assert.Equal(1, decoder.TextureCount);
			byte[] combined = decoder.GetTextureData(0);
			// Each ETC2 block is 16 bytes, alpha first. The four 8x8 blocks alternate between the
			// left half (255) and the right half (0), so each block's first byte alternates too.
			Assert.Equal(new byte[] {255, 0, 255, 0}, new[] {combined[0], combined[16], combined[32], combined[48]});
			// The colour half of block 1 starts at byte 16 + 8 and must equal ETC1 block 1.
			Assert.Equal(color0.Skip(8).Take(8), combined.Skip(24).Take(8));
			Assert.Equal(255, decoder.GetTextureData(0, 1)[0]);
			Assert.Equal(TextureFormat.ETC2_RGBA8, decoder.CreateTexture(false, false).format);

			decoder.SplitAlphaIfPossible();
			Assert.Equal(TextureFormat.ETC_RGB4, decoder.TextureFormat);
			Assert.Equal(color0, decoder.GetTextureData(0));
			Assert.Equal(color1, decoder.GetTextureData(0, 1));
			decoder.CombineAlphaIfPossible();
			// A round trip of splitting and combining reproduces the same bytes.
			Assert.Equal(combined, decoder.GetTextureData(0));
		}

		[Fact]
		public void EncodesTexturesToEtc1AndPvrtc()
		{
			// A solid block's base colour is the colour in 4 bits a channel: 255, 136, 0 -> F, 8, 0.
			var orange = Enumerable.Repeat(new Color32(255, 136, 0, 255), 16 * 8).ToArray();
			// 16x8 pixels is 4x2 blocks of 8 bytes; bytes 40..42 begin block 5.
			byte[] blocks = ETC1Encoder.EncodeETC1(orange, 16, 8);
			Assert.Equal(8 * 8, blocks.Length);
			Assert.Equal(new byte[] {0xFF, 0x88, 0x00}, blocks.Skip(40).Take(3));

			// 8x8 with its mip chain: 32 + 8 + 8 + 8 bytes.
			Assert.Equal(56, ETC1Encoder.EncodeBytes(Readable(8, true)).Length);
			var etc1 = ETC1Encoder.Encode(Readable(8, true));
			Assert.Equal(TextureFormat.ETC_RGB4, etc1.format);
			Assert.Equal(4, etc1.mipmapCount);

			// 16x16 is 4x4 blocks; every other block of every other row stays.
			byte[] half = ETC1Encoder.HalfScaleETC1(Enumerable.Range(0, 128).Select(i => (byte)(i / 8)).ToArray(), 16, 16);
			Assert.Equal(new byte[] {0, 2, 8, 10}, Enumerable.Range(0, 4).Select(i => half[i * 8]));

			// The name gets the format and "_RT" appended.
			var compressed = TextureEncoder.Compress(Readable(8, false), TextureEncoder.CompFormat.ETC1);
			Assert.Equal("shirt_ETC1_RT", compressed.name);
			Assert.Equal(TextureFormat.ETC_RGB4, compressed.format);
			compressed = TextureEncoder.Compress(Readable(16, false), TextureEncoder.CompFormat.PVRTC);
			Assert.Equal("shirt_PVRTC_RT", compressed.name);
			Assert.Equal(TextureFormat.PVRTC_RGBA4, compressed.format);

			// Null is returned for a null texture, an already compressed texture and an unreadable
			// one.
			Assert.Null(TextureEncoder.Compress(null));
			Assert.Null(TextureEncoder.Compress(etc1));
			var unreadable = Readable(8, false);
			unreadable.Apply(false, true);
			Assert.Null(TextureEncoder.Compress(unreadable));
		}
	}
}
