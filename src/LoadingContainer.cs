/*
 * Holds references to a loading view's block sprite, image and text label.
 */
using UnityEngine;
using EvdaFen;

[RequireComponent(typeof(UIPanel))]
public class LoadingContainer : UIKit.UIView
{
	public UISprite Block;
	public UISprite Image;
	public UILabel Text;
}
