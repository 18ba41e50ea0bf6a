using UnityEngine;

/// <summary>
/// The on-screen button that shows and hides the developer panels; cheat mode switches it on.
/// </summary>
public class DebugConsoleButton : MonoBehaviour
{
	void OnGUI()
	{
		if (GUILayout.Button("Console"))
			DevSingleTon<DevManager>.Instance.visible = !DevSingleTon<DevManager>.Instance.visible;
	}
}
