using UnityEngine;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// Decodes jpeg files to RGB24
	/// </summary>
	public class JpegDecoder : StbImageDecoder
	{
		public JpegDecoder()
		{
			TextureFormat = TextureFormat.RGB24;
		}
	}
}
