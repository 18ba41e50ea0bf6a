namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The kinds of things a player can own; UserUnlockItem stores them as text.
	/// </summary>
	public enum UnlockTypeEnum
	{
		None,
		NotSpecified,
		Item,
		Furniture,
		Wallpaper,
		FloorTile,
		Pose,
		Expression,
		Prop,
		Occasion
	}
}
