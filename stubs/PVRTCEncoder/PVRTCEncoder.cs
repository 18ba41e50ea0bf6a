// Stand-in for the PVRTC encoder plug-in (PVRTCEncoder), which no registry serves: PVRTC 4bpp data of
// the right size and block layout made from the pixels, not a quality encoder.
using System;
using UnityEngine;

/// <summary>
/// Writes PVRTC 4bpp data (power-of-two sizes of at least 8x8) from the pixels: per 4x4 block the
/// lowest and highest colour as its A and B colours and each pixel's 2-bit position between them,
/// blocks in Morton order.
/// </summary>
public static class PVRTCEncoder
{
	/// <summary>
	/// Builds a PVRTC_RGBA4 texture without mipmaps from the first level of an RGB24 or RGBA32 texture.
	/// </summary>
	public static Texture2D Encode(Texture2D src)
	{
		Color32[] pixels = src.GetPixels32(0);
		var bytes = new byte[pixels.Length * 4];
		for (int i = 0; i < pixels.Length; i++)
		{
			bytes[i * 4] = pixels[i].r;
			bytes[i * 4 + 1] = pixels[i].g;
			bytes[i * 4 + 2] = pixels[i].b;
			bytes[i * 4 + 3] = pixels[i].a;
		}
		var dst = new Texture2D(src.width, src.height, TextureFormat.PVRTC_RGBA4, false);
		dst.LoadRawTextureData(EncodeToPVRTC(bytes, src.width, src.height));
		dst.Apply(false, true);
		dst.name = "PVRTCEncoder Default";
		return dst;
	}

	/// <summary>
	/// Encodes RGBA32 pixels, width x height, to PVRTC 4bpp: 8 bytes per 4x4 block, the 32 bits of
	/// modulation first, then colour A (RGB554) and colour B (RGB555), each marked opaque.
	/// </summary>
	public static byte[] EncodeToPVRTC(byte[] pixels, int width, int height)
	{
		int blocksX = Math.Max(width, 8) / 4, blocksY = Math.Max(height, 8) / 4;
		var result = new byte[blocksX * blocksY * 8];
		var min = new int[3];
		var max = new int[3];
		for (int by = 0; by < blocksY; by++)
		{
			for (int bx = 0; bx < blocksX; bx++)
			{
				for (int c = 0; c < 3; c++)
				{
					min[c] = 255;
					max[c] = 0;
				}
				for (int i = 0; i < 16; i++)
				{
					int p = PixelOffset(bx * 4 + i % 4, by * 4 + i / 4, width, height);
					for (int c = 0; c < 3; c++)
					{
						min[c] = Math.Min(min[c], pixels[p + c]);
						max[c] = Math.Max(max[c], pixels[p + c]);
					}
				}
				uint modulation = 0;
				int span = (max[0] - min[0]) * (max[0] - min[0]) + (max[1] - min[1]) * (max[1] - min[1]) + (max[2] - min[2]) * (max[2] - min[2]);
				for (int i = 0; i < 16; i++)
				{
					int p = PixelOffset(bx * 4 + i % 4, by * 4 + i / 4, width, height);
					int along = 0;
					for (int c = 0; c < 3; c++)
						along += (pixels[p + c] - min[c]) * (max[c] - min[c]);
					// Weights 0, 3/8, 5/8 and 1 between A and B.
					float t = span == 0 ? 0 : (float)along / span;
					uint index = t < 0.1875f ? 0u : t < 0.5f ? 1u : t < 0.8125f ? 2u : 3u;
					modulation |= index << (i * 2);
				}
				uint colorA = 0x8000u | (uint)(min[0] >> 3) << 10 | (uint)(min[1] >> 3) << 5 | (uint)(min[2] >> 4) << 1;
				uint colorB = 0x8000u | (uint)(max[0] >> 3) << 10 | (uint)(max[1] >> 3) << 5 | (uint)(max[2] >> 3);
				int offset = (int)Twiddle(bx, by, blocksX, blocksY) * 8;
				BitConverter.TryWriteBytes(new Span<byte>(result, offset, 4), modulation);
				BitConverter.TryWriteBytes(new Span<byte>(result, offset + 4, 4), colorA | colorB << 16);
			}
		}
		return result;
	}

	/// <summary>Pixels outside the image (below 8x8) repeat its last row and column.</summary>
	private static int PixelOffset(int x, int y, int width, int height)
	{
		return (Math.Min(y, height - 1) * width + Math.Min(x, width - 1)) * 4;
	}

	/// <summary>
	/// The Morton index of a block: the bits of y and x interleaved (y lowest) as far as the smaller
	/// side reaches, the larger side's remaining bits above them.
	/// </summary>
	private static uint Twiddle(int x, int y, int blocksX, int blocksY)
	{
		uint index = 0;
		int shift = 0;
		for (int bit = 1; bit < blocksX || bit < blocksY; bit <<= 1)
		{
			if (bit < blocksY)
				index |= (uint)((y & bit) != 0 ? 1 : 0) << shift++;
			if (bit < blocksX)
				index |= (uint)((x & bit) != 0 ? 1 : 0) << shift++;
		}
		return index;
	}
}
