using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using EvdaFen;
using EvdaFen.Diagnostics;
using EvdaFen.Loader;
using EvdaFen.Services.Chartboost;
using EvdaFen.Threading;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;

/// <summary>
/// The scene's controller: it starts the app when the scene starts, holds the game's services
/// and main view models once the game is entered, runs the game tick, and carries the switches
/// the remote configuration and the developer panels set.
/// </summary>
public partial class GameController : MonoBehaviour
{
    #region Services and view models

    public UserDataService UserDataService;
    public MainMenuViewModel MainMenuViewModel;
    public SlotPanelViewModel SlotPanel;

    public StatusBarViewModel StatusBarViewModel
    {
        get { return MainMenuViewModel != null ? MainMenuViewModel.StatusBar : null; }
    }

    public OmgBundleUpdateService OmgBundleUpdateService;
    public CharacterService CharacterService;
    public FurnitureService FurnitureService;
    public WallpaperService WallpaperService;
    public FloorTileService FloorTileService;
    public QuestService QuestService;
    public ContestService ContestService;
    public ContestRequirementService ContestRequirementService;
    public QueuePopupService QueuePopupService;
    public MysteryService MysteryService;
    public SpecialDealService SpecialDealService;
    // The remote configuration sets the A/B groups up before the game is entered.
    public ABTestService ABTestService = new ABTestService();
    public OmgGooglePlayGameServices OmgGooglePlayGameServices;

    // Scene objects
    public SoundService SoundService;
    public CloseUpCameraService CloseUpCameraService;
    public AssetEfaService AssetEfaService;
    public OrthographicCameraSetup OrthographicCameraSetup;
    public ScreenCapturer ScreenCapturer;
    public OthographicScreenCapturer OthographicScreenCapturer;
    public Camera DialogCamera;
    public Transform SnowEffect;
    public CharacterInfoView CurrentCharacterInfoView;

    #endregion

    #region Switches the remote configuration sets

    public bool IsBundleDownloadLevelABTest;
    public int BundleDownloadABTestLevel;
    public bool EnableContestWinnerItem;
    public bool EnableContestWinnerName;
    public string FurnitureDownloadPath;
    public bool Is2018XmasEnabled;
    public bool Is2018XmasClearBoutiqueEnabled;
    public float SpwanCustomerExtraTimer;
    public bool UseCustomerSpawnLimit;
    public int CustomerSpawnLimit;
    public bool TextureQualityControl;
    public bool DailySpecialFeature;
    public bool EableVideoAdByRemote;
    public bool EnableVideoAdDialog;
    public bool IsMaintain;
    public string SocialMsg;
    public bool IsSocialFeatureEnabled;

    /// <summary>Contests (challenges) are a social feature: they pause while the social servers are under maintenance.</summary>
    public bool IsChallengeMaintain
    {
        get { return IsMaintain; }
    }

    /// <summary>How many levels above the player's the level bundles are fetched ahead.</summary>
    public int BundleDownloadLevel
    {
        get { return IsBundleDownloadLevelABTest ? BundleDownloadABTestLevel : DefaultBundleDownloadLevel; }
    }

    #endregion

    #region The scene's settings

    // Set on the scene object; none of them is given anywhere else, so they start plain.
    public int DefaultBundleDownloadLevel;
    public bool ExpandBoutiqueFeature;
    public int Boutique2018XmasId;
    public bool EnableOlympic;
    public bool EnableTenjin;
    public bool PreserveEfa;
    // No cap unless one is set: above it a session counts as a cheat session.
    public int MaxGemAmount = int.MaxValue;
    public bool ShowAllDealEarlyForReview;
    public int[] UnlockEarlyDealIds = new int[0];
    public float TipsTimePeriodN;
    public float SellFasterTimePeriodN;
    public bool IsMysteryLocked;
    public bool IsDailySpecialLocked;
    public bool CanTryGoogleLogin;
    public bool CanAutoShowMysteryPenal;
    public int AutoShowMysteryPenalCount;
    public int DialogLightMode;

    // Rewarded-video shoppers
    public bool EnableVideoAdFeature;
    public int VideoRequestLevel;
    public int VideoRequestCountLimit;
    public float VideoAdRequestSecondCount;
    public int VideoRequestGemReward;
    public int GlobalVideoLimitFreeMin;
    public int GlobalVideoLimitFreeMax;
    public int GlobalVideoLimitPayerMin;
    public int GlobalVideoLimitPayerMax;
    public int VideoRequestOpenDialogId;
    public int VideoRequestCloseDialogId;
    public string VideoAdOpeningDialogKey;
    public string VideoAdClosingDialogKey;
    public bool IsSpawningVideoAdCustomer;
    public float LastSpawnVideoAdCustomerGameTime;
    public RewardAdsMode CurrentRewardAdsMode;
    public Action PlayVideoAdAction;
    public Action AfterPlayVideoAdAction;

    public enum RewardAdsMode
    {
        None,
        CustomerVideoAd,
    }

    public bool CanSpawnVideoAdCustomer
    {
        get
        {
            return EnableVideoAdFeature && EableVideoAdByRemote && !IsSpawningVideoAdCustomer &&
                UserDataService != null && UserDataService.UserData.UserLevel >= VideoRequestLevel &&
                UserDataService.GlobalVideoAdCustomerCount > 0 &&
                EvdaFen.GameTime.Time - LastSpawnVideoAdCustomerGameTime >= VideoAdRequestSecondCount;
        }
    }

    #endregion

    #region State the views and developer panels set

    public bool IsEnteredGame;
    public bool IsIapPanelShowing;
    public bool IsCollectCurrencyPanelShowing;
    public bool IsSettingPanelShowing;
    public bool IsMysteryPanelShowing;
    public bool IsVipLevelupShowing;
    public bool IsOrderTabOpen;
    public bool IsDecorateTabOpen;
    public bool IsDressupTabOpen;
    public bool CanClickToClose = true;
    public bool switchingMap;
    public bool IsLockedCamera;
    public bool IsConfirmedCheat;
    public bool IsFPSGraphShown;
    public bool IsSceneUIShown = true;
    public int CheatOccasionId;
    public int CheatUnlockQuestId;
    public int CheatUnlockDealId;
    public int ProductId;
    public string FakeServerTime;
    public string UserBackupZipPath;
    public bool ShowUpdateMessage;
    public Product currentCloseupProduct;
    public Vector3 currentProductCloseup;
    /// <summary>When this run of the game started; the quest repairs of the start count from it.</summary>
    public DateTime StartGameTimeInUTC = UnbiasedTime.Instance.Now(true).ToUniversalTime();
    public Vector3 LastCameraPosition;

    #endregion

    #region The boutique

    // The game opens in the first boutique; the main menu and the boutique map change it.
    public int CurrentBoutiqueId { get; private set; } = 1;

    public Boutique CurrentBoutique
    {
        get { return UserDataService != null ? UserDataService.GetBoutique(CurrentBoutiqueId) : null; }
    }
    public PrefabLoader ShopLoader;
    public PrefabLoader ShopEnvironmentLoader;
    public ShopController ShopController;
    public GameObject ShopInstance;
    public GameObject ShopEnvironmentInstance;
    public GameObject EventEnvironment;

    #endregion

    private bool _gameTickEnabled;

    /// <summary>The device's number from 0 to 99 that rollouts by percentage compare against.</summary>
    public int DeviceIdNum
    {
        get { return ABTestService.DeviceIdNum; }
    }

    void Start()
    {
        Setup.Start();
    }

    void Update()
    {
        if (_gameTickEnabled && UserDataService != null)
        {
            UserDataService.GameTick(EvdaFen.GameTime.CurrentGameTime);
        }
    }

    /// <summary>The device sends the app to the background (true) and back (false).</summary>
    void OnApplicationPause(bool paused)
    {
        IMvxMessenger messenger;
        if (!Mvx.TryResolve<IMvxMessenger>(out messenger))
        {
            return;
        }
        if (paused)
        {
            messenger.Publish(new PauseGameMessage(this));
        }
        else
        {
            messenger.Publish(new ResumeGameMessage(this));
            EnableGameTick(IsEnteredGame);
        }
    }

    /// <summary>
    /// Creates the game's services for the loaded save and enters the game: the tick starts, the
    /// files missing so far are fetched, and the bundles of the coming levels are prefetched.
    /// </summary>
    public void Init(UserDataService userDataService)
    {
        UserDataService = userDataService;

        QueuePopupService = new QueuePopupService();
        MysteryService = new MysteryService(userDataService);
        QuestService = new QuestService(userDataService);
        if (ContestService == null)
        {
            ContestService = new ContestService(userDataService);
        }
        ContestRequirementService = new ContestRequirementService(userDataService);
        CharacterService = new CharacterService(userDataService);
        FurnitureService = new FurnitureService(userDataService);
        WallpaperService = new WallpaperService(userDataService);
        FloorTileService = new FloorTileService(userDataService);
        SpecialDealService = new SpecialDealService(userDataService, QuestService);
        OmgGooglePlayGameServices = new OmgGooglePlayGameServices();

        if (OmgBundleUpdateService == null)
        {
            OmgBundleUpdateService = Mvx.Resolve<OmgBundleUpdateService>();
        }

        IsEnteredGame = true;
        EnableGameTick(true);
        OmgBundleUpdateService.CheckForDownloadMissingFile();
        if (OmgBundleUpdateService.UseNewBundleUpdateService)
        {
            OmgBundleUpdateService.DownloadBundlePriority_Threaded(userDataService.UserData.UserLevel);
        }
    }

    public void EnableGameTick(bool isEnabled)
    {
        _gameTickEnabled = isEnabled;
    }

    #region Logs

    public void Log(string message)
    {
        Debug.Log(message);
    }

    public void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    public void LogError(string message)
    {
        Debug.LogError(message);
    }

    #endregion

    #region Popups

    /// <summary>
    /// Whether a queued popup may be shown now: one is waiting, and no panel or tab the player
    /// is busy with is open.
    /// </summary>
    public bool CanGoPopupState()
    {
        return QueuePopupService != null && QueuePopupService.QueueCount > 0 &&
            !IsIapPanelShowing && !IsCollectCurrencyPanelShowing && !IsMysteryPanelShowing && !IsVipLevelupShowing &&
            !IsOrderTabOpen && !IsDecorateTabOpen && !IsDressupTabOpen && !switchingMap;
    }

    public void ShowIapPanel(CurrencyType currency, int requiredAmount = 0, Action callback = null)
    {
        MainMenuViewModel.ShowIapPanel(currency, requiredAmount, callback);
    }

    /// <summary>
    /// Spends coins or gems when the player has enough and answers true; otherwise answers false,
    /// after opening the store for the missing currency when showIapPanel is set.
    /// </summary>
    public void SpendCurrency(CurrencyType currency, int amount, Action<bool> callback, TransactionPlace place = TransactionPlace.NONE, bool showIapPanel = true, string meta = "")
    {
        bool canSpend = currency == CurrencyType.CURRENCY_GEM ? UserDataService.CanSpendGem(amount) : UserDataService.CanSpendCoin(amount);
        if (canSpend)
        {
            if (currency == CurrencyType.CURRENCY_GEM)
            {
                UserDataService.SpendGem(amount, place, meta);
            }
            else
            {
                UserDataService.SpendCoin(amount, place, meta);
            }
        }
        else if (showIapPanel)
        {
            ShowIapPanel(currency, amount);
        }

        if (callback != null)
        {
            callback(canSpend);
        }
    }

    /// <summary>
    /// Tells the player the item is theirs now (a designed product can be ordered too); the
    /// callback runs when the popup closes.
    /// </summary>
    public void ShowUnlockDressupItemPopup(IDressupObject dressupObject, Action callback)
    {
        Item item = UserDataService.GetItem(dressupObject.GetItemId());
        MainMenuViewModel.ShowUnlockPopup(dressupObject.GetName(), item != null ? item.Thumbnail : string.Empty, string.Empty, dressupObject is Product, true, callback);
    }

    /// <summary>
    /// Returns true when a popup was shown for a hidden product the player has not unlocked; the
    /// sources are checked in the same order as for poses: reward deal, collection, bundle deal,
    /// VIP.
    /// </summary>
    public bool ShowPopupWhenItemIsHidden(Product product, bool showSpecialDeal = true)
    {
        return ShowPopupWhenHidden(product.UnlockType, product.UnlockId, product.GetName(), showSpecialDeal);
    }

    /// <summary>Same as ShowPopupWhenItemIsHidden, for a locked customization.</summary>
    public bool ShowPopupWhenLockItemLocked(YouCustomization youCustomization, bool showSpecialDeal = true)
    {
        return ShowPopupWhenHidden(youCustomization.UnlockType, youCustomization.UnlockId, youCustomization.GetName(), showSpecialDeal);
    }

    private bool ShowPopupWhenHidden(UnlockTypeEnum unlockType, int unlockId, string name, bool showSpecialDeal)
    {
        RewardDealSet rewardDealBySet = UserDataService.GetRewardDealSet(unlockType, unlockId);
        if (rewardDealBySet != null)
        {
            StateService.Instance.GoToNormalState();
            Action action = () => Delay(0.5f, () => MainMenuViewModel.ShowDealCollectorPanelCommand.Execute(null));
            MainMenuViewModel.ShowAlert(AlertFactory.CreateRewardDealItemLockedAlert(name, rewardDealBySet.DisplayName), action);
            return true;
        }

        MysterySet mysterySet = MysteryService.GetMysterySet(unlockType, unlockId);
        if (mysterySet != null)
        {
            StateService.Instance.GoToNormalState();
            Action action = () =>
            {
                var unlockedSet = MysteryService.UnlockedMysterySet.Where(x => x.Key.MysterySetId == mysterySet.MysterySetId).Select(x => x.Key).FirstOrDefault();
                Delay(0.5f, () =>
                {
                    StateService.Instance.GoToNormalState();
                    MainMenuViewModel.ShowMysteryPanel(unlockedSet != null ? mysterySet.MysterySetId : 0);
                });
            };
            if (MysteryService.IsRewardItem(unlockType, unlockId))
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionRewardLockedAlert(name, mysterySet.DisplayName), action);
            }
            else
            {
                MainMenuViewModel.ShowAlert(AlertFactory.CreateCollectionItemLockedPopup(name, mysterySet.DisplayName));
            }
            return true;
        }

        SpecialDealContent specialDealContent = UserDataService.GetSpecialDealContent(unlockType, unlockId);
        SpecialDeal specialDeal = specialDealContent != null ? UserDataService.GetSpecialDeal(specialDealContent.ContentDealId) : null;
        if (specialDeal != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.Deal)
        {
            MainMenuViewModel.ShowAlert(
                AlertFactory.CreateBundleItemLockedAlert(name, specialDeal.DealName),
                () =>
                {
                    if (showSpecialDeal)
                    {
                        bool isDisplay = SpecialDealService.moveActiveDealToTop(specialDeal);
                        StateService.Instance.GoToNormalState();
                        if (isDisplay)
                        {
                            QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);
                            StateService.Instance.GoToPopupState();
                        }
                    }
                });
            return true;
        }

        if (specialDealContent != null && specialDealContent.DealContentType == SpecialDealContent.ContentType.VIP)
        {
            StateService.Instance.GoToNormalState();
            VIPLevelConfig vip = UserDataService.GetVIPLevelConfig(specialDealContent.ContentDealId);
            Delay(0.5f, () =>
            {
                StatusBarViewModel.ShowVIPPanel(vip);
                MainMenuViewModel.ShowAlert(AlertFactory.CreateVIPItemLockedAlert(name, vip.BundleName, vip.VipLevel));
            });
            return true;
        }

        return false;
    }

    #endregion

    #region The boutique

    public void SetCurrentBoutiqueId(int boutiqueId)
    {
        CurrentBoutiqueId = boutiqueId;
    }

    /// <summary>
    /// Builds the current boutique at the player's level of it: the shop, its environment and
    /// seasonal decoration, and the furniture placed in it.
    /// </summary>
    public void LoadWholeShop()
    {
        if (ShopInstance != null)
        {
            Destroy(ShopInstance);
        }
        if (ShopEnvironmentInstance != null)
        {
            Destroy(ShopEnvironmentInstance);
        }

        UserBoutique userBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(CurrentBoutiqueId);
        int boutiqueLevel = userBoutique != null ? userBoutique.BoutiqueLevel : 1;
        ShopInstance = LoadShop(CurrentBoutiqueId, boutiqueLevel);
        LoadShopEnvironment(CurrentBoutiqueId);
        EnableSeasonalEnvironment(ShopEnvironmentInstance, "Olympic");
        FurnitureService.LoadBoutique(CurrentBoutiqueId);
    }

    /// <summary>Takes back every furniture placed in the boutique (into the inventory).</summary>
    public void ClearBoutique(int boutiqueId)
    {
        FurnitureService.ClearBoutique(boutiqueId);
    }

    public void OnUpgrade()
    {
        if (UserDataService.GetUserBoutiqueByBoutiqueId(1) == null)
        {
            UserDataService.CreateUserBoutique(1);
        }
    }

    /// <summary>Brings a shopper in, unless the remote configuration caps the shoppers and the cap is reached.</summary>
    public void AddCustomer()
    {
        if (CharacterService == null)
        {
            return;
        }
        if (UseCustomerSpawnLimit && CharacterService.CustomerCount >= CustomerSpawnLimit)
        {
            return;
        }
        CharacterService.AddCustomer();
    }

    public void ReduceGlobalVideoAdCustomerCount()
    {
        if (UserDataService.GlobalVideoAdCustomerCount > 0)
        {
            UserDataService.GlobalVideoAdCustomerCount--;
        }
    }

    /// <summary>Prefetches the bundles of the new level a few seconds after a level-up, once its popups are up.</summary>
    public void DelayedTriggerLevelBundleDownload()
    {
        Delay(5f, () =>
        {
            if (OmgBundleUpdateService.UseNewBundleUpdateService)
            {
                OmgBundleUpdateService.DownloadBundlePriority_Threaded(UserDataService.UserData.UserLevel);
            }
            else
            {
                OmgBundleUpdateService.DownloadLevelBundleLevelUp(UserDataService.UserData.UserLevel);
            }
        });
    }

    #endregion

    #region Cameras

    public void TurnOnDialogCamera()
    {
        DialogCamera.enabled = true;
    }

    public void TurnOffDialogCamera()
    {
        DialogCamera.enabled = false;
    }

    public void TurnOnOrthographicCamera()
    {
        OrthographicCameraSetup.gameObject.SetActive(true);
    }

    public void TurnOffOrthographicCamera()
    {
        OrthographicCameraSetup.gameObject.SetActive(false);
    }

    /// <summary>The boutique snapshot camera takes over from the play camera while a snapshot is set up.</summary>
    public void SetSnapCamera(bool isSnapshot)
    {
        ScreenCapturer.gameObject.SetActive(isSnapshot);
        CameraController.Instance.AllowPanning = !isSnapshot && !IsLockedCamera;
        CameraController.Instance.AllowZooming = !isSnapshot && !IsLockedCamera;
    }

    #endregion

    #region Statistics

    public void SendUIUnlockStatistics(TransactionPlace place, string category, bool isGem)
    {
        var logData = new Dictionary<string, object>();
        logData.Add("place", place.ToString());
        logData.Add("category", category);
        logData.Add("is_gem", isGem);
        Mvx.Resolve<StatisticsService>().LogEvent("ui_unlock", logData);
    }

    public void SendContestUnlockStatistics(string contestType, int contestId, string category, bool isGem)
    {
        var logData = new Dictionary<string, object>();
        logData.Add("contest_type", contestType);
        logData.Add("contest_id", contestId);
        logData.Add("category", category);
        logData.Add("is_gem", isGem);
        Mvx.Resolve<StatisticsService>().LogEvent("contest_unlock", logData);
    }

    #endregion

    #region Ads and idle time

    /// <summary>When the player last acted (realtimeSinceStartup).</summary>
    public float LastInteractionTime { get; private set; }

    public void ResetIdleTimer()
    {
        LastInteractionTime = Time.realtimeSinceStartup;
    }

    /// <summary>Shows an interstitial ad if one becomes ready within a few seconds.</summary>
    public void TryWaitAndShowInterstitalAds()
    {
        IChartboostService chartboost;
        if (Mvx.TryResolve<IChartboostService>(out chartboost))
        {
            StartCoroutine(WaitAndShowInterstitial(chartboost));
        }
    }

    private IEnumerator WaitAndShowInterstitial(IChartboostService chartboost)
    {
        for (int tries = 0; tries < 6 && !chartboost.HasCachedInterstitial(); tries++)
        {
            yield return new WaitForSeconds(0.5f);
        }
        if (chartboost.HasCachedInterstitial())
        {
            chartboost.ShowInterstitial("None");
        }
    }

    #endregion

    #region Developer toggles

    public void ToggleFPSGraph()
    {
        IsFPSGraphShown = !IsFPSGraphShown;
    }

    public void TogglHeaderUI()
    {
        MainMenuViewModel.ShowMainMenuBar = !MainMenuViewModel.ShowMainMenuBar;
    }

    public void ToggleSceneUI()
    {
        IsSceneUIShown = !IsSceneUIShown;
    }

    public void ToggleShopperAssist()
    {
        CharacterService.CheatAssistEnabled = !CharacterService.CheatAssistEnabled;
    }

    public void ToggleIconChange()
    {
        CharacterService.CheckIconEnabled = !CharacterService.CheckIconEnabled;
    }

    public void ToggleSpecificIconChange(int occasionId)
    {
        CheatOccasionId = CheatOccasionId != 0 ? 0 : occasionId;
    }

    #endregion
}
