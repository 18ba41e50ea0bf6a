/*
 * Compresses an RGB24 or RGBA32 Texture2D with the ETC1 or PVRTC encoder, returning null for a
 * null source or any other format. The result's name is the source name plus a format suffix.
 */
using UnityEngine;

public static class TextureEncoder
{
    public enum CompFormat
    {
        Default = 0,
        ETC1 = 1,
		PVRTC = 2
    }
	
	/// <summary>
	/// Compress the specified source.
	/// </summary>
	/// <param name="source">Source.</param>
	/// <param name="target">Target.</param>
	public static Texture2D Compress(Texture2D source, CompFormat target = CompFormat.Default)
	{

        if (source == null)
        {
            Debug.Log("Trying to compress a null texture?!?");
            return null;
        }
		
		if (source.format != TextureFormat.RGB24 && source.format != TextureFormat.RGBA32)
			return null;
		Texture2D retvalTex = null;

        switch (target)
        {
            case CompFormat.Default:
				// Default takes the ETC1 path with extra logging; a source named "icon" yields
				// "icon_ETC1_RT".
				retvalTex = ETC1Encoder.Encode(source);
				if(retvalTex == null)
					Debug.Log("Compress tex is null");
				if(string.IsNullOrEmpty(source.name))
					Debug.Log("Name is null or empty!!");

				if(retvalTex != null)
					retvalTex.name = source.name + "_ETC1_RT";
				break;
            case CompFormat.ETC1:
				retvalTex = ETC1Encoder.Encode(source);
				if(retvalTex != null)
					retvalTex.name = source.name + "_ETC1_RT";
				break;
			case CompFormat.PVRTC:
				// The PVRTC result is named with a "_PVRTC_RT" suffix.
				retvalTex =PVRTCEncoder.Encode(source);
				retvalTex.name = source.name + "_PVRTC_RT";
				break;
        }
		return retvalTex;
    }

}
