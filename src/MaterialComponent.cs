using UnityEngine;

/// <summary>
/// One part of an imported avatar asset: the material its renderer draws with and the texture
/// that material starts from.
/// </summary>
public class MaterialComponent : MonoBehaviour
{
	public Material Material;
	public Texture2D MaterialBaseTexture;

	private Texture2D renderedTexture;

	/// <summary>
	/// Draws the base texture and the layers through the scene's TattooRenderer and puts the result
	/// on the material; without layers the material gets the base texture. The previous result is
	/// destroyed.
	/// </summary>
	public void RenderMaterial()
	{
		if (Material == null)
			return;
		Texture2D result = MaterialBaseTexture;
		LayerRenderer layers = GetComponent<LayerRenderer>();
		GameObject holder = GameObject.FindGameObjectWithTag("TattooRenderer");
		if (layers != null && layers.Layers != null && layers.Layers.Length > 0 && holder != null)
		{
			TattooRenderer tattooRenderer = holder.GetComponent<TattooRenderer>();
			tattooRenderer.ResetRendererMaterial();
			tattooRenderer.PreRenderSetup();
			LayerProperties baseLayer = new LayerProperties();
			baseLayer.Texture = MaterialBaseTexture;
			tattooRenderer.RenderLayer(baseLayer);
			for (int i = 0; i < layers.Layers.Length; i++)
			{
				tattooRenderer.RenderLayer(layers.Layers[i]);
			}
			result = tattooRenderer.GetClonedTexture();
			tattooRenderer.PostRenderTeardown();
		}
		if (renderedTexture != null)
			DestroyImmediate(renderedTexture);
		renderedTexture = result != MaterialBaseTexture ? result : null;
		Material.SetTexture("_MainTex", result);
	}
}
