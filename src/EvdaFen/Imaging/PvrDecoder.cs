/*
 * Parses a PVR texture header and maps its pixel format to a Unity TextureFormat, a bits-per-pixel
 * value and a minimum level size. It then checks that the declared surfaces and mip levels fit in
 * the bytes after the metadata. Next it either reads every mip level of every surface into
 * RawDataList or, in streaming mode, only records where each one starts in the file. Both paths
 * walk the data level by level, with all surfaces of a level stored next to each other, and halve
 * width and height at each level. Decode must run before GetStreamingTextureData or the alpha
 * combine and split methods, which rely on the state it leaves behind.
 */
using System;
using System.IO;
using Ionic.Zlib;
using UnityEngine;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// Decodes pvr texture format
	/// </summary>
	public class PvrDecoder : TextureDecoder
	{
		private uint mipMapCount;
		private uint numSurface;
		/// <summary>
		/// Floor on any level's byte size for the current pixel format, applied by MipDataSize to
		/// small levels.
		/// </summary>
		private long minimumDataSize;
		/// <summary>
		/// Bytes from the end of the header metadata to the end of the stream, as set by
		/// DecodeHeader.
		/// </summary>
		private long dataSize;
		private uint bitsPerPixel;
		/// <summary>
		/// Indexed [surface][level]; filled only in streaming mode and read back by
		/// GetStreamingTextureData.
		/// </summary>
		private MipData[][] SurfaceOffsetData;

		public override void Decode(Stream stream, OnHeaderReady onHeaderReady = null)
		{
			var reader = new BinaryReader(stream);
			// After this call the stream sits on the first byte of pixel data, which the recording
			// and reading loops below depend on.
			DecodeHeader(reader, out mipMapCount, out numSurface, out bitsPerPixel, out minimumDataSize, out dataSize);

			MaxMipLevel = mipMapCount;

			Width = SourceWidth;
			Height = SourceHeight;
			// Divides exactly, because DecodeHeader rejects a dataSize that is not a multiple of
			// numSurface.
			var surfaceSize = dataSize / numSurface;

			int w = SourceWidth;
			int h = SourceHeight;

			if (StreamingMode)
			{
				// Offsets are absolute stream positions, so GetStreamingTextureData can seek from
				// the beginning of a freshly opened file.
				DataOffset = stream.Position;
				SurfaceOffsetData = new MipData[numSurface][];
				for (var surface = 0; surface < numSurface; surface++)
				{
					SurfaceOffsetData[surface] = new MipData[mipMapCount];
				}
				// Levels form the outer loop and surfaces the inner one. With 2 surfaces and a
				// 32768-byte level 0 starting at P, surface 1 starts at P+32768 and level 1 at
				// P+65536.
				for (var level = 0; level < mipMapCount; level++)
				{
					var mipDataSize = MipDataSize(w, h, bitsPerPixel, minimumDataSize);
					for (var surface = 0; surface < numSurface; surface++)
					{
						SurfaceOffsetData[surface][level] = new MipData()
										     	{
										     		MipLevel = level,
													dataSize = mipDataSize,
													Offset = stream.Position,
													MipWidth = w,
													MipHeight = h
										     	};
						stream.Seek(mipDataSize, SeekOrigin.Current);
					}
					// Clamping at 1 keeps non-square chains going. For example, 8x2 becomes 4x1,
					// then 2x1, then 1x1.
					w = Math.Max(w / 2, 1);
					h = Math.Max(h / 2, 1);
				}
				// Streaming mode keeps no open handle; each later read reopens the file by
				// Filename.
				Filestream.Close();
				Filestream.Dispose();
				Filestream = null;
				return;
			}
			var surfaceData = new byte [numSurface][];
			var rawDatalist = new byte[numSurface, mipMapCount][];

			for (var i = 0; i < numSurface; ++i)
			{
				surfaceData[i] = new byte[surfaceSize];
			}

			// Reads in the same level-major order that the streaming path records, each level into
			// its own array at rawDatalist[surface, level].
			for (var level = 0; level < mipMapCount; level++)
			{
				var mipDataSize = MipDataSize(w, h, bitsPerPixel, minimumDataSize);
				for (var surface = 0; surface < numSurface; surface++)
				{
					rawDatalist[surface, level] = new byte[mipDataSize];
					Read(stream, rawDatalist[surface, level], 0, mipDataSize);
				}
				w = Math.Max(w / 2, 1);
				h = Math.Max(h / 2, 1);
			}

            bool convertEtc1 = TextureFormat == TextureFormat.RGBA32 && CanConvertToEtc1(Width, Height);
            bool convertPvr = TextureFormat == TextureFormat.RGBA32 && CanConvertToPvrtc(Width, Height);
            bool halfscale = false;
            if (convertEtc1)
            {
                for (int i = 0; i < surfaceData.Length; i++)
                {
                    rawDatalist[i, 0] = ETC1Encoder.EncodeETC1(surfaceData[i], SourceWidth, SourceHeight);
                }
                
                if (halfscale)
                {
                    for (int i = 0; i < surfaceData.Length; i++)
                    {
                        surfaceData[i] = ETC1Encoder.HalfScaleETC1(surfaceData[i], SourceWidth, SourceHeight);
                    }
                    Width = SourceWidth/2;
                    Height = SourceHeight/2;
                }
                RawDataList = rawDatalist;
                TextureFormat = TextureFormat.ETC_RGB4;
                MipMap = false;
            }
            else if (convertPvr)
            {
                for (int i = 0; i < surfaceData.Length; i++)
                {
                    rawDatalist[i, 0] = PVRTCEncoder.EncodeToPVRTC(surfaceData[i], SourceWidth, SourceHeight);
                }
                RawDataList = rawDatalist;
                TextureFormat = TextureFormat.PVRTC_RGBA4;
            }
            else
            {
                RawDataList = rawDatalist;
                Width = SourceWidth;
                Height = SourceHeight;
            }
		}

		public override byte[] GetStreamingTextureData(int textureIndex, uint MipLevel = 0)
		{
			// Throws if the surface or level index is outside what Decode recorded.
			MipData offset = SurfaceOffsetData[textureIndex][MipLevel];
			var fs = File.Open(Filename, FileMode.Open, FileAccess.Read);
			fs.Seek(offset.Offset, SeekOrigin.Begin);
			byte[] data = new byte[offset.dataSize];
			// Reads the stored level size from its recorded offset, opening and closing the file
			// on every call.
			Read(fs, data, 0, offset.dataSize);
			fs.Close();
			fs.Dispose();
			return data;
		}

		private static long MipDataSize(int w, int h, uint bitsPerPixel, long minimumDataSize)
		{
			// The cast to long comes before the multiply so large dimensions don't overflow int. A
			// 256x256 level at 4 bpp takes 32768 bytes, while a 1x1 level at 4 bpp computes to 0
			// and is raised to the format's minimum, such as 32 for PVRTC.
			return Math.Max((long)w * h * bitsPerPixel / 8, minimumDataSize);
		}

		static void Read(Stream stream, byte[] rawData, int offset, long size)
		{
			// Each Read call asks for at most 32768 bytes, and the loop continues because
			// Stream.Read may return fewer than requested.
			const int blockUnit = 32768;
			while (0 < size)
			{
				var length = stream.Read(rawData, offset, (int)Math.Min(blockUnit, size));
				// If the stream ends early the loop stops, and the unread tail of rawData keeps
				// its zero default.
				if (length <= 0)
					break;
				offset += length;
				size -= length;
			}
		}

		void DecodeHeader(BinaryReader reader, out uint mipMapCount, out uint numSurface, out uint bitsPerPixel, out long minimumDataSize, out long dataSize)
		{
			// version, flags
			reader.BaseStream.Seek(8, SeekOrigin.Current);

			// pixelfromat
			var pixelFormat = reader.ReadUInt64();
			// The field skipped here is the colour space; the channel type read next goes unused
			// by the format switch.
			reader.BaseStream.Seek(4, SeekOrigin.Current); //colourSpace
			uint channelType = reader.ReadUInt32();

			switch (pixelFormat)
			{
				case (ulong)(PixelFormat.PVRTCI_2bpp_RGB):
					TextureFormat = TextureFormat.PVRTC_RGB2;
					bitsPerPixel = 2;
					minimumDataSize = 32;
					break;
				case (ulong)(PixelFormat.PVRTCI_2bpp_RGBA):
					TextureFormat = TextureFormat.PVRTC_RGBA2;
					bitsPerPixel = 2;
					minimumDataSize = 32;
					break;
				case (ulong)(PixelFormat.PVRTCI_4bpp_RGB):
					TextureFormat = TextureFormat.PVRTC_RGB4;
					bitsPerPixel = 4;
					minimumDataSize = 32;
					break;
				case (ulong)(PixelFormat.PVRTCI_4bpp_RGBA):
					TextureFormat = TextureFormat.PVRTC_RGBA4;
					bitsPerPixel = 4;
					minimumDataSize = 32;
					break;
				case (ulong)(PixelFormat.ETC1):
					TextureFormat = TextureFormat.ETC_RGB4;
					bitsPerPixel = 4;
					minimumDataSize = 8;
					break;
				case (ulong)(PixelFormat.BC1):
					TextureFormat = TextureFormat.DXT1;
					bitsPerPixel = 4;
					minimumDataSize = 8;
					break;
				case (ulong)(PixelFormat.BC3):
					TextureFormat = TextureFormat.DXT5;
					bitsPerPixel = 8;
					minimumDataSize = 16;
					break;
				case (ulong)(PixelFormat.ETC2_RGB):
					TextureFormat = TextureFormat.ETC2_RGB;
					bitsPerPixel = 4;
					minimumDataSize = 8;
					break;
				case (ulong)(PixelFormat.ETC2_RGBA):
					TextureFormat = TextureFormat.ETC2_RGBA8;
					bitsPerPixel = 8;
					minimumDataSize = 16;
					break;
				case (ulong)(PixelFormat.ETC2_RGB_A1):
					TextureFormat = TextureFormat.ETC2_RGBA1;
					bitsPerPixel = 4;
					minimumDataSize = 8;
					break;
				default:
					// Any pixel format outside these cases aborts decoding before dimensions are
					// read.
					throw new NotImplementedException("pixelFormat=" + pixelFormat);
			}

			// height
			SourceHeight = reader.ReadInt32();

			// width
			SourceWidth = reader.ReadInt32();

			// depth
			uint depth = reader.ReadUInt32();
			if (depth != 1) throw new NotImplementedException("depth=" + depth);

			// numsurface
			numSurface = reader.ReadUInt32();

			// numface
			uint faceNum = reader.ReadUInt32();
			if (faceNum != 1) throw new NotImplementedException("numFace=" + faceNum);

			// mipmapcount
			mipMapCount = reader.ReadUInt32();
			if (mipMapCount != 1) MipMap = false;

			// meta data
			uint metaDataSize = reader.ReadUInt32();
			if (0 < metaDataSize) reader.BaseStream.Seek(metaDataSize, SeekOrigin.Current);

			// Everything after the metadata to the end of the stream counts as texture data, so
			// trailing bytes are included.
			dataSize = reader.BaseStream.Length - reader.BaseStream.Position;

			// A zero count would make the modulo below and the per-surface division in Decode
			// fail.
			if (numSurface == 0)
				throw new InvalidOperationException("numSurface=" + numSurface);

			if (dataSize % numSurface != 0)
				throw new InvalidOperationException("dataSize=" + dataSize + " numSurface=" + numSurface);

			if (SourceWidth <= 0 || SourceHeight <= 0 || (long)SourceWidth * SourceHeight / 8 > dataSize)
				throw new InvalidOperationException("width=" + SourceWidth + " height=" + SourceHeight + " dataSize=" + dataSize);

			// This is a quick upper bound before the exact loop below. With dataSize 4096, minimum
			// 32 and 2 surfaces, at most 64 levels can pass.
			if (mipMapCount > dataSize / minimumDataSize / numSurface)
				throw new InvalidOperationException("mipMapCount=" + mipMapCount + " dataSize=" + dataSize);

			long requiredSize = 0;
			int w = SourceWidth;
			int h = SourceHeight;
			// Sums the real padded size of each level across all surfaces and throws as soon as
			// the total passes the available bytes. This guarantees that Decode's reads and seeks
			// stay inside the data.
			for (var level = 0; level < mipMapCount; level++)
			{
				requiredSize += MipDataSize(w, h, bitsPerPixel, minimumDataSize) * numSurface;
				if (requiredSize > dataSize)
					throw new InvalidOperationException("dataSize=" + dataSize + " mipMapCount=" + mipMapCount + " numSurface=" + numSurface);
				w = Math.Max(w / 2, 1);
				h = Math.Max(h / 2, 1);
			}
		}

		public override void CombineAlphaIfPossible()
		{
			// Applies only when exactly two ETC1 surfaces are held, and merges level by level into
			// one ETC2 RGBA8 surface.
			if (TextureCount == 2 && TextureFormat == TextureFormat.ETC_RGB4)
			{
				Debug.Log("Combining alpha");
				var data2 = new byte[1, mipMapCount][];
				for (int i = 0; i < mipMapCount; i++)
				{
					var retval = ETCTranscoder.TranscodeCombine(RawDataList[0, i], RawDataList[1, i]);
					// Clearing the old entries drops their references as each level is merged.
					RawDataList[0, i] = null;
					RawDataList[1, i] = null;
					data2[0, i] = retval;
				}
				RawDataList = data2;
				TextureFormat = TextureFormat.ETC2_RGBA8;
			}
		}

		public override void SplitAlphaIfPossible()
		{
			// The inverse of CombineAlphaIfPossible: one ETC2 RGBA8 surface becomes two ETC1
			// surfaces, one for colour and one for alpha, at every level.
			if (TextureCount == 1 && TextureFormat == TextureFormat.ETC2_RGBA8)
			{
				var data2 = new byte[2, mipMapCount][];
				for (int i = 0; i < mipMapCount; i++)
				{
					byte[] data, alpha;
					ETCTranscoder.TranscodeSplit(RawDataList[0, i], out data, out alpha);
					data2[0, i] = data;
					data2[1, i] = alpha;
					RawDataList[0, i] = null;
				}
				RawDataList = data2;
				TextureFormat = TextureFormat.ETC_RGB4;
			}
		}

		/// <summary>
		/// One entry per surface and level, describing where that level's bytes start and how many
		/// there are.
		/// </summary>
		struct MipData
		{
			public long Offset;
			public long dataSize;
			public long MipLevel;
			public int MipWidth;
			public int MipHeight;
		}
	}
}
