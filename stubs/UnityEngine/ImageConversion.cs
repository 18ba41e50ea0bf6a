// Stand-in for the Unity engine (UnityEngine.ImageConversion): EncodeToPNG writes an RGBA32 or
// RGB24 texture's top level as a PNG file, rows in the order LoadImage reads them.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Pixels go row by row after a zero filter byte as 8-bit RGBA, are zlib-compressed into one
	/// IDAT chunk between IHDR and IEND, and each chunk ends with a CRC-32 over its type and data.
	/// </summary>
	public static class ImageConversion
	{
		private static readonly uint[] crcTable = MakeCrcTable();

		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			Color32[] pixels = tex.GetPixels32();
			int w = tex.width, h = tex.height;
			var raw = new byte[h * (w * 4 + 1)];
			for (int y = 0, o = 0; y < h; y++)
			{
				raw[o++] = 0;
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[y * w + x];
					raw[o++] = c.r;
					raw[o++] = c.g;
					raw[o++] = c.b;
					raw[o++] = c.a;
				}
			}
			byte[] compressed;
			using (var buffer = new MemoryStream())
			{
				using (var zlib = new ZLibStream(buffer, CompressionLevel.Optimal, true))
					zlib.Write(raw, 0, raw.Length);
				compressed = buffer.ToArray();
			}
			using (var png = new MemoryStream())
			{
				png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
				var header = new byte[13];
				WriteInt(header, 0, w);
				WriteInt(header, 4, h);
				header[8] = 8;
				header[9] = 6;
				WriteChunk(png, "IHDR", header);
				WriteChunk(png, "IDAT", compressed);
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		private static void WriteChunk(Stream png, string type, byte[] data)
		{
			var length = new byte[4];
			WriteInt(length, 0, data.Length);
			png.Write(length, 0, 4);
			byte[] typeBytes = Encoding.ASCII.GetBytes(type);
			png.Write(typeBytes, 0, 4);
			png.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in typeBytes)
				crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			foreach (byte b in data)
				crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			var crcBytes = new byte[4];
			WriteInt(crcBytes, 0, (int)(crc ^ 0xFFFFFFFF));
			png.Write(crcBytes, 0, 4);
		}

		private static void WriteInt(byte[] target, int offset, int value)
		{
			target[offset] = (byte)(value >> 24);
			target[offset + 1] = (byte)(value >> 16);
			target[offset + 2] = (byte)(value >> 8);
			target[offset + 3] = (byte)value;
		}

		private static uint[] MakeCrcTable()
		{
			var table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}
	}
}
