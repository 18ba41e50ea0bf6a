/*
 * A component with no fields or methods; only its type is added.
 */
using UnityEngine;

public class AnimatedGemContainer : MonoBehaviour
{
}
