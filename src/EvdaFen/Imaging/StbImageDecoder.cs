using System;
using System.IO;
using StbImageSharp;
using UnityEngine;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// Decodes a PNG or JPEG file through StbImageSharp into one surface of one level, resized to
	/// TargetWidth x TargetHeight. In streaming mode Decode reads only the header and closes the file;
	/// the pixels are decoded from Filename when they are asked for.
	/// </summary>
	public abstract class StbImageDecoder : TextureDecoder
	{
		public override void Decode(Stream stream, OnHeaderReady onHeaderReady = null)
		{
			long start = stream.Position;
			ImageInfo? info = ImageInfo.FromStream(stream);
			if (info == null)
				throw new InvalidOperationException("Cannot read the image header");
			stream.Seek(start, SeekOrigin.Begin);
			SourceWidth = info.Value.Width;
			SourceHeight = info.Value.Height;
			MaxMipLevel = 1;
			if (onHeaderReady != null)
				onHeaderReady(this);
			Width = TargetWidth;
			Height = TargetHeight;

			if (StreamingMode)
			{
				Filestream.Close();
				Filestream.Dispose();
				Filestream = null;
				return;
			}
			RawDataList = new byte[1, 1][];
			RawDataList[0, 0] = DecodePixels(stream);
		}

		public override byte[] GetStreamingTextureData(int textureIndex, uint MipLevel = 0)
		{
			using (var fs = File.Open(Filename, FileMode.Open, FileAccess.Read))
			{
				return DecodePixels(fs);
			}
		}

		private byte[] DecodePixels(Stream stream)
		{
			var components = TextureFormat == TextureFormat.RGBA32 ? ColorComponents.RedGreenBlueAlpha : ColorComponents.RedGreenBlue;
			byte[] data = ImageResult.FromStream(stream, components).Data;
			if (TargetWidth != SourceWidth || TargetHeight != SourceHeight)
				ResizeBilinear(ref data);
			return data;
		}
	}
}
