using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A prop product (not worn): its thumbnail and up to four extra asset bundles, filled in
	/// order.
	/// </summary>
	[Table("props")]
	public class Props : IDataAccessObject, IDataSetter, IAssetTag
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "PropsId":
					this.PropsId = value;
					break;
				case "DealId":
					this.DealId = value;
					break;
				case "ColorTagId1":
					this.ColorTagId1 = value;
					break;
				case "ColorTagId2":
					this.ColorTagId2 = value;
					break;
				case "ColorTagId3":
					this.ColorTagId3 = value;
					break;
				case "FeatureTagId1":
					this.FeatureTagId1 = value;
					break;
				case "FeatureTagId2":
					this.FeatureTagId2 = value;
					break;
				case "FeatureTagId3":
					this.FeatureTagId3 = value;
					break;
				case "FeatureTagId4":
					this.FeatureTagId4 = value;
					break;
				case "FeatureTagId5":
					this.FeatureTagId5 = value;
					break;
				case "FeatureTagId6":
					this.FeatureTagId6 = value;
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
				case "Thumbnail":
					this.Thumbnail = value;
					break;
				case "PropsBundleName1":
					this.PropsBundleName1 = value;
					break;
				case "PropsBundleName2":
					this.PropsBundleName2 = value;
					break;
				case "PropsBundleName3":
					this.PropsBundleName3 = value;
					break;
				case "PropsBundleName4":
					this.PropsBundleName4 = value;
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
		[Column("props_id")]
		public int PropsId { get; set; }

		[Column("thumbnail")]
		public string Thumbnail { get; set; }

		[Column("props_bundle_name_1")]
		public string PropsBundleName1 { get; set; }

		[Column("props_bundle_name_2")]
		public string PropsBundleName2 { get; set; }

		[Column("props_bundle_name_3")]
		public string PropsBundleName3 { get; set; }

		[Column("props_bundle_name_4")]
		public string PropsBundleName4 { get; set; }

		[Column("deal_id")]
		public int DealId { get; set; }

		[Column("color_tag_id_1")]
		public int ColorTagId1 { get; set; }

		[Column("color_tag_id_2")]
		public int ColorTagId2 { get; set; }

		[Column("color_tag_id_3")]
		public int ColorTagId3 { get; set; }

		[Column("feature_tag_id_1")]
		public int FeatureTagId1 { get; set; }

		[Column("feature_tag_id_2")]
		public int FeatureTagId2 { get; set; }

		[Column("feature_tag_id_3")]
		public int FeatureTagId3 { get; set; }

		[Column("feature_tag_id_4")]
		public int FeatureTagId4 { get; set; }

		[Column("feature_tag_id_5")]
		public int FeatureTagId5 { get; set; }

		[Column("feature_tag_id_6")]
		public int FeatureTagId6 { get; set; }
	}
}
