/*
 * Tags a wall object with its index and wallpaper data.
 */
using UnityEngine;
using OurMallGame.Data;

public class Wall : MonoBehaviour {
	public int WallIndex;
	public OmgWallpaper OmgWallpaper;
}
