/*
 * Maps one country_bundle_level row, a country code with an integer BundleLevelAhead, that callers
 * fill by property name through SetInt and SetString. Unknown or null names are ignored, and every
 * other typed setter does nothing.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
    [Table("country_bundle_level")]
	public class CountryBundleLevel : IDataAccessObject, IDataSetter
    {
        public CountryBundleLevel()
        {
        }

		/// <summary>
		/// Only the BundleLevelAhead name is matched; every other integer is dropped.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "BundleLevelAhead":
					this.BundleLevelAhead = value;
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
				case "CountryCode":
					this.CountryCode = value;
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
	
        /// <summary>
        /// The string code is the primary key without AutoIncrement, so each code comes from the
        /// data and no two rows can share one.
        /// </summary>
        [PrimaryKey]
        [Column("country_code")]
        public string CountryCode { get; set; }

        [Column("bundle_level_ahead")]
        public int BundleLevelAhead { get; set; }
    }
}
