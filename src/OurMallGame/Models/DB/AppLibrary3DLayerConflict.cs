using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Two 3D layers that cannot be worn together.
	/// </summary>
	[Table("app_library_3d_layer_conflict")]
	public class AppLibrary3DLayerConflict : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "AppLibrary3DLayerConflictId":
					this.AppLibrary3DLayerConflictId = value;
					break;
				case "Layer":
					this.Layer = value;
					break;
				case "ConflictLayer":
					this.ConflictLayer = value;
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
		[Column("app_library_3d_layer_conflict_id")]
		public int AppLibrary3DLayerConflictId { get; set; }

		[Column("layer")]
		public int Layer { get; set; }

		[Column("conflict_layer")]
		public int ConflictLayer { get; set; }
	}
}
