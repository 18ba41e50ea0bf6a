using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A mystery-box collection with its icon and picture.
	/// </summary>
	[Table("mystery_set")]
	public class MysterySet : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("mystery_set_id")]
		public int MysterySetId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		[Column("full_icon_path")]
		public string FullIconPath { get; set; }

		[Column("full_image_path")]
		public string FullImagePath { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		/// <summary>
		/// The unlock type text of the reward for completing the collection.
		/// </summary>
		[Column("reward_type_name")]
		public string RewardTypeName { get; set; }

		[Column("reward_id")]
		public int RewardId { get; set; }
	}
}
