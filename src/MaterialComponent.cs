using UnityEngine;

/// <summary>
/// One part of an imported avatar asset: the material its renderer draws with and the texture
/// that material starts from.
/// </summary>
public class MaterialComponent : MonoBehaviour
{
	public Material Material;
	public Texture2D MaterialBaseTexture;
}
