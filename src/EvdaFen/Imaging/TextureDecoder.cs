using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using Ionic.Zlib;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// The base class for decoding
	/// </summary>
	public abstract class TextureDecoder
	{
		public static readonly byte[] PngSignature = {0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A};
		public static readonly byte[] JpegSignature = {0xFF, 0xD8};
		public static readonly byte[] AstcSignature = {0x5C, 0xA1, 0xAB, 0x13};
		public static readonly byte[] PvrtcSignature = {0x50, 0x56, 0x52, 0x03};

		/// <summary>
		/// Whether texture should be converted to ETC1 if possible
		/// </summary>
		public bool ConvertToEtc1IfPossible;

		/// <summary>
		/// Whether texture should be converted to PVRTC if possible
		/// </summary>
		public bool ConvertToPvrtcIfPossible;

		/// <summary>
		/// Whether texture's width and height should be upscaled to the nearest power of two
		/// </summary>
		public bool OutputPowerOfTwo;

		protected Stream Filestream;
		protected string Filename;
		public abstract byte[] GetStreamingTextureData(int textureIndex, uint MipLevel = 0);
		public bool StreamingMode;
		protected long DataOffset;
		public abstract void Decode(Stream stream, OnHeaderReady onHeaderReady = null);
		private int? targetWidth;
		private int? targetHeight;

		public bool ScanlineResizeIfPossible = true;

		static bool StartsWith(byte[] a1, int offset, byte[] a2)
		{
			// A signature longer than the remaining bytes cannot match.
			if (a1.Length - offset < a2.Length) return false;
			for (int i = 0, j = offset; i < a2.Length; i++, j++)
			{
				if (a1[j] != a2[i]) return false;
			}
			return true;
		}

		/// <summary>
		/// The decoder keeps the opened stream; in streaming mode it later reopens the file by
		/// Filename.
		/// </summary>
		public static TextureDecoder Create (string filename, bool streamMode = false)
		{
			var stream = File.Open(filename, FileMode.Open, FileAccess.Read);
			var ret = Create(stream);
			ret.Filename = filename;
			ret.Filestream = stream;
			ret.StreamingMode = streamMode;
			return ret;
		}
				
		/// <summary>
		/// Releases any resources being held
		/// </summary>
		public void FreeResources ()
		{
			if (Filestream != null)
			{
				Filestream.Close();
				Filestream.Dispose();
				Filestream = null;
			}
			ClearTemporaries();
		}

		public virtual void CombineAlphaIfPossible() {}
		public virtual void SplitAlphaIfPossible() {}

		public static TextureDecoder Create(Stream stream)
		{
			// Seeking is needed to rewind after sniffing the header.
			if (!stream.CanSeek) throw new InvalidOperationException("Stream is nonseekable");
			// The PNG signature is the longest one checked, so reading its 8 bytes is enough to
			// tell every format apart.
			int headLen = PngSignature.Length;
			if (stream.Length < headLen) throw new InvalidOperationException("Not enough data to determine image format, length < " + headLen);
			var buff = new byte[headLen];
			int len = stream.Read(buff, 0, headLen);
			// Rewinds so each decoder starts at the signature; PvrDecoder then skips the next 8
			// bytes of the header.
			stream.Seek(-headLen, SeekOrigin.Current);
			if (StartsWith(buff, 0, PngSignature))
			{
				return new PngDecoder {Filestream = stream};
			}
			if (StartsWith(buff, 0, JpegSignature))
			{
				return new JpegDecoder {Filestream = stream};
			}
			if (StartsWith(buff, 0, AstcSignature))
			{
				throw new NotImplementedException("astc format");
			}
			if (StartsWith(buff, 0, PvrtcSignature))
			{
				return new PvrDecoder {Filestream = stream};
			}
			throw new NotSupportedException("Not supported format");
		}

		public static bool IsPowerOfTwo(int x)
		{
			// Zero is excluded because 0 & -1 is 0.
			return (x != 0) && ((x & (x - 1)) == 0);
		}

		public static int NextPowerOfTwo(int x)
		{
			if (IsPowerOfTwo(x)) return x;
			return Mathf.NextPowerOfTwo(x);
		}

		/// <summary>
		/// Width of the (Decoded) Texture
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Height of the (Decoded) Texture
		/// </summary>
		public int Height { get; set; }

		/// <summary>
		/// Represents RowStride of decoded texture, useful for PS3's RSX 128byte alignment, not used at the moment
		/// </summary>
		public int RowStride { get; set; }

		/// <summary>
		/// Texture Format
		/// </summary>
		public TextureFormat TextureFormat { get; protected set; }

		/// <summary>
		/// Whether the texture has mipmaps
		/// </summary>
		public bool MipMap { get; protected set; }

		public uint MaxMipLevel { get; protected set; }
		public int TextureCount
		{
			// The first dimension of RawDataList indexes the texture or surface.
			get { return RawDataList != null? RawDataList.GetUpperBound(0) + 1 : 0; }
		}

		/// <summary>
		/// Decoded Texture Data, if TextureCount > 1, they will be returned in this fashion:
		/// 
		/// mipmap 1
		///		texture 1
		///		texture 2
		/// mipmap 2
		///		texture 1
		///		texture 2
		///		
		/// and so on
		/// </summary>
		protected byte[,][] RawDataList { get; set; }
		protected byte[][] CompressedRawDataList { get; set; }

		/// <summary>
		/// Gets the Texture Data
		/// </summary>
		/// <param name="textureIndex">Texture index, usually 0 for most texture formats</param>
		/// <returns></returns>
		public byte[] GetTextureData(int textureIndex, uint MipLevel = 0)
		{
			// A compressed copy, when present, wins over raw data and always yields mip 0,
			// whatever MipLevel is passed.
			if (CompressedRawDataList != null && CompressedRawDataList[textureIndex] != null)
				{
				byte[] data = null;
				using (var TextureStream = new MemoryStream(CompressedRawDataList[textureIndex]))
				using (var timedIfStream = new GZipStream(TextureStream, CompressionMode.Decompress))
				using (var decompressedTextureStream = new MemoryStream())
				{
					timedIfStream.CopyTo(decompressedTextureStream);
					data = decompressedTextureStream.ToArray();
				}
				return data;
			}
			else
			{
				if (StreamingMode)
					return GetStreamingTextureData(textureIndex, MipLevel);
				return RawDataList[textureIndex, MipLevel];
			}
		}

		/// <summary>
		/// Gets the "Real" Width of the texture, as opposed to the easy-scaled Width
		/// </summary>
		/// <returns></returns>
		public int GetWidth(uint MipLevel = 0)
		{
			// For example, a Width of 256 at level 3 gives 32; this can reach 0 for deep levels.
			return Width >> (int)MipLevel;
		}

		/// <summary>
		/// Gets the "Real" Height of the texture, as opposed to the easy-scaled Height
		/// </summary>
		/// <returns></returns>
		public int GetHeight(uint MipLevel = 0)
		{
			return Height >> (int)MipLevel;
		}

		/// <summary>
		/// Counts halvings until Width is no larger than targetWidth. For example, Width 1024 and
		/// target 300 gives 2, which is 256.
		/// </summary>
		public int GetMipLevel (int targetWidth)
		{
			if (targetWidth < Width)
			{
				int mipLevel = 0;
				for (int i = Width; targetWidth < i && i > 0; i = i >> 1)
				{
					mipLevel++;
				}
				return mipLevel;
			}
			return 0;
		}

		/// <summary>
		/// Determines whether if the texture can be converted into PVRTC, true if all these conditions are met:
		/// 
		/// 1) Running on iOS
		/// 2) PVRTC is supported on this device
		/// 3) Whether ConvertToPvrtcIfPossible is true
		/// 4) Texture width and height are the same
		/// 5) Texture width is at least 256 and a power of two
		/// 
		/// </summary>
		/// <param name="width">Width</param>
		/// <param name="height">Height</param>
		/// <returns></returns>
		protected bool CanConvertToPvrtc(int width, int height)
		{
			return Application.platform == RuntimePlatform.IPhonePlayer
				   && SystemInfo.SupportsTextureFormat(TextureFormat.PVRTC_RGBA4)
				   && ConvertToPvrtcIfPossible && width == height && width >= 256 && IsPowerOfTwo(width);
		}

		/// <summary>
		/// Determines whether if the texture can be converted into ETC1, true if all these conditions are met:
		/// 
		/// 1) Running on Android
		/// 2) ETC1 is supported on this device
		/// 3) Whether ConvertToEtc1IfPossible is true
		/// 4) Either texture width or height is at least 256
		/// 5) Texture width and height are divisible by 4
		/// 
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		protected bool CanConvertToEtc1(int width, int height)
		{
			return Application.platform == RuntimePlatform.Android
				   && SystemInfo.SupportsTextureFormat(TextureFormat.ETC_RGB4)
				   && ConvertToEtc1IfPossible
				   && (width >= 256 || height >= 256)
				   && width % 4 == 0
				   && height % 4 == 0;
        }

		[Conditional("COMPRESSED_STREAMS")]
		protected void CompressRawData() {
				Debug.Log("Compressing raw data");
			// The first dimension of RawDataList counts the textures; only mip 0 of each row
			// is compressed.
			CompressedRawDataList = new byte[RawDataList.GetLength(0)][];
				if (Width >= 512 || Height >= 512)
				{
					for (int i = 0; i < CompressedRawDataList.Length; i++)
					{
						if (RawDataList[i, 0] != null)
						{
							using (MemoryStream compressedTextureStream = new MemoryStream())
							using (GZipStream timedCompressorStream = new GZipStream(compressedTextureStream, CompressionMode.Compress))
							using (MemoryStream uncompressedTextureStream = new MemoryStream(RawDataList[i, 0]))
							{
								uncompressedTextureStream.CopyTo(timedCompressorStream);
								// The gzip stream must be disposed first to flush its trailer,
								// otherwise ToArray would miss trailing bytes.
								timedCompressorStream.Dispose();
								CompressedRawDataList[i] = compressedTextureStream.ToArray();
							}
						}
					}
				}
		}
		/// <summary>
		/// Width of the source (undecoded) Texture
		/// </summary>
		protected int SourceWidth { get; set; }

		/// <summary>
		/// Height of the source (un)decoded Texture
		/// </summary>
		protected int SourceHeight { get; set; }

		/// <summary>
		/// Width of output texture, default to SourceWidth
		/// </summary>
		public int TargetWidth
		{
			get
			{
				return targetWidth ?? SourceWidth;
			}

			set
			{
				targetWidth = value;
			}
		}

		/// <summary>
		/// Height of output texture, default to SourceHeight
		/// </summary>
		public int TargetHeight
		{
			get
			{
				return targetHeight ?? SourceHeight;
			}

			set
			{
				targetHeight = value;
			}
		}

		/// <summary>
		/// Represents BufferStart of decoded texture, useful for PS3's RSX 128byte alignment, not used at the moment
		/// </summary>
		public int BufferStart { get; set; }

		public void Decode()
		{
			Decode(Filestream, null);
		}

		public void DecodeHeader()
		{
		}

		/// <summary>
		/// Resamples from Source size to Target size for RGBA32 and RGB24 only; other formats are
		/// left untouched. Buffers are pinned for the native call and always unpinned.
		/// </summary>
		protected void ResizeBilinear(ref byte[] source)
		{
			switch (TextureFormat)
			{
				case TextureFormat.RGBA32:
					var result4 = new byte[TargetWidth * 4 * TargetHeight];
					var handle4Source = GCHandle.Alloc(source, GCHandleType.Pinned);
					var handle4Result = GCHandle.Alloc(result4, GCHandleType.Pinned);
					try
					{
						ImagingWrapper.ResizeBilinearRGBA32(
							handle4Source.AddrOfPinnedObject(), SourceWidth, SourceHeight,
							handle4Result.AddrOfPinnedObject(), 0, 0, TargetWidth, TargetHeight, TargetWidth);
					}
					finally
					{
						handle4Result.Free();
						handle4Source.Free();
					}
					source = result4;
					Width = TargetWidth;
					Height = TargetHeight;
					break;
				case TextureFormat.RGB24:
					var result3 = new byte[TargetWidth * 3 * TargetHeight];
					var handle3Source = GCHandle.Alloc(source, GCHandleType.Pinned);
					var handle3Result = GCHandle.Alloc(result3, GCHandleType.Pinned);
					try
					{
						ImagingWrapper.ResizeBilinearRGB24(
							handle3Source.AddrOfPinnedObject(), SourceWidth, SourceHeight,
							handle3Result.AddrOfPinnedObject(), 0, 0, TargetWidth, TargetHeight, TargetWidth);
					}
					finally
					{
						handle3Result.Free();
						handle3Source.Free();
					}
					source = result3;
					Width = TargetWidth;
					Height = TargetHeight;
					break;
			}
		}

		public void ClearTemporaries()
		{
			RawDataList = null;
			CompressedRawDataList = null;
		}
			
		public Texture2D CreateTexture(bool Mipmap = false, bool markNonReadable = true, int index = 0, uint miplevel = 0, int MinTextureRes = 0)
		{
			// Picks the requested level but never beyond the last available one; with MaxMipLevel
			// 0 this stays at 0.
			uint decodemip = MaxMipLevel -1;
			if (MaxMipLevel == 0) decodemip = 0;

			if (decodemip >= miplevel)
				decodemip = miplevel;


			int width = this.Width;
			int height = this.Height;

			// Stops halving early once width reaches MinTextureRes. For example, 1024 with level 3
			// and MinTextureRes 256 stops at level 2, which is 256.
			for (uint i = 0; i < decodemip; i++)
			{
				if (MinTextureRes != 0 && width <= MinTextureRes)
				{
					decodemip = i;
					break;
				}

				width = width >> 1;
				height = height >> 1;
			}
			if (decodemip == MaxMipLevel && decodemip > 0)
				Debug.Log("Wow using mip level:" + decodemip + ":"+ MaxMipLevel);

			var texture = new Texture2D(width, height, TextureFormat, Mipmap);
			texture.LoadImageRaw(this, index, markNonReadable, decodemip);
			texture.name = "NewlyCreated";
			return texture;

		}
	}
}
