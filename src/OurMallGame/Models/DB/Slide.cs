using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One slide of a dialog slideshow, shown in order.
	/// </summary>
	[Table("slide")]
	public class Slide : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "SlideId":
					this.SlideId = value;
					break;
				case "SlideshowId":
					this.SlideshowId = value;
					break;
				case "Order":
					this.Order = value;
					break;
				case "SlideBGId":
					this.SlideBGId = value;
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
				case "Text":
					this.Text = value;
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
		[Column("slide_id")]
		public int SlideId { get; set; }

		[Indexed]
		[Column("slideshow_id")]
		public int SlideshowId { get; set; }

		[Column("order")]
		public int Order { get; set; }

		[Column("slide_bg_id")]
		public int SlideBGId { get; set; }

		[Column("text")]
		public string Text { get; set; }
	}
}
