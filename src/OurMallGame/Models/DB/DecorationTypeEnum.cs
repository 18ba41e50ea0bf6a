/*
 * Two decoration kinds; implicit values: Wallpaper 0, FloorTile 1.
 */
namespace OurMallGame.Models.DB
{
	public enum DecorationTypeEnum
	{
		Wallpaper,
		FloorTile
	}
}
