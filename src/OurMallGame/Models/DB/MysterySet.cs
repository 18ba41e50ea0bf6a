using System;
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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "MysterySetId":
					this.MysterySetId = value;
					break;
				case "UnlockLevel":
					this.UnlockLevel = value;
					break;
				case "RewardId":
					this.RewardId = value;
					break;
				}
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
		}

		public virtual void SetDouble(string columnName, double value)
		{
		}

		public virtual void SetBool(string columnName, bool value)
		{
		}

		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "DisplayName":
					this.DisplayName = value;
					break;
				case "FullIconPath":
					this.FullIconPath = value;
					break;
				case "FullImagePath":
					this.FullImagePath = value;
					break;
				case "RewardTypeName":
					this.RewardTypeName = value;
					break;
				}
			}
		}

		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
		}

		public virtual void SetByte(string columnName, byte value)
		{
		}

		public virtual void SetSByte(string columnName, sbyte value)
		{
		}

		public virtual void SetInt16(string columnName, Int16 value)
		{
		}

		public virtual void SetUInt16(string columnName, UInt16 value)
		{
		}

		public virtual void SetUInt32(string columnName, UInt32 value)
		{
		}

		public virtual void SetLong(string columnName, Int64 value)
		{
		}

		public virtual void SetDecimal(string columnName, decimal value)
		{
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}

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
