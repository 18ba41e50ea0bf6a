using System;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The mystery box: the catalogue's mystery sets and their contents, the sets the player has
    /// unlocked, the boxes of the current period (each holding one content of an unlocked set)
    /// and the set rewards given once a set is complete. Picks come back every TimePeriod hours.
    /// </summary>
    public class MysteryService
    {
        /// <summary>
        /// Hours between two refills of the picks.
        /// </summary>
        public static float TimePeriod = 4f;

        private readonly UserDataService _userDataService;
        private Dictionary<MysterySet, List<MysterySetContent>> _fullMysterySetDict;
        private readonly System.Random _random = new System.Random();

        public MysteryService(UserDataService userDataService)
        {
            _userDataService = userDataService;
            WaitingToInitialize = !_userDataService.Connection.Table<UserMysteryBox>().ToList().Any();
        }

        /// <summary>
        /// True until the first boxes are made; the next gacha check then initialises them.
        /// </summary>
        public bool WaitingToInitialize { get; private set; }

        /// <summary>
        /// Every set of the catalogue with its contents.
        /// </summary>
        public Dictionary<MysterySet, List<MysterySetContent>> FullMysterySetDict
        {
            get
            {
                if (_fullMysterySetDict == null)
                {
                    List<MysterySetContent> contents = _userDataService.Connection.Table<MysterySetContent>().ToList();
                    _fullMysterySetDict = _userDataService.Connection.Table<MysterySet>().ToList()
                        .ToDictionary(set => set, set => contents.Where(x => x.MysterySetId == set.MysterySetId).ToList());
                }
                return _fullMysterySetDict;
            }
        }

        /// <summary>
        /// The sets the player has unlocked, with their contents.
        /// </summary>
        public Dictionary<MysterySet, List<MysterySetContent>> UnlockedMysterySet
        {
            get
            {
                HashSet<int> unlocked = new HashSet<int>(UserMysterySets.Select(x => x.MysterySetId));
                return FullMysterySetDict.Where(x => unlocked.Contains(x.Key.MysterySetId)).ToDictionary(x => x.Key, x => x.Value);
            }
        }

        private List<UserMysterySet> UserMysterySets
        {
            get { return _userDataService.Connection.Table<UserMysterySet>().ToList(); }
        }

        /// <summary>
        /// True once the player has a set unlocked, so the box has something to give.
        /// </summary>
        public bool IsUnlockFirstItem
        {
            get { return UserMysterySets.Count > 0; }
        }

        public MysterySet GetMysterySetById(int mysterySetId)
        {
            return FullMysterySetDict.Keys.FirstOrDefault(x => x.MysterySetId == mysterySetId);
        }

        /// <summary>
        /// The set among whose contents the thing is, or null.
        /// </summary>
        public MysterySet GetMysterySet(UnlockTypeEnum type, int id)
        {
            return FullMysterySetDict.Where(x => x.Value.Any(c => IsContent(c, type, id))).Select(x => x.Key).FirstOrDefault();
        }

        /// <summary>
        /// Whether the thing is the reward for completing a set.
        /// </summary>
        public bool IsRewardItem(UnlockTypeEnum type, int id)
        {
            return FullMysterySetDict.Keys.Any(x => x.RewardId == id && UserUnlockItem.GetUnlockTypeEnum(x.RewardTypeName) == type);
        }

        public bool IsMysteryContentItem(int itemId)
        {
            return GetMysterySet(UnlockTypeEnum.Item, itemId) != null;
        }

        private static bool IsContent(MysterySetContent content, UnlockTypeEnum type, int id)
        {
            return content.ContentId == id && UserUnlockItem.GetUnlockTypeEnum(content.ContentTypeName) == type;
        }

        /// <summary>
        /// Unlocks the sets the player's level has reached (none while the player is flagged as
        /// cheating) and gives the reward of every unlocked set whose contents are all owned.
        /// </summary>
        public void UpdateAvailableMysterySet(bool isCheating)
        {
            HashSet<int> unlocked = new HashSet<int>(UserMysterySets.Select(x => x.MysterySetId));
            if (!isCheating)
            {
                foreach (MysterySet set in FullMysterySetDict.Keys)
                {
                    if (!unlocked.Contains(set.MysterySetId) && set.UnlockLevel <= _userDataService.UserData.UserLevel)
                    {
                        new UserMysterySet { MysterySetId = set.MysterySetId, IsRewarded = false }.Create();
                        unlocked.Add(set.MysterySetId);
                    }
                }
            }

            foreach (UserMysterySet userSet in UserMysterySets.Where(x => !x.IsRewarded))
            {
                MysterySet set = GetMysterySetById(userSet.MysterySetId);
                if (set == null || set.RewardId <= 0)
                    continue;
                List<MysterySetContent> contents = FullMysterySetDict[set];
                if (contents.Count > 0 && contents.All(c => _userDataService.HasUserUnlockItem(c.ContentTypeName, c.ContentId)))
                {
                    if (!_userDataService.HasUserUnlockItem(set.RewardTypeName, set.RewardId))
                        _userDataService.AddUserUnlockItem(set.RewardTypeName, set.RewardId);
                    userSet.IsRewarded = true;
                    userSet.Save();
                }
            }
        }

        /// <summary>
        /// The boxes of the current period, by index.
        /// </summary>
        public List<UserMysteryBox> Boxes
        {
            get { return _userDataService.Connection.Table<UserMysteryBox>().ToList().OrderBy(x => x.BoxIndex).ToList(); }
        }

        /// <summary>
        /// Replaces the boxes with count new closed ones, each holding a content of an unlocked
        /// set, contents the player does not own first.
        /// </summary>
        public void RefreshBoxes(int count)
        {
            foreach (UserMysteryBox box in Boxes)
                box.Remove();

            List<MysterySetContent> pool = UnlockedMysterySet.Values.SelectMany(x => x).ToList();
            List<MysterySetContent> notOwned = pool.Where(c => !_userDataService.HasUserUnlockItem(c.ContentTypeName, c.ContentId)).ToList();
            for (int i = 0; i < count; i++)
            {
                List<MysterySetContent> from = notOwned.Count > 0 ? notOwned : pool;
                MysterySetContent content = from.Count > 0 ? from[_random.Next(from.Count)] : null;
                if (content != null)
                    notOwned.Remove(content);
                new UserMysteryBox
                {
                    BoxIndex = i,
                    MysterySetContentId = content != null ? content.MysterySetContentId : 0,
                    IsOpened = false
                }.Create();
            }
        }

        /// <summary>
        /// First boxes: the sets are brought up to date, the picks filled, the next refill set one
        /// period after the server time, and nine boxes made.
        /// </summary>
        public void InitializeMysteryBox()
        {
            UpdateAvailableMysterySet(_userDataService.UserData.IsCheating);
            _userDataService.UserData.NextMysteryBoxDate = EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).AddHours(TimePeriod);
            _userDataService.RefillMysteryPicks(false);
            RefreshBoxes(9);
            WaitingToInitialize = false;
        }
    }
}
