using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A character of the game: customers who visit the boutique, staff and the player's own
	/// character.
	/// </summary>
	[Table("character")]
	public class Character : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "CharacterId":
					this.CharacterId = value;
					break;
				case "SpawnLevel":
					this.SpawnLevel = value;
					break;
				case "UnlockLevel":
					this.UnlockLevel = value;
					break;
				case "BoutiqueId":
					this.BoutiqueId = value;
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
			if (columnName != null) {
				switch (columnName) {
				case "StartDeactivated":
					this.StartDeactivated = value;
					break;
				}
			}
		}

		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "Name":
					this.Name = value;
					break;
				case "DisplayName":
					this.DisplayName = value;
					break;
				case "CharacterType":
					this.CharacterType = value;
					break;
				case "CharacterThumbnail":
					this.CharacterThumbnail = value;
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
		[Column("character_id")]
		public int CharacterId { get; set; }

		[Column("name")]
		public string Name { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		/// <summary>
		/// One of the CharacterType values, e.g. "customer".
		/// </summary>
		[Column("character_type")]
		public string CharacterType { get; set; }

		[Column("character_thumbnail")]
		public string CharacterThumbnail { get; set; }

		[Column("spawn_level")]
		public int SpawnLevel { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("start_deactivated")]
		public bool StartDeactivated { get; set; }
	}
}
