using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using DG.Tweening;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.CrossCore.WeakSubscription;
using OurMallGame;
using EvdaFen;
using EvdaFen.IO;
using EvdaFen.Services.SaveToGallery;

public partial class MainMenuViewModel : BaseViewModel
{
    private int _SelectedIndex = -1;
    private OrderViewModel _OrderViewModel;
    private DecorateViewModel _DecoratePanelViewModel;
    private DressupViewModel _dressupViewModel;
    private bool _ShowWhiteDressupBg;
    private ContestViewModel _contestViewModel;
    private BoostUpPanelViewModel _boostUpPanelViewModel;
    public MultiBoutiquesPanelViewModel _multiBoutiquesPanelViewModel;
    private Cirrious.MvvmCross.Plugins.Messenger.MvxSubscriptionToken _headerUIMessageToken;
    private bool _ShowMainMenuBar;
    private bool _showVipBtn;
    private bool _showXpContainer;
    private bool _showCoinGemContainer;
    private bool _showNagButton;
    private bool _showXpDetailsBox;
    private string _StartMessage = String.Empty;
    private System.Windows.Input.ICommand _ToggleCheatCommand;
    private int ToggleTime = 0;
    private bool _ShowDealCollectorBtn;
    private int _readyCountestCount;
    private System.Windows.Input.ICommand _ShowDealCollectorPanelCommand;
    private System.Windows.Input.ICommand _GainXpCommand;
    private System.Windows.Input.ICommand _GainCoinsCommand;
    private System.Windows.Input.ICommand _GainGemsCommand;
    private System.Windows.Input.ICommand _ResetGameCommand;
    public bool IsPaused;
    private System.Windows.Input.ICommand _ShowNagAdsCommand;
    private System.Windows.Input.ICommand _GainKeysCommand;
    private System.Windows.Input.ICommand _ContestCommand;
    private bool _isBannerHidden;
    private bool rewardBasedEventHandlersSet;
    private System.Action<string> showAlertPromptCb;
    private bool IsOpenedWeb;
    private bool _EnableBoostToggle;
    public bool isFirstLaunch = false;
    public bool IsInitialized = false;

    // for easier id access in manual cheat
    string brandId = String.Empty;
    string cheatId = String.Empty;
    string occasionId = String.Empty;
    string level = String.Empty;
    string refId = String.Empty;
    string searchStr = String.Empty;
    string contestIdStr = String.Empty;
    string contestRanking = String.Empty;
    string contestTotalUsers = String.Empty;
    private string _NextBoxTime = String.Empty;

    #region ContestMiddleScreen

    private string _ContestId = "23846";
    private string _Score = String.Empty;
    private string _Rank = "50";
    private string _TotalPlayers = "100";
    private string _clearBoutiqueId = "7";
    private string _ContestMeta = "{\"json\":[Face Shapes_263,Eyes_34,Skin Tone_1758],\"efa\":[Head Skin_15457,Tattoos_25924,Eyebrows_13509,Eyelashes_14389,Earrings_11610,Hairstyles_4888,Lips_19490,Eyeshadow_21496,Blush_16759,Hand accessories_2543,Hand accessories_12930,Panties_24090,Shoes_6420,Gloves_30242,Tops_7851,Tops_18216,Shorts_6630],\"pose\":697,\"user_id\":2921725711,\"gem\":444,\"coin\":22051}";
    private List<Contest> _contestList;

    #endregion

    /* Cheat variables */

    string targetBoutiqueLevelStr = String.Empty;
    string notificationNextSec = String.Empty;

    string productId = String.Empty;
    string fakeServerTime = String.Empty;

    string cheatingContestList = String.Empty;
    string CheatContestIds = String.Empty;

    #region Variables

    private float adjustValue = 0.01f;

    private List<Character> characterList, staffList;
    private DialogCharacter c;
    private int faceAnimationId = 633;
    private int bodyAnimationId = 689;

    private System.Windows.Input.ICommand _ShowProfileCommand;
    private System.Windows.Input.ICommand _showSettingsCommand;
    private System.Windows.Input.ICommand _showHireStaffCommand;
    private System.Windows.Input.ICommand _resetCrossPromoCommand;
    private System.Windows.Input.ICommand _showQuestCommand;
    private System.Windows.Input.ICommand _showGoogleCommand;
    private System.Windows.Input.ICommand _tabCommand;

    private MainState _state, _preState;

    MvxSubscriptionToken _changeStateToken;

    private bool ContestWinnerShown = false;

    private bool ContestStartedShown = false;
    private bool ContestResultShown = false;
    #endregion

    #region Process in UpdateChangeState

    string _textureQuestCharacterIconName;
    OmgCrossPromoService _crossPromoService;
    bool _checkedCrossPromo = false;

    #endregion
    #region ChangeState Init() Dispose()

    bool _slotBarIsActive = true;

    #endregion
    #region Variables & Function Declaration

    OurMallGame.Services.ChangeToDecorateStateParameter _decorateStateParam;
    private bool ShowAdsAfterGoNormalState = false;
    private int lastLevelUp = 0;
    private System.Action _onIapPanelClosedCallback;
    private System.Action _onRequirementNotMetPanelClosedCallback;
    private System.Action _onContestIndicatorClosedCallback;
    private System.Action _onCapacityPopupClosedCallback;

    #endregion

    #region snapshoot properties
    private EvdaFen.Services.SaveToGallery.ISaveToGalleryService _galleryService;
    private bool _showTakeBoutiqueSnapShot;
    private bool _showBoutiqueSnapshotPreview;
    private bool beforeEnterSnapshotBoutiqueWorldOverlayCamera;
    private StatusBarViewModel.StatusBarType prevBarType;

    private System.Windows.Input.ICommand _firstOpenTakeBoutiqueSnapshotPanelAndHideUICommand;
    private System.Windows.Input.ICommand _openTakeBoutiqueSnapshotPanelCommand;
    private System.Windows.Input.ICommand _openBoutiqueSnapshotPreviewCommand;
    private System.Windows.Input.ICommand _cancelTakeBoutiqueSnapshotPanelCommand;

    private Texture2D _boutiqueSnapshotTexture;

    private System.Windows.Input.ICommand _boutiqueSnapshotCommand;
    private System.Windows.Input.ICommand _shareBoutiqueSnapshotCommand;
    private System.Windows.Input.ICommand _saveBoutiqueSnapshotCommand;

    private BoutiqueSnapshotMode _currentBoutiqueSnapshotMode;
    private System.Action<Texture2D> _currentBoutiqueSnapshotCallback;
    #endregion

    private System.Windows.Input.ICommand _okBoutiqueSnapshotCommand;

    public MainMenuViewModel(UserDataService userDataService)
    {
        message = "MainMenuLog:begin";

        try
        {
            GameController.Instance.MainMenuViewModel = this;
            UserDataService = userDataService;

            message = "MainMenuLog:GetLevelConfig start";
            CurrentLevelConfig = UserDataService.GetLevelConfig(UserDataService.UserData.UserLevel);
            CurrentVIP_LevelConfig = UserDataService.GetVIPLevelConfig(UserDataService.UserData.UserVIP_Level);

            AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserXp, UpdateXp));
            AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserKey, UpdateKey));
            AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserContestCount, this.RefreshReadyContestCount));
            AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserLevel, UpdateLevel));


            AskForAdvice = new AskForAdviceViewModel();

            message = "MainMenuLog:SlotPanel init start";
            using (new UnityAutoProfiler(message, true))
            {
                SlotPanel = new SlotPanelViewModel(this.UserDataService);
                SlotPanel.Init();
            }

            message = "MainMenuLog:OrderViewModel init start";
            using (new UnityAutoProfiler(message, true))
            {
                this.OrderViewModel = new OrderViewModel(userDataService);
                this.OrderViewModel.Init();
                this.OrderViewModel.SlotPanel = SlotPanel;

                GameController.Instance.SlotPanel = SlotPanel;
            }

            message = "MainMenuLog:DecorateViewModel init start";
            using (new UnityAutoProfiler(message, true))
            {
                this.DecorateViewModel = new DecorateViewModel(userDataService);
                this.DecorateViewModel.Init();
            }

            message = "MainMenuLog:StatusBar init start";
            using (new UnityAutoProfiler(message, true))
            {

                StatusBar = new StatusBarViewModel(this);
                message = "MainMenuLog:StatusBar init start 1";
                StatusBar.Init();
                message = "MainMenuLog:StatusBar init start 2";
                StatusBar.ContestIndicatorViewModel.Callback = this.OnContestRequirementGoCallback;

                message = "MainMenuLog:DressupViewModel init start";
                this.DressupViewModel = new DressupViewModel(userDataService);
                this.DressupViewModel.Init();

                message = "MainMenuLog:ContestViewModel init start";
                this.ContestViewModel = new ContestViewModel(userDataService);
                this.ContestViewModel.Init();

                message = "MainMenuLog:SpecialDealIndicatorViewModel init start";
                this.SpecialDealIndicatorViewModel = new SpecialDealIndicatorViewModel(userDataService);
                this.SpecialDealIndicatorViewModel.Init();

                message = "MainMenuLog:MultiBoutiquesPanelViewModel init start";
                this.MultiBoutiquesPanelViewModel = new MultiBoutiquesPanelViewModel(userDataService);
                this.MultiBoutiquesPanelViewModel.Init();

                message = "MainMenuLog:BoostUpPanelViewModel init start";
                this.BoostUpPanelViewModel = new BoostUpPanelViewModel(userDataService);
                this.BoostUpPanelViewModel.Init();

                message = "MainMenuLog:isFirstLaunch handling start";
                isFirstLaunch = this.UserDataService.UserData.IsFirstLaunch;
            }

            this.UserDataService.TimeDependentFirstLaunchSetup();

            message = "MainMenuLog:Stats LogLevelUp start";
            Mvx.Resolve<StatisticsService>().LogLevelUp();
            if (isFirstLaunch)
            {
                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                SendLevel1Statistic(this.UserDataService.UserData.UserLevel.ToString()));
            }
            message = "MainMenuLog:Stats other logging";
            OmgGoogleAnalyticsService.Instance.StartTimingInterval(string.Format("Level_1"), UserDataService.GameTime, false);
            OmgGoogleAnalyticsService.Instance.LogScreen("LevelUp");

            _headerUIMessageToken = this.Subscribe<HeaderUIMessage>(this.UpdateHeaderUI);

            message = "MainMenuLog:PrepareForIap start";
            Mvx.Resolve<OmgIapService>().PrepareForIap(userDataService);
            message = "MainMenuLog:PrepareForPollJoyReward start";
            PrepareForPollJoyReward();

            message = "MainMenuLog:PrepareForAdmobReward start";
            PrepareForAdmobReward();

            ShowXpContainer = ShowCoinGemContainer = true;

            message = "MainMenuLog:DevManager start";
            DevSingleTon<DevManager>.Instance.Register(this);

            RegChangeStateMessage();
            UpdateNagButtonState();

            message = "MainMenuLog:ReloadBoutique start";
            OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Load Boutique Start", "1", 1);
            GameController.Instance.CharacterService.CreateStaff(1);

            if (!isFirstLaunch)
            {
                message = "MainMenuLog:Not-isFirstLaunch handling start";
                this.UserDataService.OfflineGameCalculations(EvdaFen.GameTime.CurrentGameTime, EvdaFen.GameTime.ElapsedOfflineGameTime);

                GameController.Instance.QuestService.OnUpgrade();
                GameController.Instance.FurnitureService.OnUpgrade();
                GameController.Instance.WallpaperService.OnUpgrade();
                GameController.Instance.FloorTileService.OnUpgrade();
                GameController.Instance.OnUpgrade();
            }
            else
            {
                UserConfigService.Instance.SetInt(UserConfigKey.unlock_owned_wallpaper_2_32, 1);
                UserConfigService.Instance.SetInt(UserConfigKey.unlock_owned_floortile_2_32, 1);
                UserConfigService.Instance.SetInt(UserConfigKey.makeup_upgrade_2_46, 1);
            }

            message = "MainMenuLog:LoadWholeShop SetBoutique";
            GameController.Instance.SetCurrentBoutiqueId(1);
            message = "MainMenuLog:LoadWholeShop StartBoutiqueLoad";
            GameController.Instance.LoadWholeShop();

            int buyCount;
            int sellCount;
            message = "MainMenuLog:OfflineRemoveAsset start";
            GameController.Instance.FurnitureService.OfflineRemoveAsset(out buyCount, out sellCount);

            if (GameController.Instance.Is2018XmasClearBoutiqueEnabled)
            {
                GameController.Instance.ClearBoutique(GameController.Instance.Boutique2018XmasId);
            }

            message = "MainMenuLog:SaveGameTime start";
            this.UserDataService.SaveGameTime();
            message = "MainMenuLog:SaveGameTime end";

            if (userDataService.UserData.UserGem > GameController.Instance.MaxGemAmount)
            {
                int count = UserConfigService.Instance.GetInt(UserConfigKey.CheatGemSessionCount); UserConfigService.Instance.SetInt(UserConfigKey.CheatGemSessionCount, ++count);

                GameController.Instance.Log(UserConfigService.Instance.GetInt(UserConfigKey.CheatGemSessionCount).ToString());
            }

            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                MarkInitialize()
            );

            if (!isFirstLaunch && !GameController.Instance.QuestService.AvailQuestIdList.Contains(4001))
            {
                try
                {
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                        CheckAndShowMysteryPanel(true));

                    message = "MainMenuLog:Enqueue ShowReturnPopups start";
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                        ShowReturnPopups(buyCount, sellCount, true));

                    message = "MainMenuLog:Enqueue ShowReutrnGameAds start";
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                        ShowReutrnGameAds());
                    
                    message = "MainMenuLog:Checking User Quest have finished and no reward";

                    message = "MainMenuLog:Checking ContestFinishNotReward";
                    GameController.Instance.ContestService.CheckContestFinishedAndNotRewardYet();
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError(ex);
                }
            }

            try
            {
                AppDelegate.TimeLog.LogToTransactionFile(string.Join(",", new string[]
                {
                    "log_in",
                    DateTime.Now.ToString(),
                    UnbiasedTime.Instance.Now(false).ToString(),
                    UnbiasedTime.Instance.timeOffset.ToString(),
                    EvdaFen.GameTime.Time.ToString(),
                    EvdaFen.GameTime.ElapsedOfflineGameTime.ToString(),
                    EvdaFen.GameTime.CurrentGameTime.ToString(),
                    EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).ToString(),
                    EvdaFen.GameTime.Calculated.ToString()
                }), true);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
            message = "MainMenuLog:Enqueue AutoSignInGooglePlay start";
            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(
                AutoSignInGooglePlay());

            this.UserDataService.UserStatLogger.LoadingTime.Stop();
            var loadingtime = (int)(this.UserDataService.UserStatLogger.SessionTime.Elapsed.TotalSeconds);

            message = "MainMenuLog:_triggerSpecialDealBundleDownload start";
            _triggerSpecialDealBundleDownload();

            message = "MainMenuLog:Stats LogLoadingFinished start";
            Mvx.Resolve<StatisticsService>().LogLoadingFinished(loadingtime);
            
            message = "MainMenuLog:Check facebook it is login";
            if (FacebookService.Inited && Prime31.FacebookCombo.isSessionValid())
            {
                if (Preferences.Instance.GetString(UserConfigKey.facebookId) == "none" || Preferences.Instance.GetString(UserConfigKey.facebookId) == String.Empty)
                    StatisticsService.LogFacebookIssue();
            }

            message = "MainMenuLog:success";
            this.Subscribe<ResumeGameMessage>(this.ResumeGame);
            this.Subscribe<PauseGameMessage>(this.PauseGame);

            GameController.Instance.QuestService.CheckExistingQuestComplete();
            
            UserDataService.CreateUserSlotsByLevel(UserDataService.UserData.UserLevel);            

            TenjinService.SendEvent("current_gem_lv" + UserDataService.UserData.UserLevel, 
                UserDataService.UserData.UserGem);
            TenjinService.SendEvent("current_cash_lv" + UserDataService.UserData.UserLevel, 
                UserDataService.UserData.UserCoin);

        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogException(new Exception(string.Format("MainMenuViewModel constructor init failed: {0}", message)));
            UnityEngine.Debug.LogException(ex);
            if (ex.InnerException != null)
                UnityEngine.Debug.LogException(ex.InnerException);
            throw ex;
        }
    }

    public string Platform
    {
        get
        {
#if UNITY_IOS
            var platform = "ios";
#else
            var platform = "android";
#endif
            return platform;
        }
    }

    public OurMallGame.Models.DB.LevelConfig CurrentLevelConfig { get; private set; }

    public OurMallGame.Models.DB.VIPLevelConfig CurrentVIP_LevelConfig { get; private set; }

    public int SelectedIndex
    {
        get { return _SelectedIndex; }
        set
        {
            _SelectedIndex = value;
            RaisePropertyChanged(() => SelectedIndex);
        }
    }
    public OrderViewModel OrderViewModel
    {
        get { return _OrderViewModel; }
        set
        {
            _OrderViewModel = value;
            RaisePropertyChanged(() => OrderViewModel);
        }
    }

    public DecorateViewModel DecorateViewModel
    {
        get
        {
            if (_DecoratePanelViewModel == null)
            {
                GameController.Instance.Log("Load decroate needed");
                this.DecorateViewModel = new DecorateViewModel(this.UserDataService);
                this.DecorateViewModel.Init();
            }
            return _DecoratePanelViewModel;
        }
        set
        {
            _DecoratePanelViewModel = value;
            RaisePropertyChanged(() => DecorateViewModel);
        }
    }
    public DressupViewModel DressupViewModel
    {
        get
        {
            return _dressupViewModel;
        }
        set
        {
            _dressupViewModel = value;
            RaisePropertyChanged(() => DressupViewModel);
        }
    }
    public bool CheatShowWhiteDressupBg
    {
        get
        {
            return _ShowWhiteDressupBg;
        }
        set
        {
            _ShowWhiteDressupBg = value;
            RaisePropertyChanged(() => CheatShowWhiteDressupBg);
        }
    }
    public ContestViewModel ContestViewModel
    {
        get
        {
            return _contestViewModel;
        }
        set
        {
            _contestViewModel = value;
            RaisePropertyChanged(() => ContestViewModel);
        }
    }
    public BoostUpPanelViewModel BoostUpPanelViewModel
    {
        get
        {
            return _boostUpPanelViewModel;
        }
        set
        {
            _boostUpPanelViewModel = value;
            RaisePropertyChanged(() => BoostUpPanelViewModel);
        }
    }
    public MultiBoutiquesPanelViewModel MultiBoutiquesPanelViewModel
    {
        get
        {
            return _multiBoutiquesPanelViewModel;
        }
        set
        {
            _multiBoutiquesPanelViewModel = value;
            RaisePropertyChanged(() => MultiBoutiquesPanelViewModel);
        }
    }

    public AskForAdviceViewModel AskForAdvice { get; set; }

    public ProfilePanelViewModel ProfilePanelViewModel { get; set; }

    public SlotPanelViewModel SlotPanel { get; private set; }

    public StatusBarViewModel StatusBar { get; private set; }

    public SpecialDealIndicatorViewModel SpecialDealIndicatorViewModel { get; private set; }

    public bool ShowMainMenuBar
    {
        get { return _ShowMainMenuBar; }
        set
        {
            _ShowMainMenuBar = value;
            RaisePropertyChanged(() => ShowMainMenuBar);
        }
    }

    public bool ShowVipBtn
    {
        get { return _showVipBtn; }
        set
        {
            _showVipBtn = value;
            RaisePropertyChanged(() => ShowVipBtn);
        }
    }

    public bool ShowXpContainer
    {
        get { return _showXpContainer; }
        set
        {
            _showXpContainer = value;
            RaisePropertyChanged(() => ShowXpContainer);
        }
    }
}
