using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A bundle the catalogue names for download.
	/// </summary>
	[Table("bundle_download_info")]
	public class BundleDownloadInfo : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "BundleDownloadInfoId":
					this.BundleDownloadInfoId = value;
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
				case "BundleName":
					this.BundleName = value;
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
		[Column("bundle_download_info_id")]
		public int BundleDownloadInfoId { get; set; }

		[Column("bundle_name")]
		public string BundleName { get; set; }
	}
}
