// Stand-in for the Unity engine (UnityEngine.Texture, Texture2D, TextureFormat): textures that hold
// their real data: size, format, mip levels and the raw bytes of each level. PNG and JPEG files load
// through StbImageSharp. Nothing is uploaded anywhere: the bytes stay with the texture.
using System;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3, RGBA32 = 4, DXT1 = 10, DXT5 = 12,
		PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33,
		ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		private byte[][] levels;
		private bool readable = true;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Init(width, height, textureFormat, mipChain);
		}

		/// <summary>RGBA32 with mip levels, as the engine makes it.</summary>
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public TextureFormat format { get; private set; }
		public int mipmapCount { get; private set; }

		/// <summary>Fills every mip level, one after another, from data; too little data throws.</summary>
		public void LoadRawTextureData(byte[] data)
		{
			int offset = 0;
			for (int i = 0; i < mipmapCount; i++)
			{
				int size = LevelSize(format, LevelDim(width, i), LevelDim(height, i));
				if (data.Length - offset < size)
					throw new InvalidOperationException("LoadRawTextureData: not enough data provided (will result in overread).");
				levels[i] = new byte[size];
				Buffer.BlockCopy(data, offset, levels[i], 0, size);
				offset += size;
			}
		}

		/// <summary>updateMipmaps remakes the lower levels of an uncompressed texture from level 0.</summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
			if (updateMipmaps)
				BuildMipmaps();
			if (makeNoLongerReadable)
				readable = false;
		}

		public Color32[] GetPixels32(int miplevel = 0)
		{
			if (!readable)
				throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
			int channels = Channels(format);
			if (channels == 0)
				throw new InvalidOperationException("GetPixels32 is not supported for " + format + " textures.");
			if (miplevel < 0 || miplevel >= mipmapCount)
				throw new ArgumentException("Invalid mip level " + miplevel);
			byte[] data = levels[miplevel] ?? new byte[LevelSize(format, LevelDim(width, miplevel), LevelDim(height, miplevel))];
			var pixels = new Color32[data.Length / channels];
			for (int i = 0, p = 0; i < pixels.Length; i++, p += channels)
				pixels[i] = new Color32(data[p], data[p + 1], data[p + 2], channels == 4 ? data[p + 3] : (byte)255);
			return pixels;
		}

		/// <summary>
		/// Replaces the texture with a decoded PNG (RGBA32) or JPEG (RGB24) file, keeping whether it has
		/// mipmaps. Data that does not decode leaves an 8x8 RGBA32 image and returns false.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			bool mipChain = mipmapCount > 1;
			bool png = data.Length > 0 && data[0] == 0x89;
			ImageResult image = null;
			try
			{
				image = ImageResult.FromMemory(data, png ? ColorComponents.RedGreenBlueAlpha : ColorComponents.RedGreenBlue);
			}
			catch (Exception)
			{
			}
			readable = !markNonReadable;
			if (image == null)
			{
				Init(8, 8, TextureFormat.RGBA32, false);
				levels[0] = new byte[LevelSize(format, 8, 8)];
				return false;
			}
			Init(image.Width, image.Height, png ? TextureFormat.RGBA32 : TextureFormat.RGB24, mipChain);
			levels[0] = image.Data;
			BuildMipmaps();
			return true;
		}

		private void Init(int w, int h, TextureFormat textureFormat, bool mipChain)
		{
			width = w;
			height = h;
			format = textureFormat;
			mipmapCount = mipChain ? (int)Math.Floor(Math.Log2(Math.Max(Math.Max(w, h), 1))) + 1 : 1;
			levels = new byte[mipmapCount][];
		}

		/// <summary>Box-filters each level of an uncompressed texture from the one above it.</summary>
		private void BuildMipmaps()
		{
			int channels = Channels(format);
			if (channels == 0 || levels[0] == null)
				return;
			for (int i = 1; i < mipmapCount; i++)
			{
				int sw = LevelDim(width, i - 1), sh = LevelDim(height, i - 1);
				int dw = LevelDim(width, i), dh = LevelDim(height, i);
				byte[] src = levels[i - 1], dst = new byte[dw * dh * channels];
				for (int y = 0; y < dh; y++)
					for (int x = 0; x < dw; x++)
						for (int c = 0; c < channels; c++)
						{
							int x1 = Math.Min(x * 2 + 1, sw - 1), y1 = Math.Min(y * 2 + 1, sh - 1);
							int sum = src[(y * 2 * sw + x * 2) * channels + c] + src[(y * 2 * sw + x1) * channels + c]
								+ src[(y1 * sw + x * 2) * channels + c] + src[(y1 * sw + x1) * channels + c];
							dst[(y * dw + x) * channels + c] = (byte)((sum + 2) / 4);
						}
				levels[i] = dst;
			}
		}

		private static int LevelDim(int size, int level)
		{
			return Math.Max(size >> level, 1);
		}

		private static int Channels(TextureFormat textureFormat)
		{
			return textureFormat == TextureFormat.RGBA32 ? 4 : textureFormat == TextureFormat.RGB24 ? 3 : 0;
		}

		/// <summary>Bytes of one level: 4x4 blocks for DXT and ETC, PVRTC's smallest 8x8 or 16x8 pixels.</summary>
		private static int LevelSize(TextureFormat textureFormat, int w, int h)
		{
			int blocks = ((w + 3) / 4) * ((h + 3) / 4);
			switch (textureFormat)
			{
				case TextureFormat.RGB24:
				case TextureFormat.RGBA32:
					return w * h * Channels(textureFormat);
				case TextureFormat.DXT5:
				case TextureFormat.ETC2_RGBA8:
					return blocks * 16;
				case TextureFormat.PVRTC_RGB4:
				case TextureFormat.PVRTC_RGBA4:
					return Math.Max(w, 8) * Math.Max(h, 8) / 2;
				case TextureFormat.PVRTC_RGB2:
				case TextureFormat.PVRTC_RGBA2:
					return Math.Max(w, 16) * Math.Max(h, 8) / 4;
				default:
					return blocks * 8;
			}
		}
	}
}
