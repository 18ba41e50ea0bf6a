using System.Collections.Generic;
using UnityEngine;

namespace EvdaFen.Efa
{
	/// <summary>
	/// Gives its renderers their own textures, main texture tiling/offset and colour through a
	/// property block, so objects that share a material can look different without copying it.
	/// </summary>
	public class MaterialPropertyBlockSetter : MonoBehaviour
	{
		[System.Serializable]
		public class TextureProperty
		{
			public string Name;
			public Texture Value;
		}

		public List<Renderer> Renderers = new List<Renderer>();
		public List<TextureProperty> TextureOverrides = new List<TextureProperty>();
		public Texture TextureToUse;

		// Tiling x, tiling y, offset x, offset y, as the shader's _MainTex_ST.
		private Vector4 textureTilingAndOffset = new Vector4(1, 1, 0, 0);
		private Color color = Color.white;
		private MaterialPropertyBlock block;

		/// <summary>
		/// Makes TextureToUse the renderers' main texture.
		/// </summary>
		public void UseTexture()
		{
			TextureOverrides.RemoveAll(p => p.Name == "_MainTex");
			TextureOverrides.Insert(0, new TextureProperty { Name = "_MainTex", Value = TextureToUse });
			UpdateMaterialPropertyBlock();
			Apply();
		}

		public Vector4 GetTextureTilingAndOffset()
		{
			return textureTilingAndOffset;
		}

		public void SetTextureTilingAndOffset(Vector4 textureTilingAndOffset)
		{
			this.textureTilingAndOffset = textureTilingAndOffset;
			UpdateMaterialPropertyBlock();
			Apply();
		}

		public Color GetColor()
		{
			return color;
		}

		public void SetColor(Color color)
		{
			this.color = color;
			UpdateMaterialPropertyBlock();
			Apply();
		}

		/// <summary>
		/// Rebuilds the block from the texture overrides, tiling/offset and colour; Apply hands it to
		/// the renderers.
		/// </summary>
		public void UpdateMaterialPropertyBlock()
		{
			if (block == null)
			{
				block = new MaterialPropertyBlock();
			}
			block.Clear();
			foreach (TextureProperty property in TextureOverrides)
			{
				block.SetTexture(property.Name, property.Value);
			}
			block.SetVector("_MainTex_ST", textureTilingAndOffset);
			block.SetColor("_Color", color);
		}

		public void Apply()
		{
			foreach (Renderer renderer in Renderers)
			{
				if (renderer != null)
				{
					renderer.SetPropertyBlock(block);
				}
			}
		}

		/// <summary>
		/// Takes the overrides off the renderers, which draw with their materials' own values again.
		/// </summary>
		public void Reset()
		{
			foreach (Renderer renderer in Renderers)
			{
				if (renderer != null)
				{
					renderer.SetPropertyBlock(null);
				}
			}
		}
	}
}
