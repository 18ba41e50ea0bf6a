using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A fashion contest: its theme, how scores map to results, its great reward and the price to
	/// unlock that reward.
	/// </summary>
	[Table("contest")]
	public class Contest : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("contest_id")]
		public int ContestId { get; set; }

		[Column("title")]
		public string Title { get; set; }

		[Column("contest_type")]
		public string ContestType { get; set; }

		[Column("tip_image_path")]
		public string TipImagePath { get; set; }

		[Column("moodboard_path")]
		public string MoodboardPath { get; set; }

		[Column("moodboard_icon_path")]
		public string MoodboardIconPath { get; set; }

		/// <summary>
		/// The dress-up background picture of the contest.
		/// </summary>
		[Column("fashion_path")]
		public string FashionPath { get; set; }

		/// <summary>
		/// Keys it costs to enter.
		/// </summary>
		[Column("req_key")]
		public int ReqKey { get; set; }

		[Column("optional_zoom_level")]
		public int OptionalZoomLevel { get; set; }

		[Column("optional_rotate_angle")]
		public int OptionalRotateAngle { get; set; }

		[Column("base_percent")]
		public int BasePercent { get; set; }

		[Column("great_result_percent")]
		public int GreatResultPercent { get; set; }

		[Column("reward_great_type")]
		public string RewardGreatType { get; set; }

		[Column("reward_great_value")]
		public int RewardGreatValue { get; set; }

		[Column("reward_item_name")]
		public string RewardItemName { get; set; }

		[Column("unlock_coins")]
		public int UnlockCoins { get; set; }

		[Column("unlock_gems")]
		public int UnlockGems { get; set; }

		/// <summary>
		/// Entries are taken from the start date to the enter end date, votes until the vote end
		/// date (UTC).
		/// </summary>
		[Column("start_date")]
		public DateTime StartDate { get; set; }

		[Column("enter_end_date")]
		public DateTime EnterEndDate { get; set; }

		[Column("vote_end_date")]
		public DateTime VoteEndDate { get; set; }

		/// <summary>
		/// The votes an entry gets on average; contests with fewer come first.
		/// </summary>
		[Column("average_voted_count")]
		public int AverageVotedCount { get; set; }

		[Ignore]
		public bool IsBoutiqueContest
		{
			get { return ContestType == "boutique"; }
		}

		[Ignore]
		public bool IsFashionContest
		{
			get { return ContestType == "fashion"; }
		}

		/// <summary>
		/// Runtime state, never stored: whether the player has seen the finished contest's result.
		/// </summary>
		[Ignore]
		public bool IsViewed { get; set; }
	}
}
