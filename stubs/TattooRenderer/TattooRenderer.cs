// Stand-in for the game's layered texture renderer (TattooRenderer), which draws texture layers on
// the GPU: nothing is drawn here. It keeps the layers of the current render and hands back a texture
// of the render size.
using System.Collections.Generic;
using UnityEngine;

public class TattooRenderer : MonoBehaviour
{
	public bool UsePingPong;

	/// <summary>The layers given since the last PreRenderSetup, in order.</summary>
	public readonly List<LayerProperties> Layers = new List<LayerProperties>();

	private ShaderBinaryBlend.Quality quality = ShaderBinaryBlend.Quality.R512;
	private TextureFormat tempTexFormat = TextureFormat.RGB24;

	public void ResetRendererMaterial()
	{
	}

	public void SetRTQuality(ShaderBinaryBlend.Quality quality, ShaderBinaryBlend.Colorbits colorbits)
	{
		this.quality = quality;
	}

	public void SetTempTexFormat(TextureFormat format)
	{
		tempTexFormat = format;
	}

	public void PreRenderSetup()
	{
		Layers.Clear();
	}

	public void RenderLayer(LayerProperties layer)
	{
		Layers.Add(layer);
	}

	/// <summary>A new texture of the render size in the temp texture format.</summary>
	public Texture2D GetClonedTexture()
	{
		return new Texture2D((int)quality, (int)quality, tempTexFormat, false);
	}

	public void PostRenderTeardown()
	{
	}
}
