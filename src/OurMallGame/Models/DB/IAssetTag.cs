namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The colour and feature tags of an asset; 0 means no tag.
	/// </summary>
	public interface IAssetTag
	{
		int ColorTagId1 { get; }
		int ColorTagId2 { get; }
		int ColorTagId3 { get; }
		int FeatureTagId1 { get; }
		int FeatureTagId2 { get; }
		int FeatureTagId3 { get; }
		int FeatureTagId4 { get; }
		int FeatureTagId5 { get; }
		int FeatureTagId6 { get; }
	}
}
