using UnityEngine;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// Decodes png files to RGBA32
	/// </summary>
	public class PngDecoder : StbImageDecoder
	{
		public PngDecoder()
		{
			TextureFormat = TextureFormat.RGBA32;
		}
	}
}
