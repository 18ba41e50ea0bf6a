/*
 * A Unity component with no members beyond what MonoBehaviour gives.
 */
using UnityEngine;

public class ToggleManager : MonoBehaviour
{
}
