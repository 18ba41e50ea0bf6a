using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A piece of furniture a new player's boutique starts with, and where it stands.
	/// </summary>
	[Table("boutique_default_furniture")]
	public class BoutiqueDefaultFurniture : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "BoutiqueDefaultFurnitureId":
					this.BoutiqueDefaultFurnitureId = value;
					break;
				case "BoutiqueId":
					this.BoutiqueId = value;
					break;
				case "FurnitureId":
					this.FurnitureId = value;
					break;
				case "FurnitureColorId":
					this.FurnitureColorId = value;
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
				}
			}
		}

		public virtual void SetDouble(string columnName, double value)
		{
		}

		public virtual void SetBool(string columnName, bool value)
		{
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
		[Column("boutique_default_furniture_id")]
		public int BoutiqueDefaultFurnitureId { get; set; }

		[Indexed]
		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		[Column("furniture_color_id")]
		public int FurnitureColorId { get; set; }

		[Column("position_x")]
		public float PositionX { get; set; }

		[Column("position_z")]
		public float PositionZ { get; set; }

		[Column("rotation_y")]
		public float RotationY { get; set; }
	}
}
