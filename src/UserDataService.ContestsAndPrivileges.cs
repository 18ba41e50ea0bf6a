/*
 * Serves lookups over the game's SQLite tables and applies VIP percentage modifiers to prices,
 * rewards and timers, and drives the per-frame game clock. Several tables are read once into
 * private cached lists or dictionaries on first access and are then answered from memory, while
 * other queries go to the database on every call. GameTick is the heartbeat: each call stores the
 * current game time, then decides from that time whether to spawn a customer, run an online sale,
 * send an early-game statistic, refresh booster countdowns and check deals. Booster end times are
 * stored as absolute game times, so the countdowns shown are derived from GameTime on each tick.
 */
using Cirrious.CrossCore;
using EvdaFen;
using EvdaFen.Data;
using EvdaFen.IO;
using OurMallGame;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

using UnityExtensions;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
    #region UserFloorTileInventory
    public UserFloorTileInventory GetUserFloorTileInventory(int floorTileId)
    {
        // If no row exists for the tile, a zero-quantity record is built, Create is called on it,
        // and it is added to the cached list, so later calls find the same object instead of
        // building another.
        var o = UserFloorTileInventoryList.FirstOrDefault(x => x.FloorTileId == floorTileId);
        if (o == null)
        {
            o = new UserFloorTileInventory() { FloorTileId = floorTileId, Quantity = 0 };
            o.Create();
            UserFloorTileInventoryList.Add(o);
        }
        return o;
    }

    ITableQuery<UserFloorTileInventory> GetUserFloorTileInventoryTable()
    {
        return Connection.Table<UserFloorTileInventory>();
    }

    private IList<UserFloorTileInventory> UserFloorTileInventoryList
    {
        get
        {
            if (_userFloorTileInventoryList == null)
            {
                // The table is copied into memory on first access only; none of the members here
                // reload it afterwards.
                _userFloorTileInventoryList = new List<UserFloorTileInventory>(GetUserFloorTileInventoryTable());
            }
            return _userFloorTileInventoryList;
        }
    }
    #endregion

    #region FurnitureType
    public FurnitureType GetFurnitureType(int furnitureTypeId)
    {
        // Returns null when no type has this id, so callers must handle a missing type.
        return FurnitureTypeList.FirstOrDefault(x => x.FurnitureTypeId == furnitureTypeId);
    }

    public ITableQuery<FurnitureType> GetFurnitureTypeTable()
    {
        return Connection.Table<FurnitureType>();
    }

    public IList<FurnitureType> FurnitureTypeList
    {
        get
        {
            if (_furnitureTypeList == null)
            {
                // Filled once on first read and then reused for every later lookup.
                _furnitureTypeList = (GetFurnitureTypeTable()).ToList();
            }
            return _furnitureTypeList;
        }
    }
    #endregion

    #region Furniture
    public int FurnitureMinLevel(int unlockQuestId, int furnitureTypeId)
    {
        // Queries the database on every call instead of using a cache, returning the lowest
        // UnlockLevel among rows matching both the quest and the type.
        return Connection.Table<Furniture>().Where(x => x.UnlockQuestId == unlockQuestId && x.FurnitureTypeId == furnitureTypeId).Min(x => x.UnlockLevel);
    }
    #endregion

    #region Contest
    public ITableQuery<Contest> GetContestTable()
    {
        return Connection.Table<Contest>();
    }

    public ITableQuery<UserContest> GetUserContestTable()
    {
        return Connection.Table<UserContest>();
    }

    public List<Contest> GetContestbyQuery(string query)
    {
        return Connection.Query<Contest>(query);
    }

    public Contest GetContest(int contestId)
    {
        // Each call goes to the database; returns null when no contest has this id.
        return GetContestTable().Where(x => x.ContestId == contestId).FirstOrDefault();
    }
    #endregion

    #region Privilege
    /// <summary>
    /// check if the product is in a slot of the current boutique
    /// </summary>
    public bool HasProductInSlot(int productId)
    {


        // A slot matches only if it holds the product and its slot record belongs to the boutique
        // currently selected on the game controller.
        return UserSlotList.Count(x => x.ProductId == productId && GetSlot(x.SlotId).BoutiqueId == GameController.Instance.CurrentBoutiqueId) > 0;
    }

    /// <summary>
    /// check the vip level of reward 
    /// </summary>
    public bool IsVIPLevelReached(VIPLevelConfig config)
    {
        // Returns true only when the config's level is strictly above the current VIP level, so an
        // equal level gives false.
        return config.VipLevel > CurrentVIPLevelConfig.VipLevel;
    }
    #endregion

    #region VIP Privilege
    public int getVipOrderTime(int vipLevel, int originTime)
    {
        // The VIP percentage shortens the time. Example: 300 seconds at FasterOrderTime 10 gives
        // 300 × 0.9 = 270; midpoints round away from zero, so 22.5 becomes 23.
        var result = (int)Math.Round(originTime * ((100 - GetVIPLevelConfig(vipLevel).FasterOrderTime) / 100f), 0, MidpointRounding.AwayFromZero);
        bool isAbEnabled = GameController.Instance.ABTestService.IsABTestEnable(ABTestGroup.NUXFirstOrderTime);
        string userGroup = GameController.Instance.ABTestService.GetUserTestGroup(ABTestGroup.NUXFirstOrderTime);
        // For a first launch in A/B group "B" of this test, within the first 120 seconds of game
        // time, the VIP result is replaced by 5 and firstOrderDone is set.
        if (isAbEnabled && userGroup == "B" && GameController.Instance.MainMenuViewModel.isFirstLaunch && GameTime <= 2 * 60)
        {
            result = 5;
            this.firstOrderDone = true;
        }
        return result;
    }

    public int getVipIapBonus(int vipLevel, int originGem)
    {
        // The VIP percentage is added as a bonus. Example: 100 gems with IAPCurrencyBought 20
        // gives 100 × 1.2 = 120.
        var result = (int)Math.Round(originGem * ((100 + GetVIPLevelConfig(vipLevel).IAPCurrencyBought) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;
    }

    public int getDesignCost(int vipLevel, int originCost)
    {
        var result = (int)Math.Round(originCost * ((100 - GetVIPLevelConfig(vipLevel).DesignPrice) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;
    }

    public int getLookItemCost(int vipLevel, int originCost)
    {
        var result = (int)Math.Round(originCost * ((100 - GetVIPLevelConfig(vipLevel).LookItemPrices) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;
    }

    public int cleaupCoinsBonus(int vipLevel, int originBonus)
    {
        var result = (int)Math.Round(originBonus * ((100 + GetVIPLevelConfig(vipLevel).CleanupBonus) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;
    }

    public float getVipAssistTime(int vipLevel, float originTime)
    {
        // Unlike its neighbours this keeps a float and does no rounding, so 10 seconds at
        // FasterAssist 25 returns 7.5.
        var result = (float)(originTime * ((100 - GetVIPLevelConfig(vipLevel).FasterAssist) / 100f));
        return result;
    }

    public int getVipAssistCap(int vipLevel, int originCap)
    {
        var result = (int)Math.Round(originCap * ((100 + GetVIPLevelConfig(vipLevel).MoreAssist) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;
    }

    public int assistCoinsBonus(OmgCharacter c)
    {
        // The base reward grows with user level in float arithmetic: at level 30 it is 10 + 80 ×
        // 30 / 60 = 50 before the character's factors scale it.
        float earlyCoin = 10;
        float lateCoin = 80;
        int result;
        if (c.AssistTask)
        {
            // When AssistTask is set the random value is multiplied by 0f, so this rounds to 0 and
            // the method falls through to return 1.
            result = (int)Math.Round(0f * UnityEngine.Random.Range(0f, c.AssistMode.OccasionRewardfactor * c.RewardFactor * ((earlyCoin + lateCoin * UserData.UserLevel / 60))), 0, MidpointRounding.AwayFromZero);
        }
        else
        {
            // The int 0 converts to float, so Unity's float overload is used and the result is a
            // random value between 0 and the scaled maximum, inclusive, before rounding.
            result = (int)Math.Round(UnityEngine.Random.Range(0, c.AssistMode.OccasionRewardfactor * c.RewardFactor * ((earlyCoin + lateCoin * UserData.UserLevel / 60))), 0, MidpointRounding.AwayFromZero);
        }
        // A result of 0 or less is raised to 1, so each assist gives at least one coin.
        if (result > 0)
        {
            return result;
        }
        else
        {
            return 1;
        }
    }

    public int assistGemBonus(OmgCharacter c)
    {
        float earlyGem = 0.3f;
        float lateGem = 1.2f;
        // At level 60 the cap before factors is 0.3 + 1.2 = 1.5, so with both factors at 1 the
        // rounded draw is 0, 1 or 2, and 0 is then raised to 1.
        var result = (int)Math.Round(UnityEngine.Random.Range(0, c.AssistMode.OccasionRewardfactor * c.RewardFactor * ((earlyGem + lateGem * UserData.UserLevel / 60))), 0, MidpointRounding.AwayFromZero);
        if (result > 0)
        {
            return result;
        }
        else
        {
            return 1;
        }
    }

    public int assistXPBonus(OmgCharacter c)
    {
        float earlyXP = 2;
        float lateXP = 10;
        // Same scheme as the coin and gem bonuses: a random draw up to the level-scaled base times
        // both character factors, rounded away from zero.
        var result = (int)Math.Round(UnityEngine.Random.Range(0, c.AssistMode.OccasionRewardfactor * c.RewardFactor * ((earlyXP + lateXP * UserData.UserLevel / 60))), 0, MidpointRounding.AwayFromZero);
        if (result > 0)
        {
            return result;
        }
        else
        {
            return 1;
        }
    }

    public int assistTicketBonus(OmgCharacter c)
    {
        float earlyTicket = 0.2f;
        float lateTicket = 0.3f;
        // Unlike the other assist rewards this one ignores the assist mode's OccasionRewardfactor
        // and scales by the character's RewardFactor alone.
        var result = (int)Math.Round(UnityEngine.Random.Range(0, c.RewardFactor * ((earlyTicket + lateTicket * UserData.UserLevel / 60))), 0, MidpointRounding.AwayFromZero);
        if (result > 0)
        {
            return result;
        }
        else
        {
            return 1;
        }
    }


    public int soldBonus(int vipLevel, int originBonus)
    {
        // Adds SoldBonus as a percentage of the original amount, rounded away from zero.
        var result = (int)Math.Round(originBonus * ((100 + GetVIPLevelConfig(vipLevel).SoldBonus) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;
    }

    public int getTileWallPrice(int vipLevel, int originCost)
    {
        var result = (int)Math.Round(originCost * ((100 - GetVIPLevelConfig(vipLevel).TileWallPrices) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;
    }

    public int getVipFurniturePrice(int vipLevel, int originCost)
    {
        var result = (int)Math.Round(originCost * ((100 - GetVIPLevelConfig(vipLevel).FurniturePrices) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;

    }

    public int getVipQuestXP(int vipLevel, int originQuestXP)
    {
        var result = (int)Math.Round(originQuestXP * ((100 + GetVIPLevelConfig(vipLevel).QuestReward_XP) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;
    }

    public int getVipUpgradeCapacityCost(int vipLevel, int originCost)
    {
        // Subtracts the VIP discount percentage from the cost; a discount of 100 would make the
        // cost 0.
        var result = (int)Math.Round(originCost * ((100 - GetVIPLevelConfig(vipLevel).RackTableCapacityPrices) / 100f), 0, MidpointRounding.AwayFromZero);
        return result;
    }


    #endregion

    #region UserConfig
    public ITableQuery<UserConfig> GetUserConfigTable()
    {
        // Without an open connection this returns null, and both config helpers below treat that
        // as having nothing to read or write.
        if (Connection != null)
        {
            return Connection.Table<UserConfig>();
        }
        else
        {
            return null;
        }
    }

    public string GetUserConfigValue(string key)
    {
        // An unknown key or a missing connection yields an empty string, so callers cannot tell an
        // unset key from one stored as empty.
        string result = string.Empty;
        var table = GetUserConfigTable();
        if (table == null)
        {
            return string.Empty;
        }
        var c = table.FirstOrDefault(x => x.Key == key);
        if (c != null)
        {
            result = c.Value;
        }
        return result;
    }

    public void SetUserConfig(string key, string value)
    {
        var table = GetUserConfigTable();
        if (table == null)
        {
            return;
        }

        // A missing key gets a new record carrying that key; Save is then called on the new or
        // existing record with the new value.
        var c = table.FirstOrDefault(x => x.Key == key);
        if (c == null)
        {
            c = new UserConfig();
            c.Key = key;
        }

        c.Value = value;
        c.Save();
    }
    #endregion
    #region expand boutique

    ITableQuery<ExpandBoutique> GetExpandBoutiqueTable()
    {
        return Connection.Table<ExpandBoutique>();
    }


    public IDictionary<int, ExpandBoutique> ExpandBoutiqueList
    {
        get
        {
            if (_ExpandBoutiqueList == null)
            {
                // The load is wrapped in a profiler scope, so its cost appears under this label.
                using (new UnityAutoProfiler("BD-Expand boutique list"))
                {
                    // Keys by ExpandBoutiqueId; ToDictionary throws if two rows share an id.
                    _ExpandBoutiqueList = GetExpandBoutiqueTable().ToDictionary(x => x.ExpandBoutiqueId);
                }
            }
            return _ExpandBoutiqueList;
        }
    }

    public List<ExpandBoutique> GetExpandBoutiqueByBoutiqueId(int boutiqueId)
    {
        // Ordering by BoutiqueLevel puts the highest level last, which the next and max level
        // helpers rely on.
        return ExpandBoutiqueList.Select(x => x.Value).Where(x => x.BoutiqueId == boutiqueId).OrderBy(x => x.BoutiqueLevel).ToList();
    }

    public ExpandBoutique GetExpandBoutique(int boutiqueId, int boutiqueLevel)
    {
        // With no match FirstOrDefault yields a default pair whose Value is null, so either branch
        // returns null in that case.
        var ret = ExpandBoutiqueList.Where(x => x.Value.BoutiqueId == boutiqueId && x.Value.BoutiqueLevel == boutiqueLevel).FirstOrDefault();
        if (!ret.IsTNull())
        {
            return ret.Value;
        }

        return null;
    }

    public bool HasNextExpandBoutiqueLevel(int boutiqueId)
    {
        // The user's boutique record is used only when expansion rows exist, and then it must not
        // be null.
        var playerBoutique = GetUserBoutiqueByBoutiqueId(boutiqueId);
        var expandBoutiqueList = GetExpandBoutiqueByBoutiqueId(boutiqueId);
        if (expandBoutiqueList == null || expandBoutiqueList.Count == 0)
        {
            return false;
        }

        // Any level other than the highest expansion level returns true, so a player below the top
        // level has a next level.
        if (expandBoutiqueList.Last().BoutiqueLevel == playerBoutique.BoutiqueLevel)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public ExpandBoutique GetNextLevelBoutiqueByBoutiqueId(int boutiqueId)
    {
        ExpandBoutique nboutique = null;
        if (HasNextExpandBoutiqueLevel(boutiqueId))
        {
            var ub = GetUserBoutiqueByBoutiqueId(boutiqueId);
            var buList = GetExpandBoutiqueByBoutiqueId(boutiqueId);
            // Looks for exactly the player's level plus one; a gap in configured levels gives null
            // even though a higher level exists.
            nboutique = buList.Where(x => x.BoutiqueLevel == ub.BoutiqueLevel + 1).FirstOrDefault();
        }
        return nboutique;
    }

    public ExpandBoutique GetMaxLevelBoutiqueByBoutiqueId(int boutiqueId)
    {
        ExpandBoutique nboutique = null;
        var buList = GetExpandBoutiqueByBoutiqueId(boutiqueId);
        // Null when the boutique has no expansion rows.
        nboutique = buList.LastOrDefault();
        return nboutique;
    }

    public bool HasExpandBoutiqueUnlocked(ExpandBoutique eb)
    {
        if (eb == null)
        {
            return false;
        }
        // Reaching the unlock level exactly counts as unlocked.
        if (UserData.UserLevel >= eb.UnlockLevel)
        {
            return true;
        }
        else
        {
            return false;
        }

    }


    #endregion
    public int GetCountryCodeBundleLevel(string countryCode)
    {
        // Countries with no row fall back to HideAssetLevel.
        int result = HideAssetLevel;
        var currency = Connection.Table<CountryBundleLevel>().Where(x => x.CountryCode == countryCode).FirstOrDefault();
        if (currency != null)
        {
            result = currency.BundleLevelAhead;
        }
        return result;

    }

    #region Time
    public float GameTime { get; private set; }

    private float _getSpawnInterval()
    {
        float cpm = GetLevelConfig(UserData.UserLevel).CustomersPerMinute;
        // Seconds between customers from the level's per-minute rate: 4 per minute gives 15
        // seconds; a rate of 0 gives positive infinity, so no spawn is due again after the last
        // one.
        return 60f / cpm;
    }

    public float GetOnlineSellTimeInterval()
    {
        return 180;
    }

    public bool IsInitedGameTime { get; private set; }
    public void GameTick(float currentGameTime)
    {
        // The flag is read before it is set, so on the first tick isInited is false and the online
        // sale below only records its start time.
        var isInited = IsInitedGameTime;
        GameTime = currentGameTime;
        if (!isInited)
        {
            GameController.Instance.Log("Inited GameTime: " + GameTime);
            IsInitedGameTime = true;
        }

        if (!IsSpawningCustomer)
        {
            // The first tick spawns at once because no spawn time exists yet; after that the
            // interval plus the controller's extra timer must pass.
            if (!LastCustomerSpawnTime.HasValue || (GameTime - LastCustomerSpawnTime.Value) >= _getSpawnInterval() + GameController.Instance.SpwanCustomerExtraTimer)
            {
                // The flag stays set while AddCustomer runs, so a tick reached from inside that
                // call skips spawning.
                IsSpawningCustomer = true;
                GameController.Instance.AddCustomer();
                LastCustomerSpawnTime = GameTime;
                IsSpawningCustomer = false;
            }
        }

        // Every 180 seconds of game time an online sale is due; the full interval is passed so the
        // sale covers the elapsed period.
        if (!LastOnlineSellTime.HasValue || ((GameTime - LastOnlineSellTime.Value) >= GetOnlineSellTimeInterval()))
        {
            LastOnlineSellTime = GameTime;
            if (isInited)
            {
                GameController.Instance.FurnitureService.OnlineRemoveAsset(GetOnlineSellTimeInterval());
            }
        }

        var nuxTimeKey = 20 * 60;
        var sendInterval = 60;
        // Statistics are sent only within the first 1200 seconds of game time, at most once per 60
        // seconds.
        if (GameTime <= nuxTimeKey)
        {
            if (!LastNUXStatSendTime.HasValue || (GameTime - LastNUXStatSendTime.Value) >= sendInterval)
            {
                LastNUXStatSendTime = GameTime;
                // Counts whole 60-second intervals: at GameTime 185 this is 3, giving the event
                // name suffix 3.
                int secondsPlayed = (int)(GameTime / sendInterval);
                TenjinService.SendEvent("NUXStilalive_" + secondsPlayed, 1);
                Mvx.Resolve<StatisticsService>().LogNUXStillAlive(secondsPlayed);
            }
        }

        // Runs after GameTime is updated so countdowns use this tick's time.
        UpdateBoosterTimer();
        GameController.Instance.SpecialDealService.CheckDealStatus();

    }
    #endregion
    #region RewardedVideo
    public bool RewardedVideoAvailble
    {
        get
        {
            return _RewardedVideoAvailble;
        }
        set
        {
            _RewardedVideoAvailble = value;
            // The setter raises the change even when the value is unchanged, unlike the booster
            // setters.
            this.RaisePropertyChanged("RewardedVideoAvailble", PropertyChanged);
        }
    }

    public int GlobalVideoLimitToday
    {
        get
        {
            // -1 marks the value as not yet read, so preferences are read on first access only; a
            // stored -1 would be read again on every get.
            if (_GlobalVideoLimitToday == -1)
            {
                _GlobalVideoLimitToday = Preferences.Instance.GetInt("GlobalVideoLimitTody");
            }
            return _GlobalVideoLimitToday;
        }
        set
        {
            _GlobalVideoLimitToday = value;
            // Each set writes the preference and saves at once.
            Preferences.Instance.SetInt("GlobalVideoLimitTody", value);
            Preferences.Instance.Save();
        }
    }

    public int GlobalVideoAdCustomerCount
    {
        get
        {
            if (_GlobalVideoAdCustomerCount == -1)
            {
                _GlobalVideoAdCustomerCount = Preferences.Instance.GetInt("GlobalVideoAdCustomerCount");
            }
            return _GlobalVideoAdCustomerCount;
        }
        set
        {
            _GlobalVideoAdCustomerCount = value;
            Preferences.Instance.SetInt("GlobalVideoAdCustomerCount", value);
            Preferences.Instance.Save();
        }
    }
    #endregion

    /// <summary>
    /// Returns -1 when no slideshow has this code.
    /// </summary>
    public int GetSlideShowIdByCode(string code)
    {
        int result = -1;
        var currency = _Connection.Table<Slideshow>().Where(x => x.Code == code).FirstOrDefault();
        if (currency != null)
        {
            result = currency.SlideshowId;
        }
        return result;
    }

    #region Boosters
    public int SoldOutBoosterRemainTime
    {
        get { return _SoldOutBoosterRemainTime; }
        set
        {
            // Unchanged values return early, so no change event is raised once a countdown stays
            // at 0.
            if (_SoldOutBoosterRemainTime == value)
            {
                return;
            }

            _SoldOutBoosterRemainTime = value;
            this.RaisePropertyChanged("SoldOutBoosterRemainTime", PropertyChanged);
        }
    }

    public int TipsBoosterRemainTime
    {
        get { return _TipsBoosterRemainTime; }
        set
        {
            if (_TipsBoosterRemainTime == value)
            {
                return;
            }

            _TipsBoosterRemainTime = value;
            this.RaisePropertyChanged("TipsBoosterRemainTime", PropertyChanged);
        }
    }

    public float TipsBoosterTime
    {
        get
        {
            // The booster end is an absolute game time persisted through the user config service
            // and read lazily on first access.
            if (_TipsBoosterTime == -1f)
            {
                _TipsBoosterTime = UserConfigService.Instance.GetFloat(UserConfigKey.TipsBoosterTime);
            }
            return _TipsBoosterTime;
        }
        set
        {
            _TipsBoosterTime = value;
            UserConfigService.Instance.SetFloat(UserConfigKey.TipsBoosterTime, value);
        }
    }

    public float SoldOutBoosterTime
    {
        get
        {
            if (_SoldOutBoosterTime == -1f)
            {
                _SoldOutBoosterTime = UserConfigService.Instance.GetFloat(UserConfigKey.SoldOutBoosterTime);
            }
            return _SoldOutBoosterTime;
        }
        set
        {
            _SoldOutBoosterTime = value;
            UserConfigService.Instance.SetFloat(UserConfigKey.SoldOutBoosterTime, value);
        }
    }

    public float UnuseSoldOutBoosterTime
    {
        get
        {
            if (_UnuseSoldOutBoosterTime == -1f)
            {
                _UnuseSoldOutBoosterTime = UserConfigService.Instance.GetFloat(UserConfigKey.UnuseSoldOutBoosterTime);
            }
            return _UnuseSoldOutBoosterTime;
        }
        set
        {
            _UnuseSoldOutBoosterTime = value;
            UserConfigService.Instance.SetFloat(UserConfigKey.UnuseSoldOutBoosterTime, value);
        }
    }

    public void UpdateBoosterTimer()
    {
        // Remaining seconds are the end time minus now, truncated to int and clamped at 0: end 130
        // at GameTime 100.6 gives 29.
        TipsBoosterRemainTime = Math.Max(0, (int)(TipsBoosterTime - GameTime));
        SoldOutBoosterRemainTime = Math.Max(0, (int)(SoldOutBoosterTime - GameTime));
    }

    public void AddTipsBoosterTime(float time)
    {
        // An expired booster restarts from now, otherwise time is added to the running end. At
        // GameTime 100, end 130 plus 60 gives 190; end 50 plus 60 gives 160.
        if (TipsBoosterTime <= GameTime)
        {
            TipsBoosterTime = GameTime + time;
        }
        else
        {
            TipsBoosterTime += time;
        }
    }

    public void AddSoldOutBoosterTime(float time)
    {
        if (SoldOutBoosterTime <= GameTime)
        {
            SoldOutBoosterTime = GameTime + time;
        }
        else
        {
            SoldOutBoosterTime += time;
        }

        // Accumulates every added sold-out booster time, separately from the end time above.
        UnuseSoldOutBoosterTime += time;
    }

    #endregion

    public void SaveGameTime()
    {
        UserData.GameTime = GameTime;
        // The sign-out moment is stored in UTC together with the game clock, then both are saved.
        UserData.SignOutTime = UnbiasedTime.Instance.Now(true).ToUniversalTime();
        UserData.Save();
    }

    public void OfflineGameCalculations(float time, float offlineSeconds)
    {

        // GameTime is set before slots are updated so their state is computed against the restored
        // time.
        GameTime = time;

        float currentOfflineSeconds = UserConfigService.Instance.GetFloat(UserConfigKey.user_boutique_offline);
        // Offline seconds are added to the stored running total rather than replacing it.
        UserConfigService.Instance.SetFloat(UserConfigKey.user_boutique_offline, currentOfflineSeconds + offlineSeconds);

        // Iterates over an array copy, so UpdateSlotState can change the list without breaking the
        // loop.
        foreach (var item in UserSlotList.ToArray())
        {
            UpdateSlotState(item);
        }
    }

    #region Slides
    public List<Slide> GetSlideListBySlideshowId(int sid)
    {
        // Each slideshow's slides are queried once and then served from the dictionary.
        if (!_slideShowDictionary.ContainsKey(sid))
        {
            _slideShowDictionary[sid] = GetSlideFromDBBySlideshowId(sid);
        }
        return _slideShowDictionary[sid];
    }

    private List<Slide> GetSlideFromDBBySlideshowId(int sid)
    {
        // The id is an int formatted into the SQL, and slides come back in ascending order of
        // their order column.
        string query = string.Format("SELECT * FROM slide WHERE slideshow_id = {0} ORDER BY `order` ASC", sid);
        return Connection.Query<Slide>(query);
    }

    /// <summary>
    /// Needed for recommeded boutique NUX where the slide is a json of the boutique
    /// </summary>
    /// <param name="sid">Has to be negative</param>
    /// <param name="l">the slide list</param>
    public void AddSlideListForCrossPromo(int sid, List<Slide> l)
    {
        // Lists with other ids are ignored without notice; a stored list is returned by
        // GetSlideListBySlideshowId without touching the database.
        if (sid < 0)
        {
            _slideShowDictionary[sid] = l;
        }
    }
    #endregion

    public ITableQuery<Quest> GetQuestTable()
    {
        return Connection.Table<Quest>();
    }
}
