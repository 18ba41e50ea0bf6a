using UnityEngine;

/// <summary>
/// The root of a loaded boutique. A boutique shown as a preview (on the map) keeps its scripts
/// still; the boutique the player is in runs them.
/// </summary>
public class ShopController : MonoBehaviour
{
	public bool IsPreview { get; private set; }

	public void EnablePreviewShop()
	{
		IsPreview = true;
		SetShopComponentsEnabled(false);
	}

	public void EnableShopComponent()
	{
		IsPreview = false;
		SetShopComponentsEnabled(true);
	}

	private void SetShopComponentsEnabled(bool isEnabled)
	{
		foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (behaviour != this)
			{
				behaviour.enabled = isEnabled;
			}
		}
	}
}
