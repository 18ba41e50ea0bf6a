// Stand-in for NGUI (UIScrollView): moves the content of the panel beside it while the clip region
// stays where it is on screen. Nothing is dragged here: the scripts move it.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
	}

	public Movement movement = Movement.Horizontal;

	/// <summary>Whether a drag past the content's edges springs back inside the panel.</summary>
	public bool restrictWithinPanel = true;

	/// <summary>Moves the panel and its content by relative; the clip region is shifted back by the
	/// same amount, so the content slides under it, and the panel's onClipMove is raised.</summary>
	public void MoveRelative(Vector3 relative)
	{
		UIPanel panel = GetComponent<UIPanel>();
		transform.localPosition += relative;
		panel.clipOffset -= (Vector2)relative;
		if (panel.onClipMove != null)
			panel.onClipMove(panel);
	}
}
