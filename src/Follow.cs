using UnityEngine;

/// <summary>
/// The target an object follows over the scene; nothing is moved here.
/// </summary>
public class Follow : MonoBehaviour
{
	public Transform Target;
}
