/// <summary>
/// The order the dress-up grid lists its objects in.
/// </summary>
public enum AssetSortOrder
{
	LevelAscending,
	VipLevelAscending,
	VipLevelDescending,
}
