using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A boutique the player runs: its expansion level, floor and wall grids and rack and table
	/// capacity.
	/// </summary>
	[Table("user_boutique")]
	public class UserBoutique : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "UserBoutiqueId":
					this.UserBoutiqueId = value;
					break;
				case "BoutiqueId":
					this.BoutiqueId = value;
					break;
				case "BoutiqueLevel":
					this.BoutiqueLevel = value;
					break;
				case "RackCapacity":
					this.RackCapacity = value;
					break;
				case "TableCapacity":
					this.TableCapacity = value;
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
				case "FloorTileIdGrid":
					this.FloorTileIdGrid = value;
					break;
				case "WallpaperIdGrid":
					this.WallpaperIdGrid = value;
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
		[AutoIncrement]
		[Column("user_boutique_id")]
		public int UserBoutiqueId { get; set; }

		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("boutique_level")]
		public int BoutiqueLevel { get; set; }

		[Column("floor_tile_id_grid")]
		public string FloorTileIdGrid { get; set; }

		[Column("wallpaper_id_grid")]
		public string WallpaperIdGrid { get; set; }

		[Column("rack_capacity")]
		public int RackCapacity { get; set; }

		[Column("table_capacity")]
		public int TableCapacity { get; set; }
	}
}
