/*
 * Passes texture, color and tiling/offset changes to a MaterialPropertyBlockSetter, which stores
 * the values. It adds flip and vertical-offset steps on a Vector4. In that vector, index 0 acts as
 * horizontal tiling, index 2 as horizontal offset and index 3 as vertical offset. Each edit reads
 * the current vector, changes it and writes the whole vector back.
 */
using System.Collections.Generic;
using UnityEngine;

using EvdaFen;
using EvdaFen.Efa;
using AdvancedInspector;
using DG.Tweening;


public class MaterialChanger : MonoBehaviour {

	/// <summary>
	/// Returns the setter's renderer list, so the setter must be assigned before this is read.
	/// </summary>
	public List<Renderer> Renderers { get { return MaterialPropertyBlockSetter.Renderers; } }

	public List<Texture> Textures = new List<Texture>();

	// Exposed to Unity Editor,  

	public Texture TextureToUse;
	public MaterialPropertyBlockSetter MaterialPropertyBlockSetter;

	public float OffsetAmount = 0.1f;
	public float OffsetMin = -0.9f;
	public float OffsetMax = 0.9f;

	[Inspect]
	public void UseTexture()
	{
		// The texture is copied to the setter before UseTexture, which then applies it.
		MaterialPropertyBlockSetter.TextureToUse = TextureToUse;
		MaterialPropertyBlockSetter.UseTexture();
	}

	[Inspect]
	public void FlipTexture()
	{
		Vector4 TextureTilingAndOffset = MaterialPropertyBlockSetter.GetTextureTilingAndOffset();
		// Negating the horizontal tiling mirrors the texture. Setting the offset to 1 - offset
		// keeps it in the same 0–1 span. For example, tiling 1 and offset 0 become -1 and 1, and
		// flipping again restores 1 and 0.
		TextureTilingAndOffset[0] = TextureTilingAndOffset[0] * -1;	

		// Offset

		TextureTilingAndOffset[2] = 1 - TextureTilingAndOffset[2];
		
		MaterialPropertyBlockSetter.SetTextureTilingAndOffset(TextureTilingAndOffset);
	}

	public bool IsTextureFlipped()
	{
		// A negative horizontal tiling means the texture is currently mirrored.
		return MaterialPropertyBlockSetter.GetTextureTilingAndOffset()[0] < 0;
	}

	[Inspect]
	public void OffsetTextureUp()
	{
		// Each step lowers the vertical offset by OffsetAmount, but not below OffsetMin. For
		// example, -0.85 goes to -0.95, which is clamped to -0.9.
		Vector4 TextureTilingAndOffset = MaterialPropertyBlockSetter.GetTextureTilingAndOffset();
		// Offset
		TextureTilingAndOffset[3] = Mathf.Max(TextureTilingAndOffset[3] - OffsetAmount, OffsetMin);
		
		MaterialPropertyBlockSetter.SetTextureTilingAndOffset(TextureTilingAndOffset);
	}

	[Inspect]
	public void OffsetTextureDown()
	{
		// The mirror of OffsetTextureUp: it raises the offset by OffsetAmount, capped at
		// OffsetMax.
		Vector4 TextureTilingAndOffset = MaterialPropertyBlockSetter.GetTextureTilingAndOffset();
		// Offset
		TextureTilingAndOffset[3] = Mathf.Min(TextureTilingAndOffset[3] + OffsetAmount, OffsetMax);
		
		MaterialPropertyBlockSetter.SetTextureTilingAndOffset(TextureTilingAndOffset);
	}

	public Vector4 GetTextureTilingAndOffset()
	{
		return MaterialPropertyBlockSetter.GetTextureTilingAndOffset();
	}

	public void SetTextureTilingAndOffset(Vector4 textureTilingAndOffset)
	{
		MaterialPropertyBlockSetter.SetTextureTilingAndOffset(textureTilingAndOffset);
	}

	public Color GetColor()
	{
		return MaterialPropertyBlockSetter.GetColor();
	}

	public void SetColor(Color color)
	{
		MaterialPropertyBlockSetter.SetColor(color);
	}
}
