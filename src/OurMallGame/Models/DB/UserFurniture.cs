using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A piece of furniture placed in one of the player's boutiques, with the product shown on it.
	/// </summary>
	[Table("user_furniture")]
	public class UserFurniture : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "UserFurnitureId":
					this.UserFurnitureId = value;
					break;
				case "FurnitureId":
					this.FurnitureId = value;
					break;
				case "FurnitureColorId":
					this.FurnitureColorId = value;
					break;
				case "UserBoutiqueId":
					this.UserBoutiqueId = value;
					break;
				case "ProductId":
					this.ProductId = value;
					break;
				case "StockQuantity":
					this.StockQuantity = value;
					break;
				}
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "PositionX":
					this.PositionX = value;
					break;
				case "PositionZ":
					this.PositionZ = value;
					break;
				case "RotationY":
					this.RotationY = value;
					break;
				case "NextCleanUpTime":
					this.NextCleanUpTime = value;
					break;
				}
			}
		}

		public virtual void SetDouble(string columnName, double value)
		{
		}

		public virtual void SetBool(string columnName, bool value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "IsDirty":
					this.IsDirty = value;
					break;
				}
			}
		}

		public virtual void SetString(string columnName, string value)
		{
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
		[Column("user_furniture_id")]
		public int UserFurnitureId { get; set; }

		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		[Column("furniture_color_id")]
		public int FurnitureColorId { get; set; }

		[Indexed]
		[Column("user_boutique_id")]
		public int UserBoutiqueId { get; set; }

		[Column("product_id")]
		public int ProductId { get; set; }

		[Column("position_x")]
		public float PositionX { get; set; }

		[Column("position_z")]
		public float PositionZ { get; set; }

		[Column("rotation_y")]
		public float RotationY { get; set; }

		/// <summary>
		/// Game time at which the furniture next needs cleaning; 0 when clean.
		/// </summary>
		[Column("next_clean_up_time")]
		public float NextCleanUpTime { get; set; }

		[Column("stock_quantity")]
		public int StockQuantity { get; set; }

		[Column("is_dirty")]
		public bool IsDirty { get; set; }

		/// <summary>
		/// Filled by the data service when the list is loaded.
		/// </summary>
		[Ignore]
		public Furniture Furniture { get; set; }

		[Ignore]
		public Product Product { get; set; }
	}
}
