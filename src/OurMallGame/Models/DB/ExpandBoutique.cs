/*
 * Maps one expand_boutique row for a boutique at a given level: its size, costs, unlock level,
 * prefab name and tile and wall counts. SetInt turns a property name into an index through a
 * static table built on first use and then sets that property. SetString handles only
 * BoutiquePrefab, and the other setters ignore their input. Size combines SizeX and SizeY into a
 * Unity Vector3.
 */
using EvdaFen.Data;

using SQLite;
using System;
using UnityEngine;

namespace OurMallGame.Models.DB
{
    [Table("expand_boutique")]
	public class ExpandBoutique : IDataAccessObject, IDataSetter
    {
		/// <summary>
		/// Shared by all instances and built on the first SetInt call with a non-null name.
		/// </summary>
		static System.Collections.Generic.Dictionary<string, int> intColumnIndexes;

        public ExpandBoutique()
        {
        }

        #region [Helper Property]

        /// <summary>
        /// Rebuilt on every read and not stored, since it is [Ignore]. SizeY goes on the Z axis and
        /// Y is always 0. Example: SizeX 4 and SizeY 6 give (4, 0, 6).
        /// </summary>
        [Ignore]
        public Vector3 Size { 
			get { 
				return new Vector3 (this.SizeX, 0, this.SizeY); 
			}
		}
        #endregion	
		
		/// <summary>
		/// A null or unknown name does nothing. Keys are property names, not Column names such as
		/// size_x. Example: SetInt("SizeY", 6) maps to index 6 and sets SizeY to 6.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				if (intColumnIndexes == null) {
					// Capacity 10 matches the ten keys; the index numbers must stay in step with
					// the switch cases.
					intColumnIndexes = new System.Collections.Generic.Dictionary<string, int> (10);
					intColumnIndexes.Add ("ExpandBoutiqueId", 0);
					intColumnIndexes.Add ("BoutiqueId", 1);
					intColumnIndexes.Add ("BoutiqueLevel", 2);
					intColumnIndexes.Add ("CoinCost", 3);
					intColumnIndexes.Add ("GemCost", 4);
					intColumnIndexes.Add ("SizeX", 5);
					intColumnIndexes.Add ("SizeY", 6);
					intColumnIndexes.Add ("UnlockLevel", 7);
					intColumnIndexes.Add ("TilesAtThisLevel", 8);
					intColumnIndexes.Add ("WallsAtThisLevel", 9);
				}
				int columnIndex;
				if (intColumnIndexes.TryGetValue (columnName, out columnIndex)) {
					switch (columnIndex) {
					case 0:
						this.ExpandBoutiqueId = value;
						break;
					case 1:
						this.BoutiqueId = value;
						break;
					case 2:
						this.BoutiqueLevel = value;
						break;
					case 3:
						this.CoinCost = value;
						break;
					case 4:
						this.GemCost = value;
						break;
					case 5:
						this.SizeX = value;
						break;
					case 6:
						this.SizeY = value;
						break;
					case 7:
						this.UnlockLevel = value;
						break;
					case 8:
						this.TilesAtThisLevel = value;
						break;
					case 9:
						this.WallsAtThisLevel = value;
						break;
					}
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
				case "BoutiquePrefab":
					this.BoutiquePrefab = value;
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
        /// The primary key has no AutoIncrement, so ids come from the data. BoutiqueId below
        /// carries no unique constraint.
        /// </summary>
        [PrimaryKey]
        [Column("expand_boutique_id")]
        public int ExpandBoutiqueId { get; set; }

        [Column("boutique_id")]
        public int BoutiqueId { get; set; }

        [Column("boutique_level")]
        public int BoutiqueLevel { get; set; }

        [Column("boutique_prefab")]
        public string BoutiquePrefab { get; set; }

        [Column("unlock_level")]
        public int UnlockLevel { get; set; }

        [Column("coin_cost")]
        public int CoinCost { get; set; }

        [Column("gem_cost")]
        public int GemCost { get; set; }

        [Column("size_x")]
        public int SizeX { get; set; }

        [Column("size_y")]
        public int SizeY { get; set; }

        [Column("tiles_at_this_level")]
        public int TilesAtThisLevel { get; set; }

        [Column("walls_at_this_level")]
        public int WallsAtThisLevel { get; set; }
    }
}
