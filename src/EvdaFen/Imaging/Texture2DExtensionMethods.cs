using System;
using System.Linq;
using UnityEngine;
using EvdaFen.Imaging;

namespace EvdaFen.Imaging
{
	public static class Texture2DExtensionMethods
	{
		/// <summary>
		/// Uploads one surface from the decoder, from the given mip on as far as the texture's mip
		/// chain goes. On any failure it logs, loads an empty image so the texture is left in a
		/// defined state, and returns false.
		/// </summary>
		public static bool LoadImageRaw(this Texture2D texture, TextureDecoder decoder, int index = 0,
			bool markNonReadable = false, uint mipLevel = 0)
		{
			if (String.IsNullOrEmpty(texture.name))
				texture.name = "LoadImageRaw";
			try
			{
				var data = decoder.GetTextureData(index, mipLevel);
				for (uint level = 1; level < texture.mipmapCount; level++)
					data = data.Concat(decoder.GetTextureData(index, mipLevel + level)).ToArray();
				texture.LoadRawTextureData(data);
				data = null;
				// Apply with updateMipmaps false keeps the uploaded levels as given;
				// markNonReadable frees the CPU copy.
				texture.Apply(false, markNonReadable);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				texture.LoadImage(new byte[0], true);
				return false;
			}
			return true;
		}
	}
}
