/*
 * Maps one customer_name row, an integer id and a name, that callers fill by property name. SetInt
 * takes only CustomerNameId, SetString takes only Name, and every other setter ignores its input.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
    [Table("customer_name")]
	public class CustomerName : IDataAccessObject, IDataSetter
    {
        public CustomerName()
        {
        }

		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "CustomerNameId":
					this.CustomerNameId = value;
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

		/// <summary>
		/// A null column name is skipped before the switch, but a null value for Name is stored as
		/// given.
		/// </summary>
		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "Name":
					this.Name = value;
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
        /// The key has no AutoIncrement, so the id must come from the data, and inserting a
        /// duplicate id breaks the key.
        /// </summary>
        [PrimaryKey]
        [Column("customer_name_id")]
        public int CustomerNameId { get; set; }

        [Column("name")]
        public string Name { get; set; }
    }
}
