/*
 * Serves quest, task, unlock, VIP-reward and shop lookups from the SQLite connection. Most lookups
 * go through dictionaries built from a full table read on first access and then kept in memory.
 * Unlock items and unlocked characters are cached by key, and their Add and Remove methods write
 * the database row and change the cached entry together, so changes made through them keep table
 * and cache in step. IsLocked and the cost methods combine those unlock records with quest, VIP
 * and level rules. The special-deal and VIP-reward methods compare bought or granted content with
 * what the user holds, then grant it or report what is still owed.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using SQLite;
using UnityEngine;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged 
{
    #region Quest
    /// <summary>
    /// Quests keyed by QuestId, read from the quest table on first access and reused afterwards.
    /// ToDictionary throws if two rows share a QuestId, so ids must be unique in the table.
    /// </summary>
    public Dictionary<int, Quest> QuestDictionary
    {
        get
        {
            if (_questDictionary == null)
                _questDictionary = GetQuestTable().ToDictionary(x => x.QuestId);

            return _questDictionary;
        }
    }

    public Quest GetQuest(int questId)
    {
        // Returns null for an unknown id instead of throwing. The first call builds the
        // dictionary.
        return QuestDictionary.ContainsKey(questId) ? QuestDictionary[questId] : null;
    }

    public bool HasQuest(int questId)
    {
        return QuestDictionary.ContainsKey(questId);
    }
    #endregion

    #region Task

    /// <summary>
    /// Task definitions keyed by TaskId, loaded on first use in the same way as the quest
    /// dictionary.
    /// </summary>
    private Dictionary<int, Task> TaskDictionary
    {
        get
        {
            if (_taskDictionary == null)
                _taskDictionary = GetTaskTable().ToDictionary(x => x.TaskId);

            return _taskDictionary;
        }
    }

    /// <summary>
    /// The user's task rows keyed by TaskId, so there is at most one row per task. A duplicate
    /// TaskId makes ToDictionary throw during the first load.
    /// </summary>
    public Dictionary<int, UserTask> UserTaskDictionary
    {
        get
        {
            if (_userTaskDictionary == null)
                _userTaskDictionary = GetUserTaskTable().ToDictionary(x => x.TaskId);

            return _userTaskDictionary;
        }
    }

    public Task GetTask(int taskId)
    {
        // Null when the id is not in the task table.
        return TaskDictionary.ContainsKey(taskId) ? TaskDictionary[taskId] : null;
    }

    public bool HasTask(int taskId)
    {
        return TaskDictionary.ContainsKey(taskId);
    }

    #endregion

    #region DataAccess

    /// <summary>
    /// Each getter in this region returns a new query on the connection. Rows are read only when
    /// the query is enumerated, so callers see the table's current contents.
    /// </summary>
    public ITableQuery<Task> GetTaskTable()
    {
        return Connection.Table<Task>();
    }

    public ITableQuery<QuestPrerequisite> GetQuestPrerequisiteTable()
    {
        return Connection.Table<QuestPrerequisite>();
    }

    public ITableQuery<UserQuest> GetUserQuestTable()
    {
        return Connection.Table<UserQuest>();
    }

    public ITableQuery<UserTask> GetUserTaskTable()
    {
        return Connection.Table<UserTask>();
    }

    public ITableQuery<Achievement> GetAchievementTable()
    {
        return Connection.Table<Achievement>();
    }

    public ITableQuery<GeneralConfig> GetGeneralConfigTable()
    {
        return Connection.Table<GeneralConfig>();
    }

    public ITableQuery<AppLibrary3DLayerConflict> GetAppLibrary3DLayerConflictTable()
    {
        return Connection.Table<AppLibrary3DLayerConflict>();
    }



    #endregion

    #region UserStatLogger

    /// <summary>
    /// Created on first read if nothing has been assigned. The setter can replace it, and a null
    /// assignment makes the next read create a fresh logger.
    /// </summary>
    public UserStatLogger UserStatLogger
    {
        get
        {
            if (_userStatLogger == null)
            {
                _userStatLogger = new UserStatLogger();
            }

            return _userStatLogger;
        }

        set
        {
            _userStatLogger = value;
        }
    }

    #endregion

    #region UserVIPReward
    /// <summary>
    /// VIP reward rows keyed as "VIPLevel_ItemType_ItemId", for example "2_furniture_15". They are
    /// loaded once inside a profiling scope. When rows share a key, the first row read is kept and
    /// the rest are ignored.
    /// </summary>
    public IDictionary<string, UserVIPRewardItem> UserVIPRewardItemDict
    {
        get
        {
            if (_UserVIPRewardItemDict == null)
            {
                using (new UnityAutoProfiler("DB-UserVIPReward", true))
                {
                    _UserVIPRewardItemDict = new Dictionary<string, UserVIPRewardItem>();

                    var allUsers = Connection.Table<UserVIPRewardItem>().ToList();
                    foreach (var userData in allUsers)
                    {
                        // This key format must match the one built in AddUserVIPRewardItem and
                        // GetUserVIPRewardItemQuantity, or lookups miss the stored rows.
                        string key = string.Format("{0}_{1}_{2}", userData.VIPLevel, userData.ItemType, userData.ItemId);
                        if (!_UserVIPRewardItemDict.ContainsKey(key))
                        {
                            _UserVIPRewardItemDict.Add(key, userData);
                        }
                    }
                }
            }
            return _UserVIPRewardItemDict;
        }
    }

    /// <summary>
    /// Adds to a reward total. A new key creates a row with the given quantity; an existing key
    /// adds to its quantity and saves it. For example, adding 2 and then 3 for the same key leaves
    /// a quantity of 5.
    /// </summary>
    private void AddUserVIPRewardItem(int vipLevel, string type, int itemId, int quantity)
    {
        string key = string.Format("{0}_{1}_{2}", vipLevel, type, itemId);
        if (!UserVIPRewardItemDict.ContainsKey(key))
        {
            UserVIPRewardItem newItem = new UserVIPRewardItem
            {
                VIPLevel = vipLevel,
                ItemType = type,
                ItemId = itemId,
                ItemQuantity = quantity
            };
            // The row is written to the database before it enters the cache, so the cache never
            // holds an item that was not created.
            newItem.Create();
            UserVIPRewardItemDict.Add(key, newItem);
        }
        else
        {
            UserVIPRewardItemDict[key].ItemQuantity += quantity;
            UserVIPRewardItemDict[key].Save();
        }
    }

    /// <summary>
    /// How many of a special-deal item the user has already been granted. Non-VIP content returns
    /// 0. For VIP content, ContentDealId is used as the VIP level in the key.
    /// </summary>
    private int GetUserVIPRewardItemQuantity(SpecialDealContent c)
    {
        if (c.DealContentType != SpecialDealContent.ContentType.VIP)
            return 0;
        string key = string.Format("{0}_{1}_{2}", c.ContentDealId, c.UnlockType, c.UnlockId);
        if (!UserVIPRewardItemDict.ContainsKey(key))
        {
            return 0;
        }
        return UserVIPRewardItemDict[key].ItemQuantity;
    }

    /// <summary>
    /// Lists what is still owed for one VIP level, mapped to the amount owed. Non-furniture content
    /// the user has not unlocked counts as 1. Furniture counts as its Quantity minus the amount
    /// already recorded: Quantity 3 with 1 recorded gives 2. Furniture whose row is missing is left
    /// out. Furniture is checked only against the recorded quantity, never against unlock state.
    /// </summary>
    public Dictionary<SpecialDealContent, int> DiffUserVIPRewardItem(int vipLevel)
    {
        Dictionary<SpecialDealContent, int> result = new Dictionary<SpecialDealContent, int>();

        GetVIPLevelConfig(vipLevel);  // 載入特定VIP等級以下所有UserVIPReward，並比對有沒有遺漏的


        List<SpecialDealContent> vipRewardList = SpecialDealContentList.Where(x => x.DealContentType == SpecialDealContent.ContentType.VIP && x.ContentDealId == vipLevel).ToList();
        if (vipRewardList != null)
        {
            foreach (SpecialDealContent c in vipRewardList)
            {
                // This branch and the furniture branch below exclude each other through the
                // UnlockType test, so each content row is added to the result at most once.
                if (!HasUserUnlockItem((IUnlockableElement)c) && c.UnlockType != "furniture")
                {
                    result.Add(c, 1);
                }

                if (c.UnlockType == "furniture")
                {
                    Furniture dbFurniture = GetFurniture(c.UnlockId);
                    if (dbFurniture != null)
                    {
                        string key = string.Format("{0}_{1}_{2}", c.ContentDealId, c.UnlockType, c.UnlockId);
                        int missingItemCount = c.Quantity - GetUserVIPRewardItemQuantity(c);
                        if (missingItemCount > 0)
                        {
                            result.Add(c, missingItemCount);
                        }
                    }
                }
            }
        }

        return result;
    }
    #endregion

    /// <summary>
    /// Gets the special deal content of the specified unlock type and UnlockID.
    /// </summary>
    public SpecialDealContent GetSpecialDealContent(UnlockTypeEnum unlockType, int id)
    {
        // Matches the id and the unlock type's string form. Returns null when no content row
        // matches.
        var row = SpecialDealContentList.FirstOrDefault(x => x.UnlockId == id && x.UnlockType == UserUnlockItem.GetUnlockType(unlockType));
        return row;
    }

    /// <summary>
    /// 檢查那些已經Unlock的特賣，然後自動補解free item
    /// </summary>
    public void CheckAndUnlockSpecialDealItems()
    {
        // User special deals keyed by SpecialDealId, loaded on first call and kept. A duplicate
        // SpecialDealId makes ToDictionary throw.
        if (_userSpecialDealDict == null)
        {
            _userSpecialDealDict = Connection.Table<UserSpecialDeal>().ToDictionary(x => x.SpecialDealId);
        }

        foreach (var userspecialdeal in _userSpecialDealDict)
        {
            // Only deals bought at least once can grant content.
            if (userspecialdeal.Value.BoughtQty > 0)
            {
                var Contents = GetSpecialDealContent(userspecialdeal.Key);
                if (Contents != null)
                {
                    foreach (var dealcontent in Contents)
                    {
                        if (!HasUserUnlockItem((IUnlockableElement)dealcontent))    // 這一段是為了過渡版本的Unlock item
                        {
                            // The unlock is recorded before the furniture is handed out. On a
                            // later run HasUserUnlockItem is true, so the same content is skipped
                            // and its furniture is not granted a second time.
                            AddUserUnlockItem((IUnlockableElement)dealcontent);
                            if (dealcontent.UnlockType == "furniture")
                            {
                                Furniture dbFurniture = GetFurniture(dealcontent.UnlockId);
                                if (dbFurniture != null)
                                {
                                    // Adds one inventory unit per unit of content Quantity. A
                                    // Quantity of 0 grants nothing but still writes the log line.
                                    for (int i = 0; i < dealcontent.Quantity; i++)
                                    {
                                        IncrementUserFurnitureInventory(dbFurniture.FurnitureId);
                                    }

                                    // Log this free item
                                    AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",",
                                                new string[] { dealcontent.UnlockType, "Succeeded",
                                                dealcontent.Quantity.ToString(),
                                                GetUserFurnitureInventory(dealcontent.UnlockId).Quantity.ToString(),
                                                dealcontent.UnlockId.ToString(),
                                                GetSpecialDeal(userspecialdeal.Value.SpecialDealId).Sku }), true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Checks run in a fixed order, and the first one that decides returns. An unlocked item is
    /// never locked. An item tied to a quest is locked unless that quest exists and is finished or
    /// rewarded, and no later check runs for it. Mystery reward or content items are then locked,
    /// as are items whose quest event is unavailable. Last come the VIP and level checks.
    /// </summary>
    public bool IsLocked(IDressupObject dressupObject)
    {
        //has Sturct3D的新邏輯 
        if (HasUserUnlockItem((IUnlockableElement)dressupObject))
        {
            return false;
        }

        //Quest 上鎖邏輯
        if (dressupObject.GetUnlockQuestId() > 0)
        {
            bool isActive = false;
            OmgQuest questService = GameController.Instance.QuestService.GetQuest((dressupObject.GetUnlockQuestId()));
            // Also locked when the quest service has no quest for the id.
            isActive = !(questService != null && (questService.IsFinished() || questService.IsRewarded()));
            return isActive;
        }
        //quest獎勵上鎖邏輯
        if (GameController.Instance.MysteryService.IsRewardItem(UnlockTypeEnum.Item, dressupObject.GetItemId()) || GameController.Instance.MysteryService.IsMysteryContentItem(dressupObject.GetItemId()))
        {
            return true;
        }

        //如果dressupobject 有QuailEvent時詢問上鎖狀態。quest event上鎖邏輯
        if (dressupObject.GetQuestEventId() > 0 && !GameController.Instance.QuestService.IsQuestEventAvaliable(dressupObject.GetQuestEventId()))
        {
            return true;
        }


        // A minimum VIP level of 0 means no VIP requirement. Minimum 3 with current VIP 2 locks
        // the item.
        bool isLocked = false;
        //除了quest 和 quest event以外的上鎖邏輯
        if (dressupObject.GetMinVipLevel() > 0 && dressupObject.GetMinVipLevel() > CurrentVIPLevelConfig.VipLevel)
        {
            isLocked = true;
        }

        // The level check wins over the VIP result. Unlock level 12 at user level 10 is locked
        // even when VIP allows it.
        return dressupObject.GetUnlockLevel() > UserData.UserLevel ? true : isLocked;
    }

    #region Unlock Item
    public IDictionary<string, UserUnlockItem> UserUnlockItemDict
    {
        get
        {
            // Loaded once and then kept in step by Add and Remove. If no transaction is open, one
            // is opened here so the timestamp writes in the loop are committed together. When
            // several rows share a key, the first one is kept. The threaded pre-init builds this
            // and the unlocked characters at once, so the builds take turns on the connection.
            lock (_UnlockBuildLock)
            {
            if (_userUnlockItemDict == null)
            {
                _userUnlockItemDict = new Dictionary<string, UserUnlockItem>();

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Reset();
                stopwatch.Start();
                // Only a transaction opened here is committed below. An outer transaction is left
                // for its owner to commit.
                bool startedTransaction = !Connection.IsInTransaction;
                if (startedTransaction)
                {
                    Connection.BeginTransaction();
                }

                var lists = Connection.Table<UserUnlockItem>();
                foreach (var userData in lists)
                {
                    // The "UnlockType_UnlockId" key, for example "furniture_12", must be built the
                    // same way in every lookup, add and remove below.
                    string key = string.Format("{0}_{1}", userData.UnlockType, userData.UnlockId);
                    if (!_userUnlockItemDict.ContainsKey(key))
                    {
                        _userUnlockItemDict.Add(key, userData);
                    }

                    // update timestamp if zero
                    if (userData.DressupLastUpdateGameTime == DateTime.MinValue)
                    {
                        userData.UpdateDressupLastUpdateGameTime();
                    }
                    // 一段時間後游戲時間又再變少，可以人手update
                    else if (userData.DressupLastUpdateGameTime > DateTime.UtcNow)
                    {
                        userData.UpdateDressupLastUpdateGameTime();
                    }

                    if (userData.OrderDecorateLastUpdateGameTime == DateTime.MinValue)
                    {
                        userData.UpdateOrderDecorateLastUpdateGameTime();
                    }
                    else if (userData.OrderDecorateLastUpdateGameTime > DateTime.UtcNow)
                    {
                        userData.UpdateOrderDecorateLastUpdateGameTime();
                    }

                }

                // Also checks that the transaction is still open, so Commit is skipped if it has
                // already ended.
                if (startedTransaction && Connection.IsInTransaction)
                {
                    Connection.Commit();
                }

                stopwatch.Stop();
            }
            return _userUnlockItemDict;
            }
        }
    }

    /// <summary>
    /// Null when the element is not unlocked. Otherwise the row is found by the same key used to
    /// check it.
    /// </summary>
    public UserUnlockItem getUserUnlockItemByUnlockId(IDressupObject element)
    {
        if (HasUserUnlockItem((IUnlockableElement)element))
        {
            return getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(element.UnlockType), element.UnlockId);
        }

        return null;
    }

    public UserUnlockItem getUserUnlockItemByUnlockId(string type, int UnlockId)
    {
        string key = string.Format("{0}_{1}", type, UnlockId);
        UserUnlockItem item;
        // TryGetValue does one lookup and returns null when the key is missing.
        if (UserUnlockItemDict.TryGetValue(key, out item))
        {
            return item;
        }

        return null;
    }

    public bool HasUserUnlockItem(IUnlockableElement element)
    {
        // An element with no unlock type counts as not unlocked, and no lookup is done.
        if (element.UnlockType == UnlockTypeEnum.None) return false;
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(element.UnlockType), element.UnlockId);
    }

    public bool HasUserUnlockItem(Furniture furniture)
    {
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Furniture), furniture.FurnitureId);
    }

    public bool HasUserUnlockItem(Wallpaper wallpaper)
    {
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Wallpaper), wallpaper.WallpaperId);
    }

    public bool HasUserUnlockItem(FloorTile floortile)
    {
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.FloorTile), floortile.FloorTileId);
    }

    public bool HasUserUnlockItem(string type, int unlockId)
    {
        string key = string.Format("{0}_{1}", type, unlockId);
        return UserUnlockItemDict.ContainsKey(key);
    }

    /// <summary>
    /// An unknown product id is not designed. Otherwise a product counts as designed if it is
    /// unlocked or has been stocked before.
    /// </summary>
    public bool HasUserDesignedProduct(int productId)
    {
        Product p = GetProduct(productId);
        if (p == null)
        {
            return false;
        }
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(p.UnlockType), p.UnlockId) || HasStockedBefore(productId);
    }

    public void DesignProduct(Product product)
    {
        // TotalItemsDesigned goes up on every call, even when the product was already unlocked and
        // AddUserUnlockItem returns early.
        AddUserUnlockItem(UserUnlockItem.GetUnlockType(product.UnlockType), product.UnlockId);
        UserStatLogger.TotalItemsDesigned += 1;
    }

    public void AddUserUnlockItem(IUnlockableElement element)
    {
        AddUserUnlockItem(UserUnlockItem.GetUnlockType(element.UnlockType), element.UnlockId);
    }

    /// <summary>
    /// Returns false only for a type that maps to None, which writes nothing. Returns true when the
    /// item was already unlocked or has now been created. An existing key is left unchanged, so a
    /// duplicate call does not reset its timestamps.
    /// </summary>
    public bool AddUserUnlockItem(string type, int unlockId)
    {
        if (UserUnlockItem.GetUnlockTypeEnum(type) == UnlockTypeEnum.None) //緊箍咒
        {
            return false;
        }

        string key = string.Format("{0}_{1}", type, unlockId);
        if (UserUnlockItemDict.ContainsKey(key))
        {
            return true;
        }

        UserUnlockItem newItem = new UserUnlockItem
        {
            UnlockType = type,
            UnlockId = unlockId
        };
        // The row must exist before the timestamp updates are applied to it. The cache entry is
        // added last.
        newItem.Create();

        // update timestamp
        newItem.UpdateDressupLastUpdateGameTime();
        newItem.UpdateOrderDecorateLastUpdateGameTime();

        UserUnlockItemDict.Add(key, newItem);
        return true;
    }

    /// <summary>
    /// Deletes the database row first, then the cached entry. A key that is not cached does
    /// nothing.
    /// </summary>
    public void RemoveUserUnlockedItem(string type, int unlockId)
    {
        string key = string.Format("{0}_{1}", type, unlockId);
        if (UserUnlockItemDict.ContainsKey(key))
        {
            UserUnlockItem item = UserUnlockItemDict[key];
            if (item != null) item.Remove();

            UserUnlockItemDict.Remove(key);
        }
    }

    public void AddUserUnlockItem(Furniture furniture)
    {
        AddUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Furniture), furniture.FurnitureId);
    }
    #endregion

    /// <summary>
    /// Gets the unlock item cost.
    /// </summary>
    /// <param name="unlockable">Unlockable.</param>
    /// <param name="isGemItem">Is gem item.</param>
    /// <returns>The unlock item cost.</returns>
    public int GetUnlockItemCost(IDressupObject unlockable, out bool isGemItem)
    {
        if (unlockable is Product)
        {
            Product product = (Product)unlockable;
            isGemItem = true;

            // 200 × levels is integer arithmetic and is then divided by a float. Math.Max keeps
            // the term at 0 once the user reaches the level.
            return HideAssetLevel + Mathf.CeilToInt(200 * Math.Max(0, product.UnlockLevel - UserData.UserLevel) / 60.0f) + product.GemDesignCost;
        }
        else if (unlockable is YouCustomization)
        {
            YouCustomization customObj = (YouCustomization)unlockable;
            if (UserData.UserLevel >= customObj.UnlockLevel)
            {
                isGemItem = (customObj.GemCost > 0);
                // Both coin and gem prices go through getLookItemCost with the current VIP level.
                // Pose and expression prices below use the raw cost instead.
                return (!isGemItem ? getLookItemCost(this.CurrentVIPLevelConfig.VipLevel, customObj.CoinCost) : getLookItemCost(this.CurrentVIPLevelConfig.VipLevel, customObj.GemCost));
            }
            else
            {
                isGemItem = true;
                return HideAssetLevel + Mathf.CeilToInt(200 * Math.Max(0, customObj.UnlockLevel - UserData.UserLevel) / 60.0f) + customObj.GemCost;
            }
        }
        else if (unlockable is ContestRewardItem)
        {
            ContestRewardItem customObj = (ContestRewardItem)unlockable;
            Contest contestObj = GetContest(customObj.ContestId);
            if (contestObj != null)
            {
                // A contest with any gem price is charged in gems; otherwise its coin price is
                // used.
                isGemItem = (contestObj.UnlockGems > 0);
                return (!isGemItem ? contestObj.UnlockCoins : contestObj.UnlockGems);
            }
        }
        else if (unlockable is Pose)
        {
            Pose poseObj = (Pose)unlockable;
            if (UserData.UserLevel >= poseObj.UnlockLevel)
            {
                isGemItem = (poseObj.GemCost > 0);
                return (!isGemItem ? poseObj.CoinCost : poseObj.GemCost);
            }
            else
            {
                isGemItem = true;
                return HideAssetLevel + Mathf.CeilToInt(200 * Math.Max(0, poseObj.UnlockLevel - UserData.UserLevel) / 60.0f) + poseObj.GemCost;
            }
        }
        else if (unlockable is Expression)
        {
            Expression exp = (Expression)unlockable;
            if (UserData.UserLevel >= exp.UnlockLevel)
            {
                isGemItem = (exp.GemCost > 0);
                return (!isGemItem ? exp.CoinCost : exp.GemCost);
            }
            else
            {
                isGemItem = true;
                return HideAssetLevel + Mathf.CeilToInt(200 * Math.Max(0, exp.UnlockLevel - UserData.UserLevel) / 60.0f) + exp.GemCost;
            }
        }

        isGemItem = true;
        return 999;
    }

    public int GetUnlockItemCost(IDecorationElement unlockable, out bool isGemItem)
    {
        isGemItem = true;

        // Always gems. For example, three levels short gives 20 + ceil(600 / 60) = 30, and at or
        // above the level the cost is 20.
        return 20 + Mathf.CeilToInt(200 * Math.Max(0, unlockable.UnlockLevel - UserData.UserLevel) / 60.0f);
    }
    #region UserUnlockCharacter

    /// <summary>
    /// Unlocked characters keyed by UnlockId. The build follows the same pattern as
    /// UserUnlockItemDict and uses the same lock, with the first row kept for a duplicate id.
    /// Unlike that build, no timestamps are repaired here.
    /// </summary>
    public IDictionary<int, UserUnlockCharacter> UserUnlockCharacterDict
    {
        get
        {
            lock (_UnlockBuildLock)
            {
            if (_userUnlockCharacterDict == null)
            {
                _userUnlockCharacterDict = new Dictionary<int, UserUnlockCharacter>();

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Reset();
                stopwatch.Start();
                bool startedTransaction = !Connection.IsInTransaction;
                if (startedTransaction)
                    Connection.BeginTransaction();

                var lists = Connection.Table<UserUnlockCharacter>();
                foreach (var userData in lists)
                {
                    int key = userData.UnlockId;
                    if (!_userUnlockCharacterDict.ContainsKey(key))
                    {
                        _userUnlockCharacterDict.Add(key, userData);
                    }

                }

                if (startedTransaction && Connection.IsInTransaction)
                    Connection.Commit();

                stopwatch.Stop();
            }
            return _userUnlockCharacterDict;
            }
        }
    }

    /// <summary>
    /// Null when the character is not unlocked; otherwise the row is looked up by CharacterId.
    /// </summary>
    public UserUnlockCharacter getUserUnlockCharacterByUnlockId(OurMallGame.Models.DB.Character character)
    {
        if (HasUserUnlockCharacter(character))
        {
            return getUserUnlockCharacterByUnlockId(character.CharacterId);
        }

        return null;
    }

    public UserUnlockCharacter getUserUnlockCharacterByUnlockId(int UnlockId)
    {
        int key = UnlockId;
        UserUnlockCharacter item;
        if (UserUnlockCharacterDict.TryGetValue(key, out item))
        {
            return item;
        }

        return null;
    }

    public bool HasUserUnlockCharacter(OurMallGame.Models.DB.Character character)
    {
        return HasUserUnlockCharacter(character.CharacterId);
    }

    public bool HasUserUnlockCharacter(int unlockId)
    {
        int key = unlockId;
        return UserUnlockCharacterDict.ContainsKey(key);
    }

    public void AddUserUnlockCharacter(OurMallGame.Models.DB.Character character)
    {
        AddUserUnlockCharacter(character.CharacterId);
    }

    /// <summary>
    /// Returns true whether the character was already unlocked or has just been created. Repeating
    /// the call leaves the existing row's state and boutique untouched.
    /// </summary>
    public bool AddUserUnlockCharacter(int unlockId)
    {
        int key = unlockId;
        if (UserUnlockCharacterDict.ContainsKey(key))
        {
            return true;
        }

        UserUnlockCharacter newItem = new UserUnlockCharacter
        {
            UnlockId = unlockId
        };
        // The row is created before the default state 1 and boutique 0 are written, then it is
        // cached.
        newItem.Create();

        // update default state 和boutiqueID
        newItem.UpdateState(1);

        newItem.UpdateBoutiqueId(0);

        UserUnlockCharacterDict.Add(key, newItem);
        return true;
    }

    /// <summary>
    /// Deletes the row and then the cached entry. An id that is not unlocked does nothing.
    /// </summary>
    public void RemoveUserUnlockedCharacter(int unlockId)
    {
        int key = unlockId;
        if (UserUnlockCharacterDict.ContainsKey(key))
        {
            UserUnlockCharacter item = UserUnlockCharacterDict[key];
            if (item != null) item.Remove();
            UserUnlockCharacterDict.Remove(key);
        }
    }

    /// <summary>
    /// The character must already be unlocked. The dictionary indexer is used, so an id that is not
    /// present throws KeyNotFoundException before the null check is reached. The same holds for the
    /// three update methods below.
    /// </summary>
    public void UpdateUnlockedCharacterState(int characterId, int state)
    {
        UserUnlockCharacter item = UserUnlockCharacterDict[characterId];
        if (item != null) item.UpdateState(state);
    }

    public void UpdateUnlockedCharacterBoutiqueId(int characterId, int boutiqueId)
    {
        UserUnlockCharacter item = UserUnlockCharacterDict[characterId];
        if (item != null) item.UpdateBoutiqueId(boutiqueId);
    }

    public void UpdateUnlockedCharacterStateEndDate(int characterId, DateTime stateEndDate)
    {
        UserUnlockCharacter item = UserUnlockCharacterDict[characterId];
        if (item != null) item.UpdateStateEndDate(stateEndDate);
    }

    public void UpdateUnlockedCharacterStateEndDateByDuration(int characterId, float hours)
    {
        UserUnlockCharacter item = UserUnlockCharacterDict[characterId];
        // The end date is local time plus the given hours, so 1.5 sets it 90 minutes from now.
        // Unlock item timestamps are compared with UtcNow instead.
        if (item != null) item.UpdateStateEndDate(DateTime.Now.AddHours((double)hours));
    }

    #endregion

    private ITableQuery<QuickSell> GetQuickSellTable()
    {
        return Connection.Table<QuickSell>();
    }

    /// <summary>
    /// A copy of the quick-sell table made on first access. Later changes to the table are not
    /// seen.
    /// </summary>
    public IList<QuickSell> QuickSellList
    {
        get
        {
            if (_QuickSellList == null)
            {
                _QuickSellList = new List<QuickSell>(GetQuickSellTable());
            }
            return _QuickSellList;
        }
    }

    /// <summary>
    /// Returns the gem price of the first row in list order whose EstimateSecondsLeft is greater
    /// than remainingSeconds. With rows (60 s, 1 gem) and (300 s, 3 gems), 120 s costs 3. Rows must
    /// be in ascending EstimateSecondsLeft for the smallest bracket to win. If no row matches, the
    /// price is 999.
    /// </summary>
    public int GetQuickSellCost(int remainingSeconds)
    {
        foreach (QuickSell row in QuickSellList)
        {
            if (remainingSeconds < row.EstimateSecondsLeft)
            {
                return row.RequiredGem;
            }
        }

        return 999;
    }

    #region MannequinSetting
    private ITableQuery<MannequinSetting> GetMannequinSettingTable()
    {
        return Connection.Table<MannequinSetting>();
    }

    public List<MannequinSetting> GetMannequinSettingList(int furnitureId)
    {
        // Every setting row for one furniture id; the list is empty when none exist.
        return GetMannequinSettingTable().Where(x => x.FurnitureId == furnitureId).ToList();
    }
    #endregion

    #region UserMannequinPose
    /// <summary>
    /// Makes the stored outfit of one mannequin match newOutfit by applying only the difference.
    /// For example, saved items {1, 2} and new items {2, 3} create 3, remove 1 and leave 2 alone.
    /// All writes run in a single transaction. newOutfit is enumerated more than once, so it must
    /// give the same items each time.
    /// </summary>
    public void SaveUserMannequinWornItems(UserFurniture userFurniture, IEnumerable<Item> newOutfit)
    {
        var query = GetUserMannequinWornItemTable().Where(x => x.UserFurnitureId == userFurniture.UserFurnitureId);
        var currentSavedOutfit = query.ToArray(); // escape from r/o exception
        // Both arrays are computed from the snapshot taken before any write, so rows created
        // inside the transaction do not change which rows are removed.
        var removeItems = currentSavedOutfit.Where(i => !newOutfit.Any(t => i.ItemId == t.ItemId)).ToArray();
        Connection.RunInTransaction(() =>
        {
            foreach (Item item in newOutfit)
            {
                if (currentSavedOutfit.Any(x => x.ItemId == item.ItemId))
                {
                    continue;
                }

                UserMannequinWornItem userMannequinWornItem = new UserMannequinWornItem();
                userMannequinWornItem.UserFurnitureId = userFurniture.UserFurnitureId;
                userMannequinWornItem.ItemId = item.ItemId;
                userMannequinWornItem.Create();
            }

            foreach (UserMannequinWornItem wornItem in removeItems)
            {
                wornItem.Remove();
            }
        });
    }


    private ITableQuery<UserMannequinWornItem> GetUserMannequinWornItemTable()
    {
        return Connection.Table<UserMannequinWornItem>();
    }
    #endregion
}
