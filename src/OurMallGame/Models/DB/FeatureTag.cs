/*
 * Maps one feature_tag row, an id and a display name, that callers fill by property name through
 * SetInt and SetString, and derives the tag's icon paths from the id. Unknown or null names are
 * ignored, and every other setter does nothing.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
    [Table("feature_tag")]
	public class FeatureTag : IDataAccessObject, IDataSetter
    {
        public FeatureTag()
        {
        }

		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "FeatureTagId":
					this.FeatureTagId = value;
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
        /// The key has no AutoIncrement, so ids come from the data.
        /// </summary>
        [PrimaryKey]
        [Column("feature_tag_id")]
        public int FeatureTagId { get; set; }

        [Column("display_name")]
        public string DisplayName { get; set; }
		
		#region [Image Property]

		
        /// <summary>
        /// Relative path from the id. Example: id 7 gives FeatureTag/icon/7.png.
        /// </summary>
        public string Thumbnail { get{ return string.Format("FeatureTag/icon/{0}.png", this.FeatureTagId); } }
		
        /// <summary>
        /// Adds the Images/2x/ prefix to Thumbnail, so id 7 gives Images/2x/FeatureTag/icon/7.png.
        /// Both paths are rebuilt on each read.
        /// </summary>
        public string FeatureTagThumbnail { get { return string.Format("Images/2x/{0}", this.Thumbnail); } }
		#endregion
    }
}
