using System;
using System.Runtime.InteropServices;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// Image operations over pinned pixel buffers.
	/// </summary>
	public static class ImagingWrapper
	{
		/// <summary>
		/// Resamples a source image of sourceWidth x sourceHeight RGBA32 pixels to targetWidth x
		/// targetHeight, written at (targetX, targetY) of a target whose rows are targetStride pixels.
		/// </summary>
		public static void ResizeBilinearRGBA32(IntPtr source, int sourceWidth, int sourceHeight,
			IntPtr target, int targetX, int targetY, int targetWidth, int targetHeight, int targetStride)
		{
			ResizeBilinear(4, source, sourceWidth, sourceHeight, target, targetX, targetY, targetWidth, targetHeight, targetStride);
		}

		/// <summary>
		/// ResizeBilinearRGBA32 for RGB24 pixels.
		/// </summary>
		public static void ResizeBilinearRGB24(IntPtr source, int sourceWidth, int sourceHeight,
			IntPtr target, int targetX, int targetY, int targetWidth, int targetHeight, int targetStride)
		{
			ResizeBilinear(3, source, sourceWidth, sourceHeight, target, targetX, targetY, targetWidth, targetHeight, targetStride);
		}

		static void ResizeBilinear(int channels, IntPtr source, int sourceWidth, int sourceHeight,
			IntPtr target, int targetX, int targetY, int targetWidth, int targetHeight, int targetStride)
		{
			var src = new byte[sourceWidth * sourceHeight * channels];
			Marshal.Copy(source, src, 0, src.Length);
			var row = new byte[targetWidth * channels];
			for (int y = 0; y < targetHeight; y++)
			{
				// Pixel centres of the target mapped onto the source, clamped to its edges.
				float sy = Math.Max((y + 0.5f) * sourceHeight / targetHeight - 0.5f, 0);
				int y0 = Math.Min((int)sy, sourceHeight - 1), y1 = Math.Min(y0 + 1, sourceHeight - 1);
				float fy = sy - y0;
				for (int x = 0; x < targetWidth; x++)
				{
					float sx = Math.Max((x + 0.5f) * sourceWidth / targetWidth - 0.5f, 0);
					int x0 = Math.Min((int)sx, sourceWidth - 1), x1 = Math.Min(x0 + 1, sourceWidth - 1);
					float fx = sx - x0;
					for (int c = 0; c < channels; c++)
					{
						float top = src[(y0 * sourceWidth + x0) * channels + c] * (1 - fx) + src[(y0 * sourceWidth + x1) * channels + c] * fx;
						float bottom = src[(y1 * sourceWidth + x0) * channels + c] * (1 - fx) + src[(y1 * sourceWidth + x1) * channels + c] * fx;
						row[x * channels + c] = (byte)Math.Min(255, (int)(top * (1 - fy) + bottom * fy + 0.5f));
					}
				}
				Marshal.Copy(row, 0, IntPtr.Add(target, ((targetY + y) * targetStride + targetX) * channels), row.Length);
			}
		}
	}
}
