using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Something the player owns, by unlock type text and id, with the times it was last updated in
	/// dress-up and in order/decorate and last sent to a contest.
	/// </summary>
	[Table("user_unlock_item")]
	public class UserUnlockItem : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[AutoIncrement]
		[Column("user_unlock_item_id")]
		public int UserUnlockItemId { get; set; }

		[Indexed]
		[Column("unlock_type")]
		public string UnlockType { get; set; }

		[Column("unlock_id")]
		public int UnlockId { get; set; }

		[Column("dressup_last_update_game_time")]
		public DateTime DressupLastUpdateGameTime { get; set; }

		[Column("order_decorate_last_update_game_time")]
		public DateTime OrderDecorateLastUpdateGameTime { get; set; }

		[Column("last_submited_game_time")]
		public DateTime LastSubmitedGameTime { get; set; }

		/// <summary>
		/// The text an unlock type is stored under; None and NotSpecified have none.
		/// </summary>
		public static string GetUnlockType(UnlockTypeEnum type)
		{
			switch (type)
			{
			case UnlockTypeEnum.Item: return "item";
			case UnlockTypeEnum.Furniture: return "furniture";
			case UnlockTypeEnum.Wallpaper: return "wallpaper";
			case UnlockTypeEnum.FloorTile: return "floor_tile";
			case UnlockTypeEnum.Pose: return "pose";
			case UnlockTypeEnum.Expression: return "expression";
			case UnlockTypeEnum.Prop: return "prop";
			case UnlockTypeEnum.Occasion: return "occasion";
			default: return string.Empty;
			}
		}

		/// <summary>
		/// Unknown text gives None.
		/// </summary>
		public static UnlockTypeEnum GetUnlockTypeEnum(string type)
		{
			switch (type)
			{
			case "item": return UnlockTypeEnum.Item;
			case "furniture": return UnlockTypeEnum.Furniture;
			case "wallpaper": return UnlockTypeEnum.Wallpaper;
			case "floor_tile": return UnlockTypeEnum.FloorTile;
			case "pose": return UnlockTypeEnum.Pose;
			case "expression": return UnlockTypeEnum.Expression;
			case "prop": return UnlockTypeEnum.Prop;
			case "occasion": return UnlockTypeEnum.Occasion;
			default: return UnlockTypeEnum.None;
			}
		}

		public void UpdateDressupLastUpdateGameTime()
		{
			DressupLastUpdateGameTime = DateTime.UtcNow;
			this.Save();
		}

		public void UpdateOrderDecorateLastUpdateGameTime()
		{
			OrderDecorateLastUpdateGameTime = DateTime.UtcNow;
			this.Save();
		}
	}
}
