/*
 * Keeps an array of per-layer draw settings that can be reset to empty. Each new LayerProperties
 * is an untextured white layer with unit tiling, zero offset and no rotation.
 */
using UnityEngine;

public class LayerRenderer : MonoBehaviour {

	public LayerProperties[] Layers;

	void Start () {
	}

	void Update () {
	}

	public void ClearAllLayers()
	{
		// An empty array, not null, so callers can still read Length and loop over it.
		Layers = new LayerProperties[0];
	}
}

[System.Serializable]
public class LayerProperties
{
	public Texture2D Texture;
	public Texture2D TextureAlpha;
	public Color Color;
	public Vector2 Tiling;
	public Vector2 Offset;
	public float RotDegrees;

	public LayerProperties()
	{
		Color = Color.white;
		Tiling = Vector2.one;
		Offset = Vector2.zero;
		RotDegrees = 0; 
		Texture = null;
		TextureAlpha = null;
	}

}
