/*
 * Maps one contest_requirement row to an object that callers fill by property name through typed
 * setters. SetInt goes through a name-to-index table built on first use; SetBool and SetString
 * switch directly on the name; the other setters ignore their input. Nested classes only hold
 * string constants. Four [Ignore] properties hold run-time values that SQLite does not store.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
    [Table("contest_requirement")]
	public class ContestRequirement : IDataAccessObject, IDataSetter
    {
		/// <summary>
		/// Shared by all instances and built on the first SetInt call with a non-null name, so it
		/// stays null until then.
		/// </summary>
		static System.Collections.Generic.Dictionary<string, int> intColumnIndexes;

        public ContestRequirement()
        {
        }
		
		/// <summary>
		/// Because these are const, their values are compiled into any code that uses them, so a
		/// changed value needs that code rebuilt.
		/// </summary>
		public class LabelType
		{
			public const string Brand = "Brand";
			public const string Deal = "Deal";
			public const string Collection = "Collection";
			public const string AwardItem = "AwardItem";
			public const string Type = "Type";
			public const string SpecificItem = "SpecificItem";
			public const string SpecificPose = "SpecificPose";
			public const string SpecificExpression = "SpecificExpression";
			public const string Color = "Color";
			
			/// <summary>
			/// This value is lower-case, unlike the constants around it, and C# string equality is
			/// case-sensitive, so a matching string must use this exact spelling.
			/// </summary>
			public const string Feature = "feature";
			public const string Furniture = "Furniture";
            public const string FloorTile = "FloorTile";
            public const string Wallpaper = "Wallpaper";
		}
		
		/// <summary>
		/// Each value here equals its constant's name.
		/// </summary>
		public class ContestRequirementType
		{
			public const string None = "None";
			public const string FashionDressStaff  = "FashionDressStaff";
			public const string BoutiqueStockItem  = "BoutiqueStockItem";
			public const string BoutiqueDressStaff = "BoutiqueDressStaff";
			public const string BoutiqueFurniture = "BoutiqueFurniture";
			public const string BoutiqueMannequin = "BoutiqueMannequin";
		}

		/// <summary>
		/// Looks the name up in intColumnIndexes, building the table first if needed, and the
		/// switch then writes the property for that index. Keys are property names such as
		/// ContestId, not the snake_case Column names. A null or unlisted name is ignored without
		/// error. Example: SetInt("Quantity", 3) finds index 2 and sets Quantity to 3.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				if (intColumnIndexes == null) {
					// Capacity 9 matches the nine keys below; each index must stay in step with
					// its case in the switch.
					intColumnIndexes = new System.Collections.Generic.Dictionary<string, int> (9);
					intColumnIndexes.Add ("ContestRequirementId", 0);
					intColumnIndexes.Add ("ContestId", 1);
					intColumnIndexes.Add ("Quantity", 2);
					intColumnIndexes.Add ("DressupQuantity", 3);
					intColumnIndexes.Add ("BoutiqueId", 4);
					intColumnIndexes.Add ("BoutiqueIdOr", 5);
					intColumnIndexes.Add ("MannequinId", 6);
					intColumnIndexes.Add ("MetaCategoryId", 7);
					intColumnIndexes.Add ("MetaCategoryIdOr", 8);
				}
				int columnIndex;
				if (intColumnIndexes.TryGetValue (columnName, out columnIndex)) {
					switch (columnIndex) {
					case 0:
						this.ContestRequirementId = value;
						break;
					case 1:
						this.ContestId = value;
						break;
					case 2:
						this.Quantity = value;
						break;
					case 3:
						this.DressupQuantity = value;
						break;
					case 4:
						this.BoutiqueId = value;
						break;
					case 5:
						this.BoutiqueIdOr = value;
						break;
					case 6:
						this.MannequinId = value;
						break;
					case 7:
						this.MetaCategoryId = value;
						break;
					case 8:
						this.MetaCategoryIdOr = value;
						break;
					}
				}
			}
		}

		/// <summary>
		/// No float column exists, so this and the other empty setters below ignore every call.
		/// </summary>
		public virtual void SetFloat(string columnName, float value)
		{
		}

		public virtual void SetDouble(string columnName, double value)
		{
		}

		/// <summary>
		/// Only NeedUnique and AllowReuse are matched; any other name leaves the object unchanged.
		/// </summary>
		public virtual void SetBool(string columnName, bool value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "NeedUnique":
					this.NeedUnique = value;
					break;
				case "AllowReuse":
					this.AllowReuse = value;
					break;
				}
			}
		}

		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "RequirementType":
					this.RequirementType = value;
					break;
				case "Message":
					this.Message = value;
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
        [Column("contest_requirement_id")]
        public int ContestRequirementId { get; set; }

        [Indexed]
        [Column("contest_id")]
        public int ContestId { get; set; }

        [Column("requirement_type")]
        public string RequirementType { get; set; }

        [Column("quantity")]
        public int Quantity { get; set; }

        [Column("need_unique")]
        public bool NeedUnique { get; set; }

        [Column("allow_reuse")]
        public bool AllowReuse { get; set; }

        [Column("dressup_quantity")]
        public int DressupQuantity { get; set; }

        [Column("boutique_id")]
        public int BoutiqueId { get; set; }

        [Column("boutique_id_or")]
        public int BoutiqueIdOr { get; set; }

        [Column("message")]
        public string Message { get; set; }

        [Column("mannequin_id")]
        public int MannequinId { get; set; }

        [Column("meta_category_id")]
        public int MetaCategoryId { get; set; }

        [Column("meta_category_id_or")]
        public int MetaCategoryIdOr { get; set; }

        /// <summary>
        /// Not stored by SQLite and null until assigned; typed to hold ContestRequirementContent
        /// rows, whose ContestRequirementId column refers to this table's key.
        /// </summary>
        [Ignore]
        public System.Collections.Generic.List<OurMallGame.Models.DB.ContestRequirementContent> Conditions { get; set; }

        /// <summary>
        /// This counter and the two [Ignore] members below live only in memory, starting at 0 or
        /// false on every new or loaded object.
        /// </summary>
        [Ignore]
        public int FullfillCount { get; set; }

        [Ignore]
        public int DressupFullfillCount { get; set; }

        [Ignore]
        public bool IsMetRequirement { get; set; }
    }
}
