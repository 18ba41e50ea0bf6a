/*
 * Maps one expression row and implements the dressup and unlock interfaces on top of it. SetInt
 * fills integer columns through a name-to-index table built on first use, SetBool fills IsHidden
 * and SetString fills Name. Interface members with no matching column return fixed values: 0,
 * false or DateTime.MinValue. IsObjectDownloaded checks download history and then the file system
 * for both the icon and the animation, caching a true result. IsUsedExpression compares the user's
 * last submission time with the contest service's countdown.
 */
using System;
using System.IO;

using EvdaFen.Data;
using EvdaFen.IO;
using SQLite;

namespace OurMallGame.Models.DB
{
    [Table("expression")]
	public class Expression : IDataAccessObject, IDataSetter, IDressupObject, IUnlockableElement
    {
		/// <summary>
		/// Cache for IsObjectDownloaded. It can only become true, and after that the getter returns
		/// without checking again for the life of this object.
		/// </summary>
		private bool _IsOjectDownloaded;

		/// <summary>
		/// Shared by all instances and built on the first SetInt call with a non-null name.
		/// </summary>
		static System.Collections.Generic.Dictionary<string, int> intColumnIndexes;

        public Expression()
        {
        }

		/// <summary>
		/// Unknown or null names are ignored, and keys are property names. Example:
		/// SetInt("FaceAnimationAssetId", 5) maps to index 2, and that id then feeds
		/// StreamingAssetPath.
		/// </summary>
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				if (intColumnIndexes == null) {
					// Capacity 8 matches the eight keys, whose indexes must match the switch
					// cases.
					intColumnIndexes = new System.Collections.Generic.Dictionary<string, int> (8);
					intColumnIndexes.Add ("ExpressionId", 0);
					intColumnIndexes.Add ("QuestEventId", 1);
					intColumnIndexes.Add ("FaceAnimationAssetId", 2);
					intColumnIndexes.Add ("DealId", 3);
					intColumnIndexes.Add ("UnlockLevel", 4);
					intColumnIndexes.Add ("CoinCost", 5);
					intColumnIndexes.Add ("GemCost", 6);
					intColumnIndexes.Add ("UnlockQuestId", 7);
				}
				int columnIndex;
				if (intColumnIndexes.TryGetValue (columnName, out columnIndex)) {
					switch (columnIndex) {
					case 0:
						this.ExpressionId = value;
						break;
					case 1:
						this.QuestEventId = value;
						break;
					case 2:
						this.FaceAnimationAssetId = value;
						break;
					case 3:
						this.DealId = value;
						break;
					case 4:
						this.UnlockLevel = value;
						break;
					case 5:
						this.CoinCost = value;
						break;
					case 6:
						this.GemCost = value;
						break;
					case 7:
						this.UnlockQuestId = value;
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
			if (columnName != null) {
				switch (columnName) {
				case "IsHidden":
					this.IsHidden = value;
					break;
				}
			}
		}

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
		
		#region IDressupObject implementation
		
		[Ignore]
		public bool IsShowingInfo { get; set; }

		/// <summary>
		/// This and the eight tag properties below return 0 for every expression, since the table
		/// has no colour or feature tag columns.
		/// </summary>
		public int ColorTagId1 {
			get {
				return 0;
			}
		}

		public int ColorTagId2 {
			get {
				return 0;
			}
		}

		public int ColorTagId3 {
			get {
				return 0;
			}
		}

		public int FeatureTagId1 {
			get {
				return 0;
			}
		}

		public int FeatureTagId2 {
			get {
				return 0;
			}
		}

		public int FeatureTagId3 {
			get {
				return 0;
			}
		}

		public int FeatureTagId4 {
			get {
				return 0;
			}
		}
		
		public int FeatureTagId5 {
			get {
				return 0;
			}
		}
		
		public int FeatureTagId6 {
			get {
				return 0;
			}
		}

		public System.DateTime GetDailyLimitedDate ()
		{
			return DateTime.MinValue;
		}
		#endregion
	
        [PrimaryKey]
        [Column("expression_id")]
        public int ExpressionId { get; set; }

        [Indexed]
        [Column("face_animation_asset_id")]
        public int FaceAnimationAssetId { get; set; }

        [Column("deal_id")]
        public int DealId { get; set; }

        [Column("unlock_level")]
        public int UnlockLevel { get; set; }

        [Column("coin_cost")]
        public int CoinCost { get; set; }

        [Column("gem_cost")]
        public int GemCost { get; set; }

        /// <summary>
        /// Relative icon path built from the id. Example: id 12 gives Expression/icon/12.png.
        /// </summary>
        public string Thumbnail { get{ return string.Format("Expression/icon/{0}.png", this.ExpressionId);} }

        [Column("name")]
        public string Name { get; set; }

        [Column("is_hidden")]
        public bool IsHidden { get; set; }

        [Indexed]
        [Column("unlock_quest_id")]
        public int UnlockQuestId { get; set; }
        #region Quest-related
        [Column("quest_event_id")]
        public int QuestEventId { get; set; }

        public int GetQuestEventId()
        {
            return QuestEventId;
        }

        #endregion
        #region IDressupObject implementation

        /// <summary>
        /// Adds the Images/2x/ prefix, so id 12 gives Images/2x/Expression/icon/12.png.
        /// IsObjectDownloaded uses this string both as a download-history key and as a
        /// streaming-assets path.
        /// </summary>
        public string GetThumbnail()
        {
            return string.Format ("Images/2x/{0}", Thumbnail);
        }

        /// <summary>
        /// Built from FaceAnimationAssetId, not ExpressionId. Example: asset 5 gives
        /// 3DPackages/Animation/animation.5.efa.
        /// </summary>
        public string StreamingAssetPath ()
        {
            return string.Format ("3DPackages/Animation/animation.{0}.efa", FaceAnimationAssetId);
        }

        /// <summary>
        /// True only when both the icon and the animation count as present. Either both have a
        /// history status equal to Downloaded, or both files exist under the streaming-assets path.
        /// Otherwise it returns false and checks again on the next read.
        /// </summary>
        public bool IsObjectDownloaded {
            get {
                if(_IsOjectDownloaded){
                    return true;
                }
                // The animation entry is looked up by AssetEfaService.GetAnimationPath, not by
                // StreamingAssetPath.
                OurMallGame.Models.DB.UserBundleDownloadInfo info = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(GetThumbnail());
                OurMallGame.Models.DB.UserBundleDownloadInfo efainfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(OurMallGame.Services.AssetEfaService.GetAnimationPath(this.FaceAnimationAssetId));
                if((info.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                    &&(efainfo.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()))
                {
                    _IsOjectDownloaded = true;
                }else if(File.Exists(StoragePath.Instance.GetStreamingAssetsPath(GetThumbnail()))) {
                    if(File.Exists(StoragePath.Instance.GetStreamingAssetsPath(OurMallGame.Services.AssetEfaService.GetAnimationPath(this.FaceAnimationAssetId))))
                    {
                        _IsOjectDownloaded = true;
                    }
                }
                return _IsOjectDownloaded;
            }
        }

        public int GetMinVipLevel()
        {
            return 0;
        }

        public int GetUnlockLevel()
        {
            return UnlockLevel;
        }

        public bool IsProduct()
        {
            return false;
        }

        public string GetName()
        {
            return Name;
        }

        public int GetItemId()
        {
            return 0;
        }

        public int GetProductId()
        {
            return 0;
        }

        public int GetUnlockQuestId()
        {
            return UnlockQuestId;
        }

        public UnlockTypeEnum UnlockType { get{return UnlockTypeEnum.Expression;} }

        public int UnlockId { get { return ExpressionId; } }

        /// <summary>
        /// True when either cost is above zero. Example: GemCost 0 and CoinCost 50 give true; both
        /// at 0 give false.
        /// </summary>
        public bool RequiresPurchaseInDressup { get { return (this.GemCost > 0 || this.CoinCost > 0); } }

        public int SortId { get { return this.ExpressionId; } }

        /// <summary>
        /// True only when an unlock record exists for this expression and its last submission was
        /// less than MaxDressupObjCountdownTime ago, measured in days. Example: with a 3-day
        /// countdown, 1.5 days ago gives true and 4 days ago gives false. A missing record or any
        /// exception gives false.
        /// </summary>
        public bool IsUsedExpression
        {
            get
            {
                OurMallGame.Models.DB.UserUnlockItem _userUnlockItem = null;
                try{
                    _userUnlockItem = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Expression), this.UnlockId);
                    if(_userUnlockItem != null){
                        TimeSpan timeSpan = System.DateTime.Now - _userUnlockItem.LastSubmitedGameTime;
                        if(timeSpan.TotalDays < GameController.Instance.ContestService.MaxDressupObjCountdownTime.TotalDays){
                            return true;
                        }else{
                            return false;
                        }
                    }else{
                        return false;
                    }
                }catch{
                    return false;
                }
            }
        }
        #endregion
    }
}
