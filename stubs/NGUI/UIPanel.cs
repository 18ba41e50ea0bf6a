// Stand-in for NGUI (UIPanel): the area its widgets are clipped to. The clip region is a rectangle
// in the panel's space (centre and size, shifted by clipOffset); worldCorners gives it in the world.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public delegate void OnClippingMoved(UIPanel panel);

	/// <summary>Called when the clip region moves over the content (UIScrollView.MoveRelative).</summary>
	public OnClippingMoved onClipMove;

	/// <summary>Centre (x, y) and size (z, w) of the clip region.</summary>
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;

	/// <summary>Bottom-left, top-left, top-right and bottom-right corners of the clip region.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			float x0 = clipOffset.x + baseClipRegion.x - 0.5f * baseClipRegion.z;
			float y0 = clipOffset.y + baseClipRegion.y - 0.5f * baseClipRegion.w;
			float x1 = x0 + baseClipRegion.z;
			float y1 = y0 + baseClipRegion.w;
			Transform t = transform;
			return new Vector3[]
			{
				t.TransformPoint(new Vector3(x0, y0)),
				t.TransformPoint(new Vector3(x0, y1)),
				t.TransformPoint(new Vector3(x1, y1)),
				t.TransformPoint(new Vector3(x1, y0)),
			};
		}
	}
}
