using UnityEngine;

namespace UIKit
{
	/// <summary>
	/// Base of the scene's view containers, which hold the references to their widgets.
	/// </summary>
	public class UIView : MonoBehaviour
	{
	}
}
