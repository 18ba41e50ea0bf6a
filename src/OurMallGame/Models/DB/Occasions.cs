/*
 * Holds one row of the "occasions" SQLite table and exposes it as an unlockable element. Rows can
 * be loaded through the typed setters, which match on C# property names rather than on the
 * snake_case column names. So "OccasionId" is stored, while "occasion_id" is dropped without
 * error. The unlock-facing members are read-only views over the stored columns: the unlock id is
 * the primary key, hidden state follows StartsDeactivated, and the icon path is built from the id.
 */
using OurMallGame.Services;
using SQLite;
using System;
using UnityEngine;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Maps to the "occasions" table. Only the integer, boolean and string setters store anything;
	/// every other typed setter ignores all names.
	/// </summary>
	[Table("occasions")]
	public class Occasions : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter, IUnlockableElement
	{
		/// <summary>
		/// A name not listed falls out of the switch and the call does nothing. The (int) casts
		/// leave the int argument unchanged.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
            switch (columnName)
            {
                case "OccasionId": OccasionId = (int)value; break;
                case "Level": Level = (int)value; break;
                case "BoutiqueId": BoutiqueId = (int)value; break;
                case "Weight": Weight = (int)value; break;
                case "OccasionRewardfactor": OccasionRewardfactor = (int)value; break;
                case "UnlockQuestId": UnlockQuestId = (int)value; break;
            }
		}
		public virtual void SetFloat(string columnName, float value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetDouble(string columnName, double value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetBool(string columnName, bool value)
		{
            switch (columnName)
            {
                // StartsDeactivated is the only boolean stored, and it also drives IsHidden below.
                case "StartsDeactivated": StartsDeactivated = (bool)value; break;
                default: break;
            }
		}
		public virtual void SetString(string columnName, string value)
		{
            switch (columnName)
            {
                // OccasionName is what GetName returns; IconRGB is stored here and read nowhere
                // else in this class.
                case "OccasionName": OccasionName = (string)value; break;
                case "IconRGB": IconRGB = (string)value; break;
            }
		}
		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetByte(string columnName, byte value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetSByte(string columnName, sbyte value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetInt16(string columnName, Int16 value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetUInt16(string columnName, UInt16 value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetUInt32(string columnName, UInt32 value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetLong(string columnName, Int64 value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetDecimal(string columnName, decimal value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		public virtual void SetByteArray(string columnName, byte[] value)
		{
            switch (columnName)
            {
                default: break;
            }
		}
		[SQLite.PrimaryKey]
		[SQLite.Column("occasion_id")]
		public int OccasionId
		{ get; set; }

		/// <summary>
		/// Not a mapped column; it is computed on each read, so OccasionId 12 gives
		/// "Occasions/icon/12.png".
		/// </summary>
		public string Thumbnail
		{
			get { return string.Format("Occasions/icon/{0}.png", OccasionId); }
		}

		[SQLite.Column("occasion_name")]
		public string OccasionName
		{ get; set; }

		[SQLite.Column("level")]
		public int Level
		{ get; set; }

		[SQLite.Column("starts_deactivated")]
		public bool StartsDeactivated
		{ get; set; }

		[SQLite.Column("boutiqueId")]
		public int BoutiqueId
		{ get; set; }

		[SQLite.Column("weight")]
		public int Weight
		{ get; set; }

		[SQLite.Column("occasion_reward_factor")]
		public int OccasionRewardfactor
		{ get; set; }

		[SQLite.Column("icon_rgb")]
		public string IconRGB
		{ get; set; }

		/// <summary>
		/// Indexed column holding the quest id that GetUnlockQuestId returns unchanged.
		/// </summary>
		[SQLite.Column("unlock_quest_id"), SQLite.Indexed]
		public int UnlockQuestId { get; set; }

		public UnlockTypeEnum UnlockType
		{
			// A fixed category. Together with UnlockId it tells this occasion apart from
			// unlockable elements of other kinds, such as poses with the same id.
			get { return UnlockTypeEnum.Occasion; }
		}

		public int UnlockId
		{
			get { return OccasionId; }
		}

		public string OccasionThumbnail
		{
			get { return Thumbnail; }
		}

		public bool RequiresPurchaseInDressup
		{
			get
			{
				// Occasions never require a purchase in dress-up, whereas poses do when they carry
				// a price.
				return false;
			}
		}

		public bool IsHidden
		{
			// An occasion loaded with StartsDeactivated true reports itself as hidden.
			get { return StartsDeactivated; }
		}

		public string GetName()
		{
			return OccasionName;
		}

		public int GetUnlockQuestId()
		{
			return UnlockQuestId;
		}
	}
}
