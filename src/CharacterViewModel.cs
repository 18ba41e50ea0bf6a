/*
 * Drives the popover shown over a mall shopper and the furniture list screen, both as bindable
 * view models. For a shopper, UpdateButton reads the character's flags and picks a PopoverState.
 * The bound ActionCommand runs DoAction, which acts by state: it plays a rewarded video ad, queues
 * a staff task whose success path calls HelpShopper and then GetReward, or calls HelpShopper
 * directly. State, AssistIconName, ShowText and ShowRewardRequest raise change notifications for
 * the view. The furniture list mirrors the furniture service's collection as FurnitureViewModel
 * items once Init has run, and changes selection and the service's mode when mode-change messages
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using EvdaFen.Threading;
using OurMallGame.Services;

/// <summary>
/// Holds one shopper's popover. The private flags below latch, so sound, analytics and state
/// changes happen once per character instead of on every UpdateButton call.
/// </summary>
public class CharacterViewModel : BaseViewModel
{
    private CharacterService _characterService;

    /// <summary>
    /// Next occasion number to show when the service's CheckIconEnabled mode cycles thumbnails. It
    /// starts at 1 and goes up by one per step.
    /// </summary>
    private int index = 1;

    /// <summary>
    /// Set once the assist or video-ad bubble has been shown with its sound. While it is false,
    /// UpdateButton runs the bubble setup again.
    /// </summary>
    private bool ShowHelpBubbleBefore;

    private bool hasWait;

    /// <summary>
    /// Latches the None branch of UpdateButton, but only after a bubble has been shown, so later
    /// calls stop forcing State back to None.
    /// </summary>
    private bool hasNone;

    /// <summary>
    /// Requires a non-null parent and character, since both are dereferenced. NextHelpTimeChanged
    /// runs UpdateButton before the flags below are reset. Any latch it sets here, such as
    /// ShowHelpBubbleBefore after a video-ad bubble, is cleared again, while State keeps the value
    /// UpdateButton chose.
    /// </summary>
    public CharacterViewModel(CharacterListViewModel parent, OmgCharacter character)
    {
        Parent = parent;
        UserDataService = parent.UserDataService;
        Character = character;
        CharacterName = character.Name;
        StyleScore = character.StyleScore;
        StyleName = character.StyleName;
        // Sprite path built from the style name; for example, a style "Casual" gives
        // "02merchandize/Casual".
        StyleSpriteName = string.Format("02merchandize/{0}", StyleName);
        _characterService = GameController.Instance.CharacterService;

        NextHelpTimeChanged();
        ShowHelpBubbleBefore = false;
        hasWait = false;
        hasNone = false;
        ShowText = false;
    }

    /// <summary>
    /// Hides the base Parent so callers get a CharacterListViewModel without casting. The getter
    /// casts, so a base parent of any other type throws InvalidCastException.
    /// </summary>
    public new CharacterListViewModel Parent
    {
        get { return (CharacterListViewModel)base.Parent; }
        protected set { base.Parent = value; }
    }

    public OmgCharacter Character { get; private set; }

    public string CharacterName { get; private set; }

    public int StyleScore { get; private set; }

    public string StyleName { get; private set; }

    public string StyleSpriteName { get; private set; }

    private bool V4VCEventRegistered;


    /// <summary>
    /// Keeps the show-bubble analytics event to at most one send for this view model, even when the
    /// bubble block runs repeatedly.
    /// </summary>
    private bool hasSentTenjin;

    /// <summary>
    /// Completion callback for the rewarded ad. When canGetReward is false, the not-ready alert is
    /// queued on the main thread. In both cases the character is marked assisted and no longer
    /// needing assistance, so the assist branch of UpdateButton will not offer it again.
    /// </summary>
    private void VideoRewardAction(bool canGetReward = true)
    {
        if (Character == null)
        {
            return;
        }
        UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
            {
                if (!canGetReward)
                {
                    ShowAlert(AlertFactory.CreateVedioAdsNotReadyAlert());
                }
            });
        Character.Assisted = true;
        Character.NeedAssist = false;
    }

    private void DoAction()
    {
        // Taps are ignored while a staff task is pending (Waiting) or when the parent list
        // disallows normal actions.
        if (State == PopoverState.Waiting || !Parent.CanDoNormalAction)
        {
            return;
        }

        if (State == PopoverState.VideoAd)
        {
            StatisticsService.LogVideoAdBubbleStatus("pressed_button");
            // Flags the character as waiting for assistance before the ad flow starts.
            Character.WaitForAssist = true;
            GameController.Instance.EnableVideoAdDialog = true;
            // EnableVideoAdDialog was just set to true, so this branch depends only on
            // VideoRequestOpenDialogId being positive. In that case an opening dialog is queued
            // and playing the ad is stored in PlayVideoAdAction to run later. Otherwise the ad is
            // shown at once.
            if (GameController.Instance.VideoRequestOpenDialogId > 0 && GameController.Instance.EnableVideoAdDialog)
            {
                GameController.Instance.PlayVideoAdAction = delegate
                {
                    // Records under the controller's key that the opening dialog was used, and
                    // does so before checking whether an ad is available.
                    UserConfigService.Instance.SetBool(GameController.Instance.VideoAdOpeningDialogKey, true);
                    if (UserDataService.RewardedVideoAvailble)
                    {
                        StatisticsService.LogVideoAdBubbleStatus("before_play_ad");
                        GameController.Instance.CurrentRewardAdsMode = GameController.RewardAdsMode.CustomerVideoAd;
                        Prime31.AdMob.showRewardBasedAd();
                        // VideoRewardAction runs only when the controller invokes
                        // AfterPlayVideoAdAction. Here the callback is stored after the ad call.
                        GameController.Instance.AfterPlayVideoAdAction = delegate
                            {
                                VideoRewardAction();
                            };
                    }
                    else
                    {
                        VideoRewardAction(false);
                    }
                };
                StatisticsService.LogVideoAdBubbleStatus("before_play_ad");
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.VideoAdOpeningDialog);
                // The popup is entered now only if the controller allows it; otherwise it stays
                // queued.
                if (GameController.Instance.CanGoPopupState())
                {
                    StateService.Instance.GoToPopupState();
                }
            }
            else
            {
                StatisticsService.LogVideoAdBubbleStatus("before_play_ad");
                if (UserDataService.RewardedVideoAvailble)
                {
                    // On this path the callback is stored before the ad is shown, and the reward
                    // mode marks the ad as a customer ad.
                    GameController.Instance.AfterPlayVideoAdAction = delegate
                        {
                            VideoRewardAction();
                        };
                    GameController.Instance.CurrentRewardAdsMode = GameController.RewardAdsMode.CustomerVideoAd;
                    Prime31.AdMob.showRewardBasedAd();
                }
                else
                {
                    VideoRewardAction(false);
                }
            }
        }
        else if (State == PopoverState.Assist)
        {
            // Assist path: the character is marked as waiting and handed off to a staff task.
            // Nothing is granted until that task succeeds.
            Character.WaitForAssist = true;
            RequestHelpShopper();
        }
        else if (State == PopoverState.Advice)
        {
            // Advice completes at once, without a staff task or GetReward, so it grants no reward
            // from this class.
            HelpShopper();
        }
    }


    private void RequestHelpShopper()
    {
        // Set to Waiting first, so DoAction and UpdateButton ignore this character until the
        // task's failure or success action sets State to None.
        State = PopoverState.Waiting;
        // Only the two listed type strings send a tap event; any other type sends nothing.
        if (Character.CharacterTypeInCharacter == "unique customer")
        {
            TenjinService.SendEvent(string.Format("assist_shopper_player_tap_unique_shopper_{0}_lv{1}", GameController.Instance.CurrentBoutique.BoutiqueNameShort, UserDataService.UserData.UserLevel));
        }
        else if (Character.CharacterTypeInCharacter == "customer")
        {
            TenjinService.SendEvent(string.Format("assist_shopper_player_tap_normal_shopper_{0}_lv{1}", GameController.Instance.CurrentBoutique.BoutiqueNameShort, UserDataService.UserData.UserLevel));
        }
        // The task is keyed by the character's CharacterCount. Start clears the waiting flag and
        // shows text. Failure marks the shopper assisted so it is not offered again, records the
        // failure on the service and shows an alert. Success records the assist and then grants
        // the reward, in that order.
        StaffTask staffTask = StaffTask.Create(HandleActionType.Assist, 0, Character.CharacterCount)
            .AddStartAction(() =>
            {
                Character.WaitForAssist = false;
                Character.Sync = true; 
                ShowText = true;

            })
            .AddFailureAction(() =>
            {
                Character.Assisted = true;
                Character.WaitForAssist = false;
                if (Character.AssistTask)
                {
                    GameController.Instance.CharacterService.LastAssistTaskSuccessful = false;
                }
                else
                {
                    GameController.Instance.CharacterService.LastAssistSuccessful = false;
                }

                State = PopoverState.None;
                UIThreadDispatcher.Instance.EnqueueOnMainThread(() => ShowAlert(AlertFactory.CreateStaffCannotReachCharacterAlert()));
            })
            .AddSuccessAction(() =>
            {
                HelpShopper();
                GetReward();
            });
        GameController.Instance.CharacterService.RequestStaffTask(staffTask);
    }

    /// <summary>
    /// Marks the assist successful. Task assists set LastAssistTaskSuccessful and leave the count
    /// alone; ordinary assists set LastAssistSuccessful and add one to SuccessfulAssistCount.
    /// </summary>
    private void HelpShopper()
    {
        if (Character.AssistTask)
        {
            GameController.Instance.CharacterService.LastAssistTaskSuccessful = true;
        }
        else
        {
            GameController.Instance.CharacterService.LastAssistSuccessful = true;
            GameController.Instance.UserDataService.UserData.SuccessfulAssistCount++;
        }

        Character.Assisted = true;
        State = PopoverState.None;

        // Fires whenever the count equals the cap after this call. With a cap of 5, the fifth
        // ordinary assist (count 4 to 5) sends it and the sixth does not. A task assist while the
        // count sits at 5 sends it again.
        if(UserDataService.UserData.SuccessfulAssistCount == UserDataService.CurrentLevelConfig.MaxAssistCap)
        {
            TenjinService.SendEvent(string.Format("assist_shopper_reache_max_assist_cap_lv{0}", UserDataService.UserData.UserLevel));
        }

    }

    /// <summary>
    /// Asks the character service for the reward and how often it is presented, then credits it,
    /// plays sound, opens gem or ticket views, updates quests and publishes the reward for the
    /// view. Any exception is logged with a breadcrumb naming the character instead of propagating,
    /// so the staff task's success action still returns normally.
    /// </summary>
    private void GetReward()
    {
            try
            {
                int numberOfRewardPresentationTimes;
                var retReward = _characterService.HelpShopper(Character, out numberOfRewardPresentationTimes);

                // Counts 1 and 3 credit nothing in this switch. Any other count credits coins if
                // positive, otherwise xp if positive, never both. For example, a reward of 50
                // coins and 20 xp at count 2 credits only the 50 coins.
                switch (numberOfRewardPresentationTimes)
                {
                    case 1:
                        break;
                    case 3:
                        break;
                    default:
                        if (retReward.TotalCoinGain > 0)
                        {
                            UserDataService.EarnCoin(retReward.TotalCoinGain, TransactionPlace.ASSIST);
                            StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_in,
                                StatisticsService.TransactionSubType.assist_shopper, StatisticsService.TransactionSubSubType.customer, retReward.TotalCoinGain);
                            OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("AssistShopper", UserDataService.UserData.UserLevel, retReward.TotalCoinGain);
                            // The analytics event needs the assisting staff. Without it only a
                            // warning is logged, and the coins are already credited by then.
                            if (GameController.Instance.CharacterService.AssistStaff != null && Character != null)
                            {
                                TenjinService.SendEvent(string.Format("assist_shopper_reward_{0}_staff{1}_shopper{2}_occasion{3}_{4}_lv{5}", "cash", GameController.Instance.CharacterService.AssistStaff.CharacterId, Character.CharacterId, Character.AssistMode.OccasionId, GameController.Instance.CurrentBoutique.BoutiqueNameShort, UserDataService.UserData.UserLevel), retReward.TotalCoinGain);                                     
                            }
                            else
                            {
                                Debug.LogWarning("AssistStaff or Shopper are null");
                            }  
                        }
                        else if (retReward.TotalXpGain > 0)
                        {
                            UserDataService.EarnXp(retReward.TotalXpGain, StatisticsService.TransactionSubType.assist_shopper, StatisticsService.TransactionSubSubType.customer);
                            if ((GameController.Instance.CharacterService.AssistStaff != null) && (Character != null)) {
                                TenjinService.SendEvent(string.Format ("assist_shopper_reward_{0}_staff{1}_shopper{2}_occasion{3}_{4}_lv{5}", "xp", GameController.Instance.CharacterService.AssistStaff.CharacterId, Character.CharacterId, Character.AssistMode.OccasionId, GameController.Instance.CurrentBoutique.BoutiqueNameShort, UserDataService.UserData.UserLevel), retReward.TotalXpGain);
                            } else {
                                Debug.LogWarning ("AssistStaff or Shopper are null");
                            }
                        }
                        break;
                }

                // Sound plays for any positive coin or xp gain, whatever the count. Gem and ticket
                // views open only when both gains are zero: count 1 gives the gem view and count 3
                // the ticket view.
                if (retReward.TotalCoinGain > 0 || retReward.TotalXpGain > 0)
                {
                    GameController.Instance.SoundService.PlaySoundEffect("CollectMoney");
                }
                else if (numberOfRewardPresentationTimes == 1)
                {
                    GameController.Instance.MainMenuViewModel.TryShowAssistRewardGemViewModel(UserDataService.assistGemBonus(Character), Character.CharacterId, Character.AssistMode.OccasionId);
                }
                else if (numberOfRewardPresentationTimes == 3)
                {
                    GameController.Instance.MainMenuViewModel.TryShowAssistRewardTicketViewModel(Character);
                }

                GameController.Instance.QuestService.AssistShopper(Character);
                // Set last, after quests are updated. The setter notifies even when the value is
                // unchanged.
                ShowRewardRequest = retReward;
            }
            catch (Exception e)
            {
                if (Character == null)
                {
                    EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Character is null");
                }
                else
                {
                    EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("Character : " + Character.CharacterId);
                }
                Debug.LogException(e);
            }
    }


    /// <summary>
    /// Its signature fits a PropertyChanged handler, and the constructor calls it with no
    /// arguments. Clearing Assisted makes the character eligible for the assist bubble again before
    /// UpdateButton re-evaluates.
    /// </summary>
    private void NextHelpTimeChanged(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        Character.Assisted = false;
        UpdateButton();
    }

    /// <summary>
    /// Maps the character's flags to a PopoverState and is meant to be called repeatedly. The
    /// checks run in order: video ad and assist bubble first, then advice, then None. Nothing
    /// happens before game time is positive or while a staff task is pending.
    /// </summary>
    public void UpdateButton()
    {
        if (UserDataService.GameTime <= 0)
        {
            return;
        }

        if (Character != null && Character.IsCustomer() && State != PopoverState.Waiting)
        {
            if (Character.HasShopperAssist() && !Character.Assisted && State != PopoverState.Waiting)
            {
                if (!ShowHelpBubbleBefore)
                {
                    // The video-ad bubble takes priority and returns early, skipping the icon
                    // selection and the assist analytics below.
                    if (Character.HasVideoAd && !Character.Assisted)
                    {
                        AssistIconName = string.Empty;
                        UpdateContent = true;
                        State = PopoverState.VideoAd;
                        hasWait = true;
                        GameController.Instance.SoundService.PlaySoundEffect("AssistRequest");
                        ShowHelpBubbleBefore = true;
                        StatisticsService.LogVideoAdBubbleStatus("show_bubble");
                        return;
                    }

                    // Picks the icon source. A nonzero cheat occasion overrides everything.
                    // Otherwise, with CheckIconEnabled off, the character's own occasion thumbnail
                    // is shown and the request sound plays; with it on, occasion numbers are
                    // cycled.
                    if (GameController.Instance.CheatOccasionId == 0)
                    {
                        if (!GameController.Instance.CharacterService.CheckIconEnabled)
                        {
                            AssistIconName = GameController.Instance.UserDataService.GetOccasionThumbnail(Character.AssistMode.OccasionId);

                        
                            GameController.Instance.SoundService.PlaySoundEffect("AssistRequest");

                        }
                        else
                        {
                            // Cycling steps every 3 seconds of game time. The first call shows
                            // occasion 1 and stores the time, say 10; a call at 12.5 changes
                            // nothing; a call at 13 shows occasion 2.
                            if (LastUpdateTime == 0f)
                            {
                                Debug.Log("OccasionId = " + index);
                                AssistIconName = GameController.Instance.UserDataService.GetOccasionThumbnail(index++);
                                LastUpdateTime = UserDataService.GameTime;
                            }
                            else if (UserDataService.GameTime - LastUpdateTime >= 3f)
                            {
                                Debug.Log("OccasionId = " + index);
                                AssistIconName = GameController.Instance.UserDataService.GetOccasionThumbnail(index++);
                                LastUpdateTime = UserDataService.GameTime;
                            }
                        }
                    }
                    else{
                        AssistIconName = GameController.Instance.UserDataService.GetOccasionThumbnail(GameController.Instance.CheatOccasionId);
                    }

                  UpdateContent = true;
                  if(!hasSentTenjin){
                        if (Character.CharacterTypeInCharacter == "unique customer")
                        {
                              TenjinService.SendEvent(string.Format("assist_shopper_unique_shopper_show_bubble_{0}_lv{1}",
                                      GameController.Instance.CurrentBoutique.BoutiqueNameShort, UserDataService.UserData.UserLevel));
                        }
                        else if (Character.CharacterTypeInCharacter == "customer")
                        {
                              TenjinService.SendEvent(string.Format("assist_shopper_normal_shopper_show_bubble_{0}_lv{1}",
                                      GameController.Instance.CurrentBoutique.BoutiqueNameShort, UserDataService.UserData.UserLevel));
                        }
                        hasSentTenjin = true;
                    }

                    State = PopoverState.Assist;

                    // Only the plain mode latches the bubble. Cheat and cycling modes keep
                    // ShowHelpBubbleBefore false, so this block runs again and the icon can
                    // change.
                    if (GameController.Instance.CheatOccasionId == 0)
                    {
                        if (!GameController.Instance.CharacterService.CheckIconEnabled)
                        {
                            ShowHelpBubbleBefore = true;
                        }
                    }

                    // The info view is matched by CharacterCount rather than by reference. Its
                    // DataContext and follow target are cleared before its object is destroyed.
                    var characterInfo = GameController.Instance.CurrentCharacterInfoView;
                    if (characterInfo != null &&
                        characterInfo.CharacterView.Character.CharacterCount == Character.CharacterCount)
                    {
                        // hide character info if it is showing this character
                        characterInfo.DataContext = null;

                        var follow = characterInfo.Follow;
                        follow.Target = null;
                        UnityEngine.Object.Destroy(characterInfo.gameObject);
                        characterInfo = null;
                    }
                }

            }
            else if (Character.HasShopperAdvice() && !Character.Adviced && State != PopoverState.Waiting)
            {
                // Advice is offered only when no assist bubble applies and the character has not
                // been advised yet.
                State = PopoverState.Advice;
            }
            else if (State == PopoverState.Waiting && Character.NeedAssist)
            {
                if (!hasWait)
                {
                    State = PopoverState.Waiting;
                    hasWait = true;
                }
            }
            else
            {
                // Before any bubble has shown, this assigns None on every call; the setter
                // notifies only on a change. After a bubble, the first pass here latches hasNone,
                // and later calls leave State alone. A video-ad character leaving its bubble also
                // clears the controller's IsSpawningVideoAdCustomer.
                if (!hasNone)
                {
                    State = PopoverState.None;
                    if (ShowHelpBubbleBefore)
                    {
                        hasNone = true;
                    }
                    if (Character.HasVideoAd && ShowHelpBubbleBefore)
                    {
                        GameController.Instance.IsSpawningVideoAdCustomer = false;    
                    }
                }
            }
        }
    }

    /// <summary>
    /// None hides the action button, and Waiting means a staff task is pending. Assist, Advice and
    /// VideoAd each send a tap down a different path in DoAction.
    /// </summary>
    public enum PopoverState
    {
        None,

        Waiting,

        Assist,

        Advice,

        VideoAd,
    }

    #region data binding

    private PopoverState _state = PopoverState.None;

    public PopoverState State
    {
        get { return _state; }
        // Notifies State and ShowActionButton only on an actual change, so repeated assignments
        // from UpdateButton do not refresh the view.
        set
        {
            if (_state != value)
            {
                _state = value;
                RaisePropertyChanged(() => State);
                RaisePropertyChanged(() => ShowActionButton);
            }
        }
    }

    public bool ShowActionButton
    {
        get
        {
            return State != PopoverState.None;
        }
    }

    /// <summary>
    /// True for every state except None, the same test as ShowActionButton.
    /// </summary>
    public bool CanPerformAction
    {
        get
        {
            if (State == PopoverState.Waiting || State == PopoverState.Assist 
                || State == PopoverState.Advice || State == PopoverState.VideoAd)
            {
                return true;
            }
            return false;
        }
    }

    private ICommand _ActionCommand;

    public ICommand ActionCommand
    {
        // The command is created once, on first access, and reused by the view's binding.
        get { return _ActionCommand ?? (_ActionCommand = new MvxCommand(DoAction)); }
    }

    private string _assistIconName = default(string);

    public string AssistIconName
    {
        get { return _assistIconName; }
        // Notifies on every assignment, even when the name is the same.
        set
        {
            _assistIconName = value;
            RaisePropertyChanged(() => AssistIconName);
        }
    }

    private bool _updateContent = default(bool);

    public bool UpdateContent
    {
        get { return _updateContent; }
        set
        {
            _updateContent = value;
            RaisePropertyChanged(() => UpdateContent);
        }
    }

    private UserDataService.Reward _ShowRewardRequest = default(UserDataService.Reward);

    public UserDataService.Reward ShowRewardRequest
    {
        get { return _ShowRewardRequest; }
        set
        {
            _ShowRewardRequest = value;
            RaisePropertyChanged(() => ShowRewardRequest);
        }
    }

    #endregion

    private bool _ShowText = default(bool);

    public bool ShowText
    {
        get { return _ShowText; }
        set
        {
            _ShowText = value;
            RaisePropertyChanged(() => ShowText);
        }
    }

    /// <summary>
    /// Game time of the last icon step in cycling mode; 0 means no step has been taken yet.
    /// </summary>
    float LastUpdateTime;

    protected override bool DoClose()
    {
        return base.DoClose();
    }
}

/// <summary>
/// The constructor sets only the user data service; List and the subscriptions exist only after
/// Init is called.
/// </summary>
public class FurnitureListViewModel: BaseViewModel
{
    public FurnitureListViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
    }

    public OurMallGame.Models.DB.UserSlot UserSlot 
    {
        get;
        private set;
    }

    public IEnumerable<OmgFurniture> EmptyFurnitures
    {
        get;
        private set;
    }

    private FurnitureCollectionViewMode _Mode;

    public FurnitureCollectionViewMode Mode
    {
        get { return _Mode; }
        // Notifies Mode and CanDoNormalAction on every assignment, since CanDoNormalAction depends
        // on the mode.
        private set 
        {
            _Mode = value;
            RaisePropertyChanged(() => Mode); //重新設定data binding
            RaisePropertyChanged(() => CanDoNormalAction);
        }
    }

    private FurnitureViewModel _SelectedItem;

    public FurnitureViewModel SelectedItem
    {
        get { return _SelectedItem; }
        set
        {
            _SelectedItem = value;
            RaisePropertyChanged(() => SelectedItem);
        }
    }

    public System.Collections.ObjectModel.ObservableCollection<FurnitureViewModel> List
    {
        get;
        private set;
    }

    /// <summary>
    /// Sets Normal mode and mirrors it into the furniture service, then wraps the service's current
    /// list in view models. It then writes a line of time values to the transaction log. Finally it
    /// subscribes to list changes, mode-change messages and the service's CanDoNormalAction.
    /// </summary>
    public void Init()
    {
		Mode = FurnitureCollectionViewMode.Normal;
		GameController.Instance.FurnitureService.FurnitureCollectionViewMode = Mode;
        List = new System.Collections.ObjectModel.ObservableCollection<FurnitureViewModel>(
			GameController.Instance.FurnitureService.FurnitureList.Select(x => new FurnitureViewModel(this, x))
		);

        // A comma-joined line of the wall clock, the unbiased time and its offset, and the
        // game-time values, passed to the transaction log with true.
        AppDelegate.TimeLog.LogToTransactionFile(string.Join(",", new string[]{"Furniture", 
                DateTime.Now.ToString(), UnbiasedTime.Instance.Now().ToString(),
                UnbiasedTime.Instance.timeOffset.ToString(),
                EvdaFen.GameTime.Time.ToString(),
                EvdaFen.GameTime.ElapsedOfflineGameTime.ToString(),
                EvdaFen.GameTime.CurrentGameTime.ToString(),
                EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).ToString(),
                EvdaFen.GameTime.Calculated.ToString(),
            }), true);

        // 索引資料更新
        AddDisposable(
            GameController.Instance.FurnitureService.FurnitureList.WeakSubscribe(OnUserFurnitureCollectionChanged)
        );
		// Mode changes arrive as messages, which OnChangeMode handles.
		this.Subscribe<FurnitureCollectionViewChangeModeMessage>(OnChangeMode);

        AddDisposable(
            GameController.Instance.FurnitureService.WeakSubscribe(
                () => GameController.Instance.FurnitureService.CanDoNormalAction, OnCanDoNormalActionChange)
        );

       
	}

    /// <summary>
    /// Passes on the service's change so bindings re-read this view model's CanDoNormalAction.
    /// </summary>
    private void OnCanDoNormalActionChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(() => CanDoNormalAction);
    }



    /// <summary>
    /// True only in Normal or Stock mode and while the service allows normal actions; Move and
    /// Build make it false.
    /// </summary>
    public bool CanDoNormalAction
    {
        get
        {
            return (Mode == FurnitureCollectionViewMode.Normal || Mode == FurnitureCollectionViewMode.Stock) &&
                GameController.Instance.FurnitureService.CanDoNormalAction;
        }
    }

    /// <summary>
    /// Resets the service's mode to None before base disposal, so the service no longer reports
    /// this list's mode.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        GameController.Instance.FurnitureService.FurnitureCollectionViewMode = FurnitureCollectionViewMode.None;
        base.Dispose(disposing);
    }


    /// <summary>
    /// Clears the selection first so the previous item does not carry over, then stores the slot
    /// and empty furniture from the message. The previous mode is kept so that going from Build to
    /// Normal removes the placeholders. Move and Build select the item wrapping message.Furniture,
    /// or null when none matches.
    /// </summary>
    private void OnChangeMode(FurnitureCollectionViewChangeModeMessage message)
    {
        SelectedItem = null;
        UserSlot = message.UserSlot;
        EmptyFurnitures = message.EmptyFurnitures; 



        var prevMode = Mode;
		Mode = message.ChangeTo;
		GameController.Instance.FurnitureService.FurnitureCollectionViewMode = Mode;

		switch (Mode)
		{
		case FurnitureCollectionViewMode.Normal:
            if (prevMode == FurnitureCollectionViewMode.Build)
            {
                GameController.Instance.FurnitureService.RemoveAllPlaceHolder();
            }
			break;
		case FurnitureCollectionViewMode.Move:
			SelectedItem = List.FirstOrDefault(x => x.FurnitureNew == message.Furniture);
			break;
		case FurnitureCollectionViewMode.Stock:
			break;
        case FurnitureCollectionViewMode.Build:
            SelectedItem = List.FirstOrDefault(x => x.FurnitureNew == message.Furniture);
			break;
		}           
    }

    //自己的virtual furniture增減時
    protected void OnUserFurnitureCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Edits run on the main thread. Add wraps the new items and appends them. Remove drops the
        // first wrapper for each removed furniture, and First throws InvalidOperationException if
        // none matches. Any other action, such as Reset, throws NotImplementedException.
        InvokeOnMainThread(() =>
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    var add = e.NewItems.Cast<OmgFurniture>()
                        .Select(x => new FurnitureViewModel(this, x));
                    List.AddRange(add);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (OmgFurniture userFurniture in e.OldItems)
                    {
                        List.Remove(List.First(x => x.FurnitureNew == userFurniture));   
                    }
                    break;
                default:
                throw new NotImplementedException(e.Action.ToString());
            }
        });
    }
}
