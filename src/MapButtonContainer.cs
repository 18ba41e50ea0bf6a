/*
 * Holds references to a map button, its indicator label and its animated button.
 */
using UnityEngine;
using EvdaFen;

public class MapButtonContainer : MonoBehaviour
{
	public UIButton Button;
	public UILabel MapIndicatorLabel;
	public AnimatedMapButton AnimatedMapButton;
}
