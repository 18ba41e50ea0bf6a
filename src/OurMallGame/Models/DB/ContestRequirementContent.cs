/*
 * Maps one contest_requirement_content row, which refers to a contest_requirement row through
 * ContestRequirementId, and lets callers fill it by property name. SetInt and SetString switch on
 * the name and ignore unknown or null names; every other setter ignores its input.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
    [Table("contest_requirement_content")]
	public class ContestRequirementContent : IDataAccessObject, IDataSetter
    {

        public ContestRequirementContent()
        {
        }
		
		/// <summary>
		/// Keys are property names, not the snake_case column names. IntValue and IntValueOr are
		/// set independently, so either may stay 0 if its name never arrives.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "ContestRequirementContentId":
					this.ContestRequirementContentId = value;
					break;
				case "ContestRequirementId":
					this.ContestRequirementId = value;
					break;
				case "IntValue":
					this.IntValue = value;
					break;
				case "IntValueOr":
					this.IntValueOr = value;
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
				case "Label":
					this.Label = value;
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
        /// AutoIncrement lets SQLite choose this key when the row is inserted.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Column("contest_requirement_content_id")]
        public int ContestRequirementContentId { get; set; }

        /// <summary>
        /// The index lets the rows for one requirement be found without scanning the whole table.
        /// </summary>
        [Indexed]
        [Column("contest_requirement_id")]
        public int ContestRequirementId { get; set; }

        [Column("label")]
        public string Label { get; set; }

        [Column("int_value")]
        public int IntValue { get; set; }

        [Column("int_value_or")]
        public int IntValueOr { get; set; }
    }
}
