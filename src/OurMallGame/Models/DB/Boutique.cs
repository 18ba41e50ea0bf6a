using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A boutique the player can run: its default floor and walls, starting capacity and prefabs.
	/// </summary>
	[Table("boutique")]
	public class Boutique : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "BoutiqueId":
					this.BoutiqueId = value;
					break;
				case "UnlockLevel":
					this.UnlockLevel = value;
					break;
				case "StartingCapacity":
					this.StartingCapacity = value;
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
				case "BoutiqueNameShort":
					this.BoutiqueNameShort = value;
					break;
				case "DressupScreen":
					this.DressupScreen = value;
					break;
				case "DefaultFloorTileIdGrid":
					this.DefaultFloorTileIdGrid = value;
					break;
				case "DefaultWallpaperIdGrid":
					this.DefaultWallpaperIdGrid = value;
					break;
				case "FloorTilePrefab":
					this.FloorTilePrefab = value;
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
		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		[Column("boutique_name_short")]
		public string BoutiqueNameShort { get; set; }

		/// <summary>
		/// The dress-up background picture shown in this boutique.
		/// </summary>
		[Column("dressup_screen")]
		public string DressupScreen { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("default_floor_tile_id_grid")]
		public string DefaultFloorTileIdGrid { get; set; }

		[Column("default_wallpaper_id_grid")]
		public string DefaultWallpaperIdGrid { get; set; }

		[Column("starting_capacity")]
		public int StartingCapacity { get; set; }

		[Column("floor_tile_prefab")]
		public string FloorTilePrefab { get; set; }
	}
}
