/*
 * Holds one row of the "pose" SQLite table and presents it both as a dress-up object and as an
 * unlockable element. Integer columns load through a lazily built static name-to-index dictionary
 * followed by a switch, while the boolean and string setters match names directly; all keys are
 * property names. Thumbnail and animation paths are derived from PoseId and BodyAnimationAssetId.
 * IsObjectDownloaded checks those paths against download records and then against streaming-assets
 * files, caching a positive answer on the instance. IsUsedPose reads the player's unlock record
 * and the contest countdown through GameController.Instance, so that singleton must be ready.
 */
using OurMallGame.Models;
using OurMallGame.Services;
using SQLite;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OurMallGame.Models.DB
{
	[Table("pose")]
    public class Pose : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter, IDressupObject, IUnlockableElement
	{
        /// <summary>
        /// Set once IsObjectDownloaded finds both assets and never cleared, so later reads skip the
        /// lookups. A false answer is not cached and is re-checked on every read.
        /// </summary>
        bool _IsOjectDownloaded = false;

        /// <summary>
        /// Shared by all Pose instances and built on the first SetInt call. It maps each property
        /// name to the case index used in the switch below.
        /// </summary>
        private static Dictionary<string, int> __OurMallGameModelsDBPoseSetIntProperties;
		public virtual void SetInt(string columnName, int value)
		{
            int __og_dict_value;
            // Returns before the lookup, because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key.
            if (columnName == null)
                return;
            if (__OurMallGameModelsDBPoseSetIntProperties == null)
            {
                // Capacity 8 matches the eight names added below.
                __OurMallGameModelsDBPoseSetIntProperties = new Dictionary<string, int>(8);
                __OurMallGameModelsDBPoseSetIntProperties.Add("PoseId", 0);
                __OurMallGameModelsDBPoseSetIntProperties.Add("QuestEventId", 1);
                __OurMallGameModelsDBPoseSetIntProperties.Add("BodyAnimationAssetId", 2);
                __OurMallGameModelsDBPoseSetIntProperties.Add("DealId", 3);
                __OurMallGameModelsDBPoseSetIntProperties.Add("UnlockLevel", 4);
                __OurMallGameModelsDBPoseSetIntProperties.Add("CoinCost", 5);
                __OurMallGameModelsDBPoseSetIntProperties.Add("GemCost", 6);
                __OurMallGameModelsDBPoseSetIntProperties.Add("UnlockQuestId", 7);
            }
            // Names absent from the dictionary, including the snake_case column names, are
            // ignored. For example, "GemCost" maps to 6 and sets GemCost, while "gem_cost" sets
            // nothing.
            if (__OurMallGameModelsDBPoseSetIntProperties.TryGetValue(columnName, out __og_dict_value))
            {
                switch(__og_dict_value)
                {
                    case 0: PoseId = (int)value; break;
                    case 1: QuestEventId = value; break;
                    case 2: BodyAnimationAssetId = (int)value; break;
                    case 3: DealId = (int)value; break;
                    case 4: UnlockLevel = (int)value; break;
                    case 5: CoinCost = (int)value; break;
                    case 6: GemCost = (int)value; break;
                    case 7: UnlockQuestId = (int)value; break;
                    default: break;
                }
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
                // IsHidden and Name are the only non-integer values this class stores.
                case "IsHidden": IsHidden = (bool)value; break;
                default: break;
            }
		}
		public virtual void SetString(string columnName, string value)
		{
            switch (columnName)
            {
                case "Name": Name = (string)value; break;
                default: break;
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
		[SQLite.Column("pose_id")]
		public int PoseId
		{ get; set; }

        /// <summary>
        /// SetInt has no entry for this column, so loading through the setters leaves it at zero.
        /// </summary>
        [Column("face_animation_asset_id"), Indexed, Obsolete]
		public int FaceAnimationAssetId
		{ get; set; }

		[SQLite.Column("body_animation_asset_id"), Indexed]
		public int BodyAnimationAssetId
		{ get; set; }

		[SQLite.Column("deal_id")]
		public int DealId
		{ get; set; }

		[SQLite.Column("unlock_level")]
		public int UnlockLevel
		{ get; set; }

        [SQLite.Column("coin_cost")]
        public int CoinCost { get; set; }

        [SQLite.Column("gem_cost")]
        public int GemCost { get; set; }

		/// <summary>
		/// PoseId 7 gives "Pose/icon/7.png"; GetThumbnail adds a further prefix.
		/// </summary>
		public string Thumbnail
		{
			get { return string.Format("Pose/icon/{0}.png", PoseId); }
		}

        [SQLite.Column("name")]
        public string Name
        { get; set; }

		[SQLite.Column("is_hidden")]
		public bool IsHidden
		{ get; set; }


        [SQLite.Column("unlock_quest_id"), SQLite.Indexed]
		public int UnlockQuestId { get; set; }
		[SQLite.Column("quest_event_id")]
		public int QuestEventId { get; set; }

        public int GetQuestEventId()
        {
            return QuestEventId;
        }

		public string GetThumbnail()
		{
			// PoseId 7 gives "Images/2x/Pose/icon/7.png". The same string keys both the download
			// record and the streaming-assets file check in IsObjectDownloaded.
			return string.Format("Images/2x/{0}", Thumbnail);
		}

        public string StreamingAssetPath()
        {
            // BodyAnimationAssetId 42 gives "3DPackages/Animation/animation.42.efa".
            // IsObjectDownloaded builds its animation path through
            // AssetEfaService.GetAnimationPath instead of this method.
            return string.Format("3DPackages/Animation/animation.{0}.efa", BodyAnimationAssetId);
        }

        public bool IsObjectDownloaded
        {
            get
            {
                if (_IsOjectDownloaded)
                    return true;
                // Fetches the download records for both the thumbnail and the body animation; both
                // are required.
                UserBundleDownloadInfo tb = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(GetThumbnail());
                UserBundleDownloadInfo ab = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(AssetEfaService.GetAnimationPath(BodyAnimationAssetId));
                // Status is stored as text, so it is compared with the enum's name string. Both
                // records must read Downloaded.
                if (tb.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString() &&
                    ab.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                {
                    _IsOjectDownloaded = true;
                    return true;
                }
                else if (System.IO.File.Exists(EvdaFen.IO.StoragePath.Instance.GetStreamingAssetsPath(GetThumbnail())) &&
                System.IO.File.Exists(EvdaFen.IO.StoragePath.Instance.GetStreamingAssetsPath(AssetEfaService.GetAnimationPath(BodyAnimationAssetId))))
                {
                    _IsOjectDownloaded = true;
                    return true;
                }
                // Reached only when neither check passed, so the flag is still false here.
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

        public UnlockTypeEnum UnlockType
        {
            get { return UnlockTypeEnum.Pose; }
        }

        public int UnlockId
        {
            get { return PoseId; }
        }

        public bool RequiresPurchaseInDressup
        {
            get 
            {
                // Any positive price makes the pose a purchase. GemCost 0 with CoinCost 50 gives
                // true; both at 0 gives false.
                return (GemCost > 0 || CoinCost > 0);
            }
        }

        public int SortId
        {
            get { return PoseId; }
        }

        /// <summary>
        /// Ignore keeps this flag out of the table; it lives only on the in-memory instance.
        /// </summary>
        [SQLite.Ignore]
        public bool IsShowingInfo { get; set; }

        /// <summary>
        /// Every color and feature tag property returns 0, so poses carry no tags.
        /// </summary>
        public int ColorTagId1
        {
            get { return 0; }
        }

        public int ColorTagId2
        {
            get { return 0; }
        }

        public int ColorTagId3
        {
            get { return 0; }
        }

        public int FeatureTagId1
        {
            get { return 0; }
        }

        public int FeatureTagId2
        {
            get { return 0; }
        }

        public int FeatureTagId3
        {
            get { return 0; }
        }

        public int FeatureTagId4
        {
            get { return 0; }
        }

        public int FeatureTagId5
        {
            get { return 0; }
        }

        public int FeatureTagId6
        {
            get { return 0; }
        }

		/// <summary>
		/// Always returns DateTime.MinValue; no stored column feeds it.
		/// </summary>
		public System.DateTime GetDailyLimitedDate()
        {
            return DateTime.MinValue;
        }

        public bool IsUsedPose
        {
            get
            {
                try
                {
                    // Looks up the player's unlock record for this pose, using the pose unlock
                    // type and PoseId.
                    UserUnlockItem uui = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Pose), UnlockId);
                    if (uui != null)
                    {

                        TimeSpan time = (DateTime.Now - uui.LastSubmitedGameTime);
                        // The pose counts as used while the time since its last submission is
                        // shorter than the contest countdown. With a 3-day countdown, a submission
                        // 1.5 days ago gives true; at exactly 3 days it gives false.
                        if (time.TotalDays < GameController.Instance.ContestService.MaxDressupObjCountdownTime.TotalDays)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // If there is no unlock record for this pose, it is reported as not used.
                        return false;
                    }
                }
                catch
                {
                    // Any exception from the lookups or the comparison yields false instead of
                    // propagating to the caller.
                    return false;
                }
            }
        }
	}
}
