/*
 * Reads and grants in-game deals for the user: special deals looked up by id or SKU, an ordered
 * series of reward deal sets, and rewards tied to VIP levels, plus lookups of color tag names.
 * Catalog rows come from the SQLite Connection, and most are cached in fields on first use, so
 * later changes to those tables are not reread here. The granting paths follow one pattern: record
 * the grant, award coins or gems where the deal sets them, then unlock each content item, add
 * furniture quantities to inventory and write a comma-separated line to the purchase transaction
 * log. Reward deal progress is a list of set ids held in memory and persisted to Preferences, and
 * GetNextRewardDeal walks the ordered set list to find the set after the last recorded id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EvdaFen.Data;
using EvdaFen.IO;
using OurMallGame.Models;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using SQLite;
using Cirrious.CrossCore;

public partial class UserDataService : IDataAccessObject, System.ComponentModel.INotifyPropertyChanged
	{
	    /// <summary>
	    /// Returns null only when no SpecialDeal row has this id; a deal that exists but has no
	    /// content rows gives an empty list. Only content of type Deal whose ContentDealId matches
	    /// is returned, which keeps VIP content rows out.
	    /// </summary>
	    public IList<SpecialDealContent> GetSpecialDealContent(int specialDeadId)
	    {
	        SpecialDeal deal = Connection.Table<SpecialDeal>().Where(x => x.SpecialDealId == specialDeadId).FirstOrDefault();
	        if (deal == null)
	        {
	            return null;
	        }
	        return SpecialDealContentList
	            .Where(x => x.DealContentType == SpecialDealContent.ContentType.Deal && x.ContentDealId == deal.SpecialDealId)
	            .ToList();
	    }

	    /// <summary>
	    /// The first call reads the whole table into _SpecialDeals, and every later call returns
	    /// that same cached list.
	    /// </summary>
	    public IList<SpecialDeal> GetSpecialDeals()
	    {
	        if (_SpecialDeals == null)
	        {
	            _SpecialDeals = Connection.Table<SpecialDeal>().ToList();
	        }
	        return _SpecialDeals;
	    }

	    public List<SpecialDeal> GetUserBoughtSpecialDeals()
	    {
	        // Before any purchase has been added, an empty list is returned instead of null.
	        if (_userBoughtSpecialDealDict == null)
	        {
	            return new List<SpecialDeal>();
	        }
	        return _userBoughtSpecialDealDict.Values.ToList();
	    }

	    public void AddUserBoughtSpecialDeal(int dealId)
	    {
	        // The first call creates the dictionary and adds the deal. The ContainsKey check below
	        // then sees it and skips a second add, so each id is stored at most once. An id with
	        // no matching SpecialDeal row is never stored.
	        if (_userBoughtSpecialDealDict == null)
	        {
	            _userBoughtSpecialDealDict = new Dictionary<int, SpecialDeal>();
	            SpecialDeal firstDeal = GetSpecialDeal(dealId);
	            if (firstDeal != null)
	            {
	                _userBoughtSpecialDealDict.Add(dealId, firstDeal);
	            }
	        }
	        if (!_userBoughtSpecialDealDict.ContainsKey(dealId))
	        {
	            SpecialDeal deal = GetSpecialDeal(dealId);
	            if (deal != null)
	            {
	                _userBoughtSpecialDealDict.Add(dealId, deal);
	            }
	        }
	    }

	    /// <summary>
	    /// Never returns null. The user's deal rows are loaded once into a dictionary keyed by
	    /// SpecialDealId, and ToDictionary throws if two rows share an id.
	    /// </summary>
	    public UserSpecialDeal GetUserSpecialDeal(int dealId)
	    {
	        if (_userSpecialDealDict == null)
	        {
	            _userSpecialDealDict = Connection.Table<UserSpecialDeal>().ToDictionary(x => x.SpecialDealId);
	        }
	        // An id with no row gets a zeroed record that is passed to Create and then cached.
	        // Later calls for that id return this same instance, so the BoughtQty changes made by
	        // UnlockSpecialDealContents build on it.
	        if (!_userSpecialDealDict.ContainsKey(dealId))
	        {
	            UserSpecialDeal userDeal = new UserSpecialDeal();
	            userDeal.SpecialDealId = dealId;
	            userDeal.BoughtQty = 0;
	            userDeal.TotalSeen = 0;
	            userDeal.LastSeenDate = System.DateTime.MinValue;
	            userDeal.StopDateTime = System.DateTime.MinValue;
	            userDeal.Create();
	            _userSpecialDealDict.Add(dealId, userDeal);
	        }
	        return _userSpecialDealDict[dealId];
	    }

	    /// <summary>
	    /// Unlike GetUserSpecialDeal, this only checks the cache and never creates a record, so it
	    /// can be used to test whether the user has any history with a deal.
	    /// </summary>
	    public bool IsUserSpecialDeal(int dealId)
	    {
	        if (_userSpecialDealDict == null)
	        {
	            _userSpecialDealDict = Connection.Table<UserSpecialDeal>().ToDictionary(x => x.SpecialDealId);
	        }
	        return _userSpecialDealDict.ContainsKey(dealId);
	    }

	    /// <summary>
	    /// The id and SKU overloads only resolve the deal row, logging and returning if it is
	    /// missing, and then share the SpecialDeal overload for the actual grant.
	    /// </summary>
	    public void UnlockSpecialDealContents(int dealId)
	    {
	        SpecialDeal deal = Connection.Table<SpecialDeal>().Where(x => x.SpecialDealId == dealId).FirstOrDefault();
	        if (deal == null)
	        {
	            Debug.LogError("Special Deal not found for Id: " + dealId);
	            return;
	        }
	        UnlockSpecialDealContents(deal);
	    }

	    public void UnlockSpecialDealContents(string sku)
	    {
	        SpecialDeal deal = Connection.Table<SpecialDeal>().Where(x => x.Sku == sku).FirstOrDefault();
	        if (deal == null)
	        {
	            Debug.LogError("Special Deal not found for SKU: " + sku);
	            return;
	        }
	        UnlockSpecialDealContents(deal);
	    }

	    /// <summary>
	    /// Both GetSpecialDeal overloads query the table on each call instead of using the
	    /// _SpecialDeals cache, and they log an error before returning null when no row matches.
	    /// </summary>
	    public SpecialDeal GetSpecialDeal(int dealId)
	    {
	        SpecialDeal deal = Connection.Table<SpecialDeal>().Where(x => x.SpecialDealId == dealId).FirstOrDefault();
	        if (deal == null)
	        {
	            Debug.LogError("Special Deal not found for Id: " + dealId);
	            return null;
	        }
	        return deal;
	    }

	    public SpecialDeal GetSpecialDeal(string sku)
	    {
	        SpecialDeal deal = Connection.Table<SpecialDeal>().Where(x => x.Sku == sku).FirstOrDefault();
	        if (deal == null)
	        {
	            Debug.LogError("Special Deal not found for SKU: " + sku);
	            return null;
	        }
	        return deal;
	    }

	    public void UnlockSpecialDealContents(SpecialDeal deal)
	    {
	        if (deal == null)
	        {
	            Debug.LogError("Special Deal not found");
	            return;
	        }
	        // The purchase count is raised and saved before anything is granted, so it is already
	        // recorded if the content lookup below returns early.
	        UserSpecialDeal userDeal = GetUserSpecialDeal(deal.SpecialDealId);
	        userDeal.BoughtQty += 1;
	        userDeal.Save();

	        // Only the exact DealType "seasonal_deal" is logged as seasonal; every other value,
	        // including null, is logged as special_deal.
	        StatisticsService.TransactionSubSubType subSubType = deal.DealType == "seasonal_deal"
	            ? StatisticsService.TransactionSubSubType.seasonal_deal
	            : StatisticsService.TransactionSubSubType.special_deal;

	        // Coins and gems are checked separately, so a deal can grant both, one or neither.
	        // Each grant is also reported to the statistics service and the analytics event.
	        if (deal.CoinGain > 0)
	        {
	            EarnCoin(deal.CoinGain, TransactionPlace.SPECIAL_DEAL);
	            Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.deal, subSubType, deal.CoinGain, 0, string.Empty, 0, string.Empty);
	            OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("SpecialDeal", UserData.UserLevel, deal.CoinGain);
	        }
	        if (deal.GemGain > 0)
	        {
	            EarnGem(deal.GemGain, TransactionPlace.SPECIAL_DEAL);
	            Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.deal, subSubType, deal.GemGain, 0, string.Empty, 0, string.Empty);
	            OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("SpecialDeal", UserData.UserLevel, deal.GemGain);
	        }

	        IList<SpecialDealContent> contents = GetSpecialDealContent(deal.SpecialDealId);
	        if (contents == null)
	        {
	            Debug.LogError("Special Deal Contents not found, deal id: " + deal.SpecialDealId);
	            return;
	        }
	        // Content the user already has is not unlocked again, and non-furniture items are
	        // logged only when first unlocked. Furniture is added to inventory on every purchase,
	        // even when already unlocked.
	        foreach (SpecialDealContent content in contents)
	        {
	            if (!HasUserUnlockItem((IUnlockableElement)content))
	            {
	                AddUserUnlockItem((IUnlockableElement)content);
	                if (content.UnlockType != "furniture")
	                {
	                    AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",", new string[] { content.UnlockType, "Succeeded", "1", "1", content.UnlockId.ToString(), deal.Sku }), true);
	                }
	            }
	            if (content.UnlockType == "furniture")
	            {
	                Furniture furniture = GetFurniture(content.UnlockId);
	                if (furniture != null)
	                {
	                    // IncrementUserFurnitureInventory runs once per unit, so a Quantity of 3
	                    // calls it three times. The log line then records the granted quantity and
	                    // the inventory quantity read after the loop.
	                    for (int i = 0; i < content.Quantity; i++)
	                    {
	                        IncrementUserFurnitureInventory(furniture.FurnitureId);
	                    }
	                    AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",", new string[] { content.UnlockType, "Succeeded", content.Quantity.ToString(), GetUserFurnitureInventory(content.UnlockId).Quantity.ToString(), content.UnlockId.ToString(), deal.Sku }), true);
	                }
	            }
	        }
	        OmgGoogleAnalyticsService.Instance.LogSpecialDealWithLevel("PurchaseSuccess", deal.SpecialDealId, UserData.UserLevel);
	    }

	    public ITableQuery<RewardDealSet> GetRewardDealSetTable()
	    {
	        // Sets come back sorted by RewardDealSetOrder; the content table below is returned
	        // unfiltered.
	        return Connection.Table<RewardDealSet>().OrderBy(x => x.RewardDealSetOrder);
	    }

	    public ITableQuery<RewardDealSetContent> GetRewardDealSetContentTable()
	    {
	        return Connection.Table<RewardDealSetContent>();
	    }

	    public Dictionary<RewardDealSet, List<RewardDealSetContent>> FullRewardDealSetDict
	    {
	        get
	        {
	            // Built once: all content rows are read in a single query and then split per set.
	            // A set with no content gets an empty list, not a missing key.
	            if (_FullRewardDealSetDict == null)
	            {
	                List<RewardDealSetContent> allContents = GetRewardDealSetContentTable().ToList();
	                _FullRewardDealSetDict = new Dictionary<RewardDealSet, List<RewardDealSetContent>>();
	                foreach (RewardDealSet set in GetRewardDealSetTable())
	                {
	                    // The ToList inside the loop runs the filter right away, so each set gets
	                    // only the content rows whose RewardDealSetId equals its own.
	                    RewardDealSet currentSet = set;
	                    _FullRewardDealSetDict.Add(currentSet, allContents.Where(x => x.RewardDealSetId == currentSet.RewardDealSetId).ToList());
	                }
	            }
	            return _FullRewardDealSetDict;
	        }
	    }

	    /// <summary>
	    /// The first set in dictionary enumeration order that holds content with this unlock type
	    /// name and id is returned; when no content matches, the result is null.
	    /// </summary>
	    public RewardDealSet GetRewardDealSet(UnlockTypeEnum type, int id)
	    {
	        foreach (KeyValuePair<RewardDealSet, List<RewardDealSetContent>> pair in FullRewardDealSetDict)
	        {
	            foreach (RewardDealSetContent content in pair.Value)
	            {
	                if (content.ContentTypeName == UserUnlockItem.GetUnlockType(type) && content.ContentId == id)
	                {
	                    return pair.Key;
	                }
	            }
	        }
	        return null;
	    }

	    public List<RewardDealSet> RewardDealSetList
	    {
	        get
	        {
	            // Keys are sorted again by RewardDealSetOrder, and the instances are the same
	            // objects used as keys in FullRewardDealSetDict, so a set taken from this list can
	            // index that dictionary directly.
	            if (_RewardDealSetList == null)
	            {
	                _RewardDealSetList = FullRewardDealSetDict.Keys.OrderBy(x => x.RewardDealSetOrder).ToList();
	            }
	            return _RewardDealSetList;
	        }
	    }

	    public List<int> UserRewardDealList
	    {
	        get
	        {
	            // Filled once from the "user_reward_deal_list" preference, with each stored entry
	            // converted by Convert.ToInt32. When nothing is saved, the result is an empty
	            // list.
	            if (_userRewardDealList == null)
	            {
	                _userRewardDealList = new List<int>();
	                ArrayList savedIds = Preferences.Instance.GetArrayList("user_reward_deal_list", null);
	                if (savedIds != null)
	                {
	                    foreach (object savedId in savedIds)
	                    {
	                        _userRewardDealList.Add(System.Convert.ToInt32(savedId));
	                    }
	                    _userRewardDealList.OrderBy(x => x);
	                }
	            }
	            return _userRewardDealList;
	        }
	    }

	    public void AddUserRewardDealId(int rewardDealId)
	    {
	        // Reading UserRewardDealList creates _userRewardDealList when needed, so the field is
	        // non-null on the next line. Duplicate ids are ignored, and the change stays in memory
	        // until SaveUserRewardDealIdList is called.
	        if (!UserRewardDealList.Contains(rewardDealId))
	        {
	            _userRewardDealList.Add(rewardDealId);
	            _userRewardDealList.OrderBy(x => x);
	        }
	    }

	    public void SaveUserRewardDealIdList()
	    {
	        // The whole in-memory list is copied into an ArrayList, stored under the same key it
	        // is loaded from, and written out by Save.
	        ArrayList ids = new ArrayList(UserRewardDealList);
	        Preferences.Instance.SetArrayList("user_reward_deal_list", ids);
	        Preferences.Instance.Save();
	    }

	    /// <summary>
	    /// With no recorded ids, the first set in order is returned. Otherwise Last() takes the
	    /// final id in the list, which is the most recently added one. For sets ordered with ids 5,
	    /// 8 and 3, a last id of 8 returns set 3, while a last id of 3, or one not in the list,
	    /// returns null.
	    /// </summary>
	    public RewardDealSet GetNextRewardDeal()
	    {
	        int lastDealId = 0;
	        if (UserRewardDealList.Count > 0)
	        {
	            lastDealId = UserRewardDealList.Last();
	        }
	        if (lastDealId == 0)
	        {
	            return RewardDealSetList[0];
	        }
	        for (int i = 0; i < RewardDealSetList.Count; i++)
	        {
	            if (RewardDealSetList[i].RewardDealSetId == lastDealId && i < RewardDealSetList.Count - 1)
	            {
	                return RewardDealSetList[i + 1];
	            }
	        }
	        return null;
	    }

	    /// <summary>
	    /// This is a linear scan of the ordered list; it returns null for an unknown id.
	    /// </summary>
	    public RewardDealSet GetRewardDealSet(int dealId)
	    {
	        for (int i = 0; i < RewardDealSetList.Count; i++)
	        {
	            if (RewardDealSetList[i].RewardDealSetId == dealId)
	            {
	                return RewardDealSetList[i];
	            }
	        }
	        return null;
	    }

	    /// <summary>
	    /// Returns the same list instance held in FullRewardDealSetDict, so changes made by the
	    /// caller affect the cache. An unknown id gives null.
	    /// </summary>
	    public IList<RewardDealSetContent> GetRewardDealContent(int rewardDeadId)
	    {
	        foreach (KeyValuePair<RewardDealSet, List<RewardDealSetContent>> pair in FullRewardDealSetDict)
	        {
	            if (pair.Key.RewardDealSetId == rewardDeadId)
	            {
	                return pair.Value;
	            }
	        }
	        return null;
	    }

	    public void UnlockRewardDealContents(RewardDealSet deal)
	    {
	        if (deal == null)
	        {
	            Debug.LogError("Reward Deal not found");
	            return;
	        }
	        // The set id is recorded and persisted before the contents are granted, so
	        // GetNextRewardDeal moves past this set even if a later step returns early.
	        AddUserRewardDealId(deal.RewardDealSetId);
	        SaveUserRewardDealIdList();

	        // The lookup is by the deal instance itself, so the deal must be one of the
	        // dictionary's keys, such as one returned by RewardDealSetList, GetNextRewardDeal or
	        // GetRewardDealSet.
	        List<RewardDealSetContent> contents = FullRewardDealSetDict[deal];
	        if (contents == null)
	        {
	            Debug.LogError("Reward Deal Contents not found, deal id: " + deal.RewardDealSetId);
	            return;
	        }
	        foreach (RewardDealSetContent content in contents)
	        {
	            if (!HasUserUnlockItem((IUnlockableElement)content))
	            {
	                AddUserUnlockItem((IUnlockableElement)content);
	                if (content.ContentTypeName != "furniture")
	                {
	                    AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",", new string[] { content.ContentTypeName, "Succeeded", "1", "1", content.ContentId.ToString(), deal.DisplayName }), true);
	                }
	            }
	            // As with special deals, furniture is added to inventory Quantity times on every
	            // grant, and the log line uses the set's DisplayName where special deals use the
	            // SKU.
	            if (content.ContentTypeName == "furniture")
	            {
	                Furniture furniture = GetFurniture(content.ContentId);
	                if (furniture != null)
	                {
	                    for (int i = 0; i < content.Quantity; i++)
	                    {
	                        IncrementUserFurnitureInventory(furniture.FurnitureId);
	                    }
	                    AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",", new string[] { content.ContentTypeName, "Succeeded", content.Quantity.ToString(), GetUserFurnitureInventory(content.ContentId).Quantity.ToString(), content.ContentId.ToString(), deal.DisplayName }), true);
	                }
	            }
	            else
	            {
	                Debug.Log("Unlockable has already unlocked.: " + content.ContentTypeName + " " + content.ContentId);
	            }
	        }
	        // The event name carries the set id, so set 4 sends "unlock_reward_deal_4" with a
	        // value of 1.
	        TenjinService.SendEvent("unlock_reward_deal_" + deal.RewardDealSetId, 1);
	    }

	    public void CheckAndUnlockVIPContents()
	    {
	        // Every VIP level marked Unlocked is processed in list order. Levels above the current
	        // VIP level are skipped by the check inside CheckAndUnlockVIPContent.
	        foreach (VIPLevelConfig config in VIPLevelConfigList.Where(x => x.Unlocked))
	        {
	            CheckAndUnlockVIPContent(config.VipLevel);
	        }
	    }

	    public void CheckAndUnlockVIPContent(int vipLevel)
	    {
	        if (vipLevel > CurrentVIPLevelConfig.VipLevel)
	        {
	            return;
	        }
	        // DiffUserVIPRewardItem supplies each content item for this level paired with a count
	        // to grant. Those counts drive the furniture loop and are passed to
	        // AddUserVIPRewardItem, which records them.
	        Dictionary<SpecialDealContent, int> rewardItems = DiffUserVIPRewardItem(vipLevel);
	        if (rewardItems == null)
	        {
	            Debug.LogError("Deal Contents not found, vip level: " + vipLevel);
	            return;
	        }
	        foreach (KeyValuePair<SpecialDealContent, int> pair in rewardItems)
	        {
	            SpecialDealContent content = pair.Key;
	            // Unlike the deal paths, there is no HasUserUnlockItem check here, so
	            // AddUserUnlockItem is called for every item in the map.
	            AddUserUnlockItem((IUnlockableElement)content);
	            if (content.UnlockType == "furniture")
	            {
	                Furniture furniture = GetFurniture(content.UnlockId);
	                if (furniture != null)
	                {
	                    for (int i = 0; i < pair.Value; i++)
	                    {
	                        IncrementUserFurnitureInventory(furniture.FurnitureId);
	                    }
	                }
	            }
	            AddUserVIPRewardItem(content.ContentDealId, content.UnlockType, content.UnlockId, pair.Value);
	        }
	        // The VIP item download is requested and the processed level is stored in user config
	        // after all items are granted.
	        GameController.Instance.OmgBundleUpdateService.DownloadVipItem(vipLevel);
	        UserConfigService.Instance.SetInt(UserConfigKey.VIPContentLevel, vipLevel);
	    }

	    public int GetVIPRewardCount(VIPLevelConfig config)
	    {
	        // VIP content rows use ContentDealId to hold the VIP level, so this counts the rows of
	        // type VIP for config.VipLevel, and a level with none gives 0.
	        List<SpecialDealContent> rewards = SpecialDealContentList
	            .Where(x => x.DealContentType == SpecialDealContent.ContentType.VIP && x.ContentDealId == config.VipLevel)
	            .ToList();
	        if (rewards != null)
	        {
	            return rewards.Count;
	        }
	        return 0;
	    }

	    /// <summary>
	    /// Declared to satisfy INotifyPropertyChanged.
	    /// </summary>
	    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

	    public string GetColorTagNames(params int[] ids)
	    {
	        // Each name gets a leading "#" and a trailing space, so tags named Red and Blue give
	        // "#Red #Blue ", and no matches give an empty string.
	        string names = string.Empty;
	        foreach (ColorTag tag in GetColorTag(ids))
	        {
	            names = names + "#" + tag.DisplayName + " ";
	        }
	        return names;
	    }

	    public string GetColorTagNamesWithoutSymbol(params int[] ids)
	    {
	        string name = string.Empty;
	        // The names of the matching ids are joined by spaces. For ids whose tags are named Red
	        // and Blue, the result is "Red Blue", and it is empty when none match.
	        foreach (ColorTag tag in GetColorTag(ids))
	        {
	            name += (string.IsNullOrEmpty(name) ? string.Empty : " ") + tag.DisplayName;
	        }
	        return name;
	    }

	    public List<ColorTag> GetColorTag(int[] ids)
	    {
	        // All color tags are loaded once into a dictionary keyed by ColorTagId, and both
	        // GetColorTag overloads share that cache.
	        if (_colorTagDict == null)
	        {
	            _colorTagDict = Connection.Table<ColorTag>().ToDictionary(x => x.ColorTagId);
	        }
	        List<ColorTag> tags = new List<ColorTag>();
	        // Result order follows the ids argument. Unknown ids are skipped, and a repeated id
	        // adds its tag again.
	        foreach (int id in ids)
	        {
	            if (_colorTagDict.ContainsKey(id))
	            {
	                tags.Add(_colorTagDict[id]);
	            }
	        }
	        return tags;
	    }

	    public ColorTag GetColorTag(int id)
	    {
	        if (_colorTagDict == null)
	        {
	            _colorTagDict = Connection.Table<ColorTag>().ToDictionary(x => x.ColorTagId);
	        }
	        // An id with no tag returns null instead of throwing.
	        if (_colorTagDict.ContainsKey(id))
	        {
	            return _colorTagDict[id];
	        }
	        return null;
	    }
	}
