/*
 * Drives the main menu's popup queue and the enter/leave hooks for its contest, boost, map and
 * popup states. DoPopup takes one state from GameController's QueuePopupService and opens the
 * matching panel. Most panels' close callbacks call DoPopup again, so queued states show one at a
 * time until an Empty state returns the menu to Normal. The slot panel and characters are hidden
 * on entering a popup or contest state and restored on leaving, using the saved _slotBarIsActive
 * flag. Other methods open single panels with close callbacks, start bundle downloads on
 * background threads, handle the Android back key and hide cameras for a snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Amib.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen;
using EvdaFen.Threading;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;
using OurMallGame.Models;
using EvdaFen.Services.SaveToGallery;
using Cirrious.MvvmCross.Plugins.UserInteraction;

public partial class MainMenuViewModel : BaseViewModel
{
    /// <summary>
    /// Takes one state off the popup queue and handles it; obj is the caller's previous-state
    /// string, passed on to the profile and club panels. Most branches chain by calling DoPopup
    /// from the panel's close callback. Some branches make no further call: Levelup when the level
    /// equals the join-club level, QuestAutoStartBTest, ContestStarted when the contest is entered,
    /// and the video-ad branches when their conditions fail.
    /// </summary>
    public void DoPopup(string obj)
    {
        // A paused menu skips the queue entirely, so nothing is dequeued and no UI is changed.
        if (IsPaused)
            return;

        // Stops when the GameController instance converts to false; everything below reads its
        // services.
        if (!(bool)GameController.Instance) return;
        // While a popup shows, the slot bar is hidden and locked (CanHide false);
        // OnLeavePopupState unlocks it and restores its visibility.
        SlotPanel.IsShow = false;
        SlotPanel.CanHide = false;

        GameController.Instance.CharacterService.HideCharacters();

        // Only one state is dequeued per call; the rest stay queued until a close callback calls
        // DoPopup again.
        OurMallGame.Services.QueuePopupService.QueuePopupState popupState = GameController.Instance.QueuePopupService.DequeuePopupState();

        // An empty queue ends the chain: the menu returns to Normal unless it is already there,
        // and any interstitial ad earned by an earlier panel is tried once.
        if (popupState == QueuePopupService.QueuePopupState.Empty)
        {
            if(_state != MainState.Normal)
                StateService.Instance.GoToNormalState();

            if (ShowAdsAfterGoNormalState)
            {
                 GameController.Instance.TryWaitAndShowInterstitalAds();
                // Cleared right after the attempt so the ad request isn't repeated on the next
                // empty queue.
                ShowAdsAfterGoNormalState = false;
            }
        }
        else if (popupState == QueuePopupService.QueuePopupState.Levelup)
        {
            // The level config is refreshed even when no level-up panel follows, so later XP bar
            // reads use the current level.
            CurrentLevelConfig = UserDataService.GetLevelConfig(UserDataService.UserData.UserLevel);
            // lastLevelUp tracks the last level shown; the panel appears only when the stored
            // level is higher. For example, lastLevelUp 4 and UserLevel 5 shows the panel and sets
            // lastLevelUp to 5 on close.
            if (lastLevelUp < UserDataService.UserData.UserLevel)
            {
                // The XP bar bindings are refreshed before the panel opens, so the bar already
                // shows the new level behind it.
                RaisePropertyChanged(() => XpBarLabelText);
                RaisePropertyChanged(() => XpBarProgress);

                this.ShowViewModel<LevelUpPanelViewModel>(null, null, t =>
                {
                    ShowAdsAfterGoNormalState = true;
                    lastLevelUp = UserDataService.UserData.UserLevel;
                    DoPopup(0);
                });

                GameController.Instance.SoundService.PlaySoundEffect("LevelUp", false);
            }
            else
            {
                // Int32.Parse throws if the config value isn't an integer. When the level equals
                // the join-club level, nothing is called from here and the queue is not advanced.
                if (UserDataService.UserData.UserLevel != Int32.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialJoinClubLevel)))
                {
                    DoPopup(0);
                }
            }
        }
        else if (popupState == QueuePopupService.QueuePopupState.QuestReward)
        {
            // Any open AlertView is closed first so the reward panel isn't shown alongside it.
            var alert = UnityEngine.Object.FindObjectOfType<AlertView>();
            if (alert != null)
            {
                alert.DoClose();
            }

            this.ShowViewModel<QuestRewardViewModel>(null, null, t =>
            {
                ShowAdsAfterGoNormalState = true;
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.QuestAutoStart)
        {
            // The new quest id is read before ResetNewQuest clears it; reversing these two calls
            // would lose the id.
            var currentAutoStartId = GameController.Instance.QuestService.GetNewQuestId();
            GameController.Instance.QuestService.ResetNewQuest();
            var quest = GameController.Instance.QuestService.GetQuest(currentAutoStartId);
            if (quest != null)
            {
                // The quest is marked as no longer new before any dialog check, so it loses the
                // flag even when its dialog is skipped.
                quest.IsNew = false;

                // A quest whose open dialog can't be played moves straight on to the next queued
                // state.
                if (!this.UserDataService.CanPlayDialog(quest.OpenDialogId))
                {
                    DoPopup(0);
                    return;
                }

                var welcomeParam = new SingleAvatarDialogViewModel.Parameters()
                {
                    SlideShowId = quest.OpenDialogId,
                };

                this.ShowViewModel<SingleAvatarDialogViewModel>(welcomeParam, null, t =>
                {
                    DoPopup(0);
                });

                // These three calls run right after the dialog is opened, not when it closes. A
                // TaskPanelShow state is added to the queue so the quest panel can follow the
                // dialog.
                GameController.Instance.QuestService.RegisterAutoStartQuestId(currentAutoStartId);
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.TaskPanelShow);
                StatisticsService.LogNewQuestOpened(quest.QuestId);
            }

        }
        else if (popupState == QueuePopupService.QueuePopupState.QuestAutoStartBTest)
        {
            // Fixed quest id used by this branch, looked up through GetQuestRaw instead of
            // GetQuest.
            var autoStartId = 6465;
            var quest = GameController.Instance.QuestService.GetQuestRaw(autoStartId);
            if (quest != null)
            {
                if (!this.UserDataService.CanPlayDialog(quest.OpenDialogId))
                {
                    DoPopup(0);
                    return;
                }

                SingleAvatarDialogViewModel.Parameters welcomeParam = new SingleAvatarDialogViewModel.Parameters()
                {
                    SlideShowId = quest.OpenDialogId,
                };

                // Closing this dialog moves to the dress-up state for the staff with character id
                // 1 and queues a QuestAutoStart, without calling DoPopup. Any exception there is
                // logged and swallowed, so the queue is left as it was at that point.
                this.ShowViewModel<SingleAvatarDialogViewModel>(welcomeParam, null, t =>
                {
                    try
                    {
                        OurMallGame.Services.StaffCharacter staff = GameController.Instance.CharacterService.GetStaffByCharacterId(1);
                        OurMallGame.Services.StateService.Instance.GoToFashionDressUpStaffState(staff);
                        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestAutoStart);
                    }
                    catch (Exception)
                    {
                        UnityEngine.Debug.Log("<color=red>Caught Exception</color>");
                    }
                });
            }
        }
        else if (popupState == QueuePopupService.QueuePopupState.QuestPanelShow)
        {
            this.ShowViewModel<QuestPanelViewModel>(null, null, t =>
            {
               DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.CrossPromoGreeting)
        {
            // Dialogs in both cross-promo branches are opened with SlideShowId -1.
            SingleAvatarDialogViewModel.Parameters welcomeParam = new SingleAvatarDialogViewModel.Parameters()
            {
                SlideShowId = -1
            };

            this.ShowViewModel<SingleAvatarDialogViewModel>(welcomeParam, null, t =>
            {
                // The queue continues only from CrossPromoService's callback, after
                // CheckHaveFinishData reports back, not directly on dialog close.
                CrossPromoService.CheckHaveFinishData(() =>
                {
                    DoPopup(0);
                });
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.CrossPromoFarewell)
        {
            SingleAvatarDialogViewModel.Parameters welcomeParam = new SingleAvatarDialogViewModel.Parameters()
            {
                SlideShowId = -1
            };
            this.ShowViewModel<SingleAvatarDialogViewModel>(welcomeParam,null, t =>
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.TaskPanelShow)
        {
            this.ShowViewModel<QuestPanelViewModel>(null, null, t =>
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.SmartAds)
        {
            this.ShowViewModel<SmartAdsPanelViewModel>(null, null, t =>
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.SpecialDeal)
        {
            this.ShowViewModel<SpecialDealViewModel>(null, null, t =>
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.DealCollectorPanel)
        {
            // The two deal collector states differ only in their parameters: pageNumber -1 with
            // the stamping animation, or pageNumber 0 without it.
            DealCollectorPanelViewModel.Params param = new DealCollectorPanelViewModel.Params();
            param.pageNumber = -1;
            param.showStampingAnimation = true;
            this.ShowViewModel<DealCollectorPanelViewModel>(param, null, t =>
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.DealCollectorPanelNoStamping)
        {
            DealCollectorPanelViewModel.Params param = new DealCollectorPanelViewModel.Params();
            param.pageNumber = 0;
            param.showStampingAnimation = false;
            this.ShowViewModel<DealCollectorPanelViewModel>(param, null, t =>
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.SalesReport)
        {
            this.ShowViewModel<SalesReportPanelViewModel>(null, null, t =>
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.ReturningSalesReport)
        {
            this.ShowViewModel<ReturningSalesReportPanelViewModel>(null, null, t =>
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.ContestWinner)
        {
            this.ShowViewModel<ContestWinnerPanelViewModel>(null, null, t =>
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.ContestResult)
        {
            // The result panel opens only when the contest service has results waiting; otherwise
            // the queue moves on without showing anything.
            if (GameController.Instance.ContestService.ContestResultPopupDataQueue.Count > 0)
            {
                this.ShowViewModel<ContestResultPanelViewModel>(null, null, t =>
                {
                    DoPopup(0);
                });
            }
            else
            {
                DoPopup(0);
            }
        }
        else if (popupState == QueuePopupService.QueuePopupState.ContestStarted)
        {
            // The close result is cast to bool, which throws if it is null or not a bool.
            // TryShowContestStartedPopup runs on every close. The queue continues only when the
            // player did not go to the contest.
            this.ShowViewModel<ContestStartedPanelViewModel>(null, null, IsGoContest =>
            {                
                TryShowContestStartedPopup();
                if (!(bool)IsGoContest)
                {
                    DoPopup(0);
                }
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.Profile)
        {
            // avoid failed to show after restore
            if (!ChatService.IsConnected || ClubService.ClubStatus == ClubStatus.DISCONNECTED)
            {
                // When chat isn't connected or the club status is DISCONNECTED, the social media
                // services are registered again before the profile opens.
                Setup.RegisterSocialMediaService();
            }

            ProfilePanelViewModel.Params profilePanelViewModelParams = new ProfilePanelViewModel.Params();
            // The panels in the profile and club branches receive obj as their previous state. A
            // non-null close result is turned into a string and passed back into DoPopup, so the
            // next queued panel receives it as its previous state.
            profilePanelViewModelParams.PreviousState = obj;

            this.ShowViewModel<ProfilePanelViewModel>(profilePanelViewModelParams, null, t =>
            {
                if (t != null)
                {
                    // will go to the state that opend profile, e.g., InventoryState
                    DoPopup(t.ToString());
                }
                else 
                    DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.ClubInfoEdit)
        {
            ClubInfoEditViewModel.Params clubInfoEditViewModelParams = new ClubInfoEditViewModel.Params();
            clubInfoEditViewModelParams.PreviousState = obj;

            this.ShowViewModel<ClubInfoEditViewModel>(clubInfoEditViewModelParams, null, t =>
            {
                if (t != null)
                {
                    // will go to the state that opend profile, e.g., InventoryState
                    DoPopup(t.ToString());
                }
                else 
                    DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.ClubFind)
        {
            ClubFindPanelViewModel.Params clubFindPanelViewModelParams = new ClubFindPanelViewModel.Params();
            clubFindPanelViewModelParams.PreviousState = obj;

            this.ShowViewModel<ClubFindPanelViewModel>(clubFindPanelViewModelParams, null, t =>
                {
                    if (t != null)
                    {
                        // will go to the state that opend profile, e.g., InventoryState
                        DoPopup(t.ToString());
                    }
                    else 
                        DoPopup(0);
                });
        }
        else if (popupState == QueuePopupService.QueuePopupState.ClubCreate)
        {
            ClubCreatePanelViewModel.Params createParam = new ClubCreatePanelViewModel.Params();
            // The club create panel takes the previous state through its FROM field instead of
            // PreviousState.
            createParam.FROM = obj;
            this.ShowViewModel<ClubCreatePanelViewModel>(createParam, null, t =>
                {
                    if (t != null)
                    {
                        // will go to the state that opend profile, e.g., InventoryState
                        DoPopup(t.ToString());
                    }
                    else 
                        DoPopup(0);
                });
        }
        else if (popupState == QueuePopupService.QueuePopupState.ClubInfo)
        {
            // Logs the selected club id through LogError, then opens the info panel for that same
            // id.
            GameController.Instance.LogError("ClubService.SelectedClubId: " + ClubService.SelectedClubId);

            ClubInfoPanelViewModel.Params clubInfoPanelViewModelParams = new ClubInfoPanelViewModel.Params();
            clubInfoPanelViewModelParams.clubId = ClubService.SelectedClubId;
            clubInfoPanelViewModelParams.PreviousState = obj;

            this.ShowViewModel<ClubInfoPanelViewModel>(clubInfoPanelViewModelParams, null, t =>
                {
                    if (t != null)
                    {
                        // will go to the state that opend profile, e.g., InventoryState
                        DoPopup(t.ToString());
                    }
                    else 
                        DoPopup(0);
                });
        }
        else if (popupState == QueuePopupService.QueuePopupState.GooglePanelShow)
        {
            this.ShowViewModel<GooglePanelViewModel>(null, null, t =>
                {
                    DoPopup(0);
                });
        }
        else if (popupState == QueuePopupService.QueuePopupState.JoinClub)
        {
            // int.Parse throws if the profile's user_level isn't numeric, before any popup is
            // opened.
            OurMallGame.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Join_Club", int.Parse(DynamoDBService.MyUserProfile.user_level));

            // Chat is closed and the status bar notified before the popup opens. ChangeLeader
            // notifies the status bar but leaves chat open.
            GameController.Instance.StatusBarViewModel.IsOpenChat = false;
            GameController.Instance.StatusBarViewModel.OnOpenPopup();
            SimplePopupViewModel.Parameter popupParams = new SimplePopupViewModel.Parameter();
            popupParams.Title = "Joined Club!";
            popupParams.Message = string.Format("Congratulations! You were accepted into {0}!", ClubService.MyClubInfo.ClubDisplayName);
            popupParams.Done = "Okay";
            // The popup reads its content from the static SimplePopupViewModel.Params, not from
            // the ShowViewModel argument (null here), so it must be set before the show call.
            SimplePopupViewModel.Params = popupParams;
            this.ShowViewModel<SimplePopupViewModel>(null, null, t =>
                {
                    DoPopup(0);
                });
        }
        else if (popupState == QueuePopupService.QueuePopupState.ChangeLeader)
        {
            GameController.Instance.StatusBarViewModel.OnOpenPopup();
            SimplePopupViewModel.Parameter popupParams = new SimplePopupViewModel.Parameter();
            popupParams.Title = "Leader Change!";
            popupParams.SubTitle = "Congratulations";
            popupParams.Message = string.Format("you are now the leader of {0}!", ClubService.MyClubInfo.ClubDisplayName);
            popupParams.Done = "Okay";
            SimplePopupViewModel.Params = popupParams;
            this.ShowViewModel<SimplePopupViewModel>(null, null, t =>
                {
                    DoPopup(0);
                });
        }
        else if (popupState == QueuePopupService.QueuePopupState.MysteryBox)
        {
            ShowMysteryPanel(0, () => 
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.DailySpecial)
        {
            ShowDailySpecial(() => 
            {
                DoPopup(0);
            });
        }
        else if (popupState == QueuePopupService.QueuePopupState.VideoAdOpeningDialog)
        {
            // Nothing is shown unless a positive dialog id is set and video-ad dialogs are
            // enabled. In that case no DoPopup call follows.
            if (GameController.Instance.VideoRequestOpenDialogId > 0 && GameController.Instance.EnableVideoAdDialog)
            {
                SingleAvatarDialogViewModel.Parameters welcomeParam = new SingleAvatarDialogViewModel.Parameters()
                {
                    SlideShowId = GameController.Instance.VideoRequestOpenDialogId,
                    AutoSwitchStatusBar = true
                };

                this.ShowViewModel<SingleAvatarDialogViewModel>(welcomeParam, null, t =>
                {
                    // The play action runs and the dialog id is cleared only when an action is
                    // set. With no action, the id keeps its value and the queue still advances.
                    if (GameController.Instance.PlayVideoAdAction != null)
                    {
                        GameController.Instance.PlayVideoAdAction();
                        GameController.Instance.VideoRequestOpenDialogId = 0;
                    }

                    DoPopup(0);
                });
            }
        }
        else if (popupState == QueuePopupService.QueuePopupState.VideoAdClosingDialog)
        {
            if (GameController.Instance.VideoRequestCloseDialogId > 0 && GameController.Instance.EnableVideoAdDialog)
            {
                SingleAvatarDialogViewModel.Parameters welcomeParam = new SingleAvatarDialogViewModel.Parameters()
                {
                    SlideShowId = GameController.Instance.VideoRequestCloseDialogId,
                    AutoSwitchStatusBar = true
                };

                this.ShowViewModel<SingleAvatarDialogViewModel>(welcomeParam, null, t =>
                {
                    // Same pattern for the closing dialog: the after-play action runs and the
                    // close id is reset to 0 only when the action is non-null.
                    if (GameController.Instance.AfterPlayVideoAdAction != null)
                    {
                        GameController.Instance.AfterPlayVideoAdAction();
                        GameController.Instance.VideoRequestCloseDialogId = 0;
                    }

                    DoPopup(0);
                });
            }
        }
    }
    
    /// <summary>
    /// Reverses DoPopup's setup: unlocks the slot bar, restores its saved visibility and shows the
    /// characters again.
    /// </summary>
    private void OnLeavePopupState()
    {
        SlotPanel.CanHide = true;
        SlotPanel.IsShow = _slotBarIsActive;

        GameController.Instance.CharacterService.ShowCharacters();
    }

    /// <summary>
    /// The cast throws InvalidCastException if the state change wasn't made with a
    /// ChangeToContestStateParameter. The slot bar's visibility is saved before it is hidden, so
    /// OnLeaveContestState can restore it.
    /// </summary>
    private void OnEnterContestState(ChangeStateBaseParameter param)
    {
        var stateParam = (ChangeToContestStateParameter)param;
        _slotBarIsActive = SlotPanel.IsShow;
        SlotPanel.IsShow = false;
        SlotPanel.CanHide = false;

        SelectedIndex = 3; // Contest Tab

        GameController.Instance.CharacterService.HideCharacters();
        ContestViewModel.OnEnter(stateParam.ContestId, stateParam.IsSnapshot);
        // Tap-to-close is turned off while in a contest, so OnTapScreen can't leave the state;
        // OnLeaveContestState turns it back on.
        GameController.Instance.CanClickToClose = false;
        StatusBar.ContestIndicatorViewModel.OnCanShowChanged(false);
    }

    private void OnLeaveContestState()
    {
        SlotPanel.IsShow = _slotBarIsActive;
        SlotPanel.CanHide = true;
        ContestViewModel.OnLeave();
        GameController.Instance.CharacterService.ShowCharacters();
        GameController.Instance.CanClickToClose = true;
    }

    /// <summary>
    /// Switches the boost panel to tips mode and returns both collection views to normal mode
    /// before selecting the boost tab.
    /// </summary>
    private void OnEnterBoostTipsState(ChangeStateBaseParameter param)
    {
        BoostUpPanelViewModel.ChnageToTipsBoostMode();
        Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));

        SelectedIndex = 5; // Boost Tab
    }

    /// <summary>
    /// SelectedIndex -1 clears the tab selection; every leave hook in this file except contest's
    /// uses it.
    /// </summary>
    private void OnLeaverBoostTipsState()
    {
        SelectedIndex = -1;
    }

    /// <summary>
    /// Same steps as the tips state, but in sold-out mode and on tab 6.
    /// </summary>
    private void OnEnterBoostSoldOutState(ChangeStateBaseParameter param)
    {
        BoostUpPanelViewModel.ChnageToSoldOutBoostMode();
        Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));

        SelectedIndex = 6; // SoldOut Tab
    }

    private void OnLeaverBoostSoldOutState()
    {
        SelectedIndex = -1;
    }

    /// <summary>
    /// switchingMap stays true for the whole map state and is cleared in OnLeaveMapState.
    /// </summary>
    private void OnEnterMapState(ChangeStateBaseParameter param)
    {
        GameController.Instance.switchingMap = true;

        Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));

        SelectedIndex = 4; // Map Tab
    }

    private void OnLeaveMapState()
    {
        GameController.Instance.switchingMap = false;
        SelectedIndex = -1;
    }

    /// <summary>
    /// Status bar popups always close first. The return to Normal needs every condition:
    /// tap-to-close allowed, not in Popup or Normal state, no decorate snapshot, and a
    /// multi-boutique panel that exists and isn't loading. A null panel therefore blocks the
    /// return.
    /// </summary>
    public void OnTapScreen()
    {
        StatusBar.CloseStatusBarPopups();

        if (GameController.Instance.CanClickToClose
            && _state != MainState.Popup
            && !GameController.Instance.MainMenuViewModel.DecorateViewModel.IsSnapShot
            && MultiBoutiquesPanelViewModel != null
            && !MultiBoutiquesPanelViewModel.IsLoading
            && _state != MainState.Normal)
        {
            StateService.Instance.GoToNormalState();
        }

        // The boost toggle is turned off on every tap, whether or not the state changed.
        EnableBoostToggle = false;
    }

    /// <summary>
    /// No close callback is given to ShowViewModel here; callBack travels inside the parameters for
    /// the loading panel to use.
    /// </summary>
    public void ShowFullScreenLoadingPanel(FullScreenLoadingPanelViewModel.LoadType loadType, int id, Action callBack)
    {
        var param = new FullScreenLoadingPanelViewModel.Parameters()
        {
            LoadType = loadType,
            Id = id,
            Callback = callBack
        };
        ShowViewModel<FullScreenLoadingPanelViewModel>(param);
    }
    
    /// <summary>
    /// Hides and locks the slot bar and hides the order close-up while the panel is open;
    /// IsMysteryPanelShowing marks this for other code.
    /// </summary>
    public void ShowMysteryPanel(int setId = 0, Action closeCallBack = null)
    {
        SlotPanel.IsShow = false;
        SlotPanel.CanHide = false;

        GameController.Instance.Log("Show Mystery: " + setId);
        GameController.Instance.IsMysteryPanelShowing = true;
        OrderViewModel.HideCloseUpAsset();
        // The callback is copied into a local so the close lambda uses the value from this call.
        var tempCallBack = closeCallBack;
        MysteryPanelViewModel.Parameters param = new MysteryPanelViewModel.Parameters();
        param.SelectedSetId = setId;
        this.ShowViewModel<MysteryPanelViewModel>(param, null, temp =>
            {
                // A paused menu or a GameController that converts to false stops the close
                // handling here.
                if(IsPaused)
                    return;

                if (!(bool)GameController.Instance) return;
                OrderViewModel.ShowCloseUpAsset();
                GameController.Instance.IsMysteryPanelShowing = false;
                // After closing, the order of choices is: the caller's callback first, then the
                // popup state if the controller allows it, and otherwise a return to Normal with
                // the characters shown. The MysteryBox queue state passes a callback, so it always
                // takes the first path.
                if (tempCallBack != null)
                {
                    tempCallBack();
                }
                else if (GameController.Instance.CanGoPopupState())
                {
                    StateService.Instance.GoToPopupState();
                }
                else
                {
                    if (CurrentState != MainState.Normal)
                        StateService.Instance.GoToNormalState();

                    GameController.Instance.CharacterService.ShowCharacters();
                }
            });
    }

    public void ShowIapPanel(CurrencyType Currency, int requiredAmount = 0, Action callback = null)
    {
        GameController.Instance.IsIapPanelShowing = true;
        OrderViewModel.HideCloseUpAsset();

        // The callback is kept in a field and read when the panel closes, so calling ShowIapPanel
        // again before then replaces the earlier callback.
        _onIapPanelClosedCallback = callback;

        IapPanelViewModel.Parameters param = new IapPanelViewModel.Parameters();
        param.CurrencyType = Currency;
        param.RequiredAmount = requiredAmount;

        this.ShowViewModel<IapPanelViewModel>(param, null, temp =>
            {
                // On close the close-up comes back and the callback runs before IsIapPanelShowing
                // is cleared, so the callback still sees the panel marked as showing.
                OrderViewModel.ShowCloseUpAsset();
                if (_onIapPanelClosedCallback != null)
                    _onIapPanelClosedCallback();
                GameController.Instance.IsIapPanelShowing = false;
            });
    }

    public void ShowUnlockPopup(string name, string thumbnail, string description, bool canOrder = false, bool canWear = false, Action cb = null)
    {
        // Unlike the IAP, requirement and capacity popups, the callback is captured in a local, so
        // overlapping unlock popups each keep their own callback.
        var _onUnlockPanelClosedCallback = cb;
        UnlockPopupViewModel.Parameters param = new UnlockPopupViewModel.Parameters();
        param.Name = name;
        param.Thumbnail = thumbnail;
        param.Description = description;
        param.CanOrderItem = canOrder;
        param.CanWearItem = canWear;

        this.ShowViewModel<UnlockPopupViewModel>(param, null, t =>
            {
                if (_onUnlockPanelClosedCallback != null)
                    _onUnlockPanelClosedCallback();
            });
    }

    public void ShowRequirementNotMetPopup(Action cb = null)
    {
        // Kept in a field, so a later call before this panel closes replaces the callback.
        _onRequirementNotMetPanelClosedCallback = cb;

        this.ShowViewModel<RequirementNotMetPanelViewModel>(null, null, t =>
            {
                if (_onRequirementNotMetPanelClosedCallback != null)
                    _onRequirementNotMetPanelClosedCallback();
            });
    }

    public void ShowContestIndicatorPopup(Action cb = null)
    {
        // The callback is stored in a field and not called here; the details are opened through
        // the contest indicator's command with a null parameter.
        _onContestIndicatorClosedCallback = cb;
        StatusBar.ContestIndicatorViewModel.ShowContestDetailsCommand.Execute(null);
    }

    public void ShowBuyCapacityPopup(int furnitureTypeId, Action cb = null)
    {
        // Same field pattern as the requirement popup: the newest call's callback is the one that
        // runs on close.
        _onCapacityPopupClosedCallback = cb;

        BuyCapacityPopupViewModel.Parameters param = new BuyCapacityPopupViewModel.Parameters();
        param.FurnitureTypeId = furnitureTypeId;
        this.ShowViewModel<BuyCapacityPopupViewModel>(param, null, t =>
            {
                if (_onCapacityPopupClosedCallback != null)
                    _onCapacityPopupClosedCallback();
            });
    }

    /// <summary>
    /// Passes the alert and both actions straight to ShowAlert, making it callable through this
    /// public method.
    /// </summary>
    public void HackShowAlert(Alert alert, Action confrim = null, Action cancell = null)
    {
        ShowAlert(alert, confrim, cancell);
    }

    /// <summary>
    /// The signature fits a PropertyChanged handler, and the defaults allow a direct call with no
    /// arguments. Nothing happens until the contest service is ready.
    /// </summary>
    private void _triggerContestBundleDownload(object sender = null, System.ComponentModel.PropertyChangedEventArgs e=null)
    {
        if (GameController.Instance.ContestService.IsContestServiceReady)
        {
            // The download runs on a background thread at lowest priority. The user level is read
            // when the work item runs, not when it is queued.
            ThreadService.StartThread("ContestService", () =>
            {
                GameController.Instance.OmgBundleUpdateService.EnterGameDownloadContests(UserDataService.UserData.UserLevel);
            }, WorkItemPriority.Lowest);
        }
    }

    private void _triggerSpecialDealBundleDownload()
    {
        // Runs only when all deals are to be shown early for review.
        if (GameController.Instance.ShowAllDealEarlyForReview)
        {
            ThreadService.StartThread("SpecialDeal", () =>
            {
                // Checked on the worker thread: with no early-unlock id list every deal bundle is
                // downloaded, otherwise only the early-unlock bundles.
                if (GameController.Instance.UnlockEarlyDealIds == null)
                {
                    GameController.Instance.OmgBundleUpdateService.DownloadwAllDealBundle();
                } 
                else 
                {
                    GameController.Instance.OmgBundleUpdateService.DownloadwUnlockEarlyDealBundle();
                }
            }, WorkItemPriority.Lowest);
        }
    }

    /// <summary>
    /// A Unity coroutine: it waits for the end of the current frame before setting IsInitialized,
    /// so the flag doesn't turn true until that frame finishes.
    /// </summary>
    IEnumerator MarkInitialize()
    {
        yield return new WaitForEndOfFrame();
        IsInitialized = true;
        GameController.Instance.Log("Init: " + GameTime.Time);
    }

    /// <summary>
    /// Back key priority: leave a non-Normal state, then turn off the boost toggle, then close
    /// chat, then hide the slot bar. Each press does at most one of these.
    /// </summary>
    public void AndroidBack()
    {
        if(_state != MainState.Normal)
        {
            // In Decorate state with the buy-capacity popup showing, the key is ignored here.
            if (_state == MainState.Decorate && BuyCapacityPopupViewModel.IsShowing)
            {
                return;
            }

            OnTapScreen();
        }
        else if(EnableBoostToggle)
        {
            EnableBoostToggle = false;
        }
        else if (GameController.Instance.StatusBarViewModel.IsOpenChat)
        {
            GameController.Instance.StatusBarViewModel.IsOpenChat = false;
        }
        else
        {
            // While the VIP level-up is showing, the back key does nothing in Normal state.
            if(GameController.Instance.IsVipLevelupShowing)
            {
                return;
            }

            if (SlotPanel.IsShow)
            {
                SlotPanel.IsShow = false;
            }
        }
    }

    /// <summary>
    /// Resolves ISaveToGalleryService from the MvvmCross container on first access and caches it in
    /// _galleryService.
    /// </summary>
    public ISaveToGalleryService GalleryService {
        get { 
            if (_galleryService == null)
            {
                _galleryService = Mvx.Resolve<ISaveToGalleryService>();
            }
            return _galleryService;
        }
    }

    /// <summary>
    /// Setting the value always raises PropertyChanged, even when it hasn't changed.
    /// </summary>
    public bool ShowTakeBoutiqueSnapShot 
    { 
        get
        {
            return _showTakeBoutiqueSnapShot;
        }
        set
        {
            _showTakeBoutiqueSnapShot = value;
            RaisePropertyChanged(() => ShowTakeBoutiqueSnapShot);
        }
    }

    /// <summary>
    /// The getter reads whether the profile has a club; the setter ignores the value and only
    /// raises PropertyChanged, so assigning anything makes bindings read the profile again.
    /// </summary>
    public bool ShowShareBoutiqueSnapshotButton
    {
        get
        {
            return DynamoDBService.MyUserProfile.HasClub;
        }
        set
        {
            RaisePropertyChanged(() => ShowShareBoutiqueSnapshotButton);
        }
    }
    
    
    public bool ShowBoutiqueSnapshotPreview 
    { 
        get{ return _showBoutiqueSnapshotPreview; }
        set 
        {
            _showBoutiqueSnapshotPreview = value;
            RaisePropertyChanged(() => ShowBoutiqueSnapshotPreview);
        }
    }

    /// <summary>
    /// Rebuilt from the current screen size on every read; on a 1080x1920 screen this gives Rect(0,
    /// 0, 1080, 1920).
    /// </summary>
    public Rect BoutiqueSnapshotRect
    {
        get
        {
            return new Rect(0f, 0f, Screen.width, Screen.height);
        }
    }
    /// <summary>
    /// Leaves only the ScreenCapturer's camera rendering, with a transparent solid-colour
    /// background, and returns an action that undoes this. The caller must invoke that action after
    /// the capture, or the other cameras stay off.
    /// </summary>
    private System.Action HideAllOtherCameras()
    {
        var currentCamera = GameController.Instance.ScreenCapturer.GetComponent<Camera>();
        Dictionary<Camera, bool> enableStates = new Dictionary<Camera, bool>();
        // These defaults are kept only if the capture camera isn't found in the loop; the restore
        // step would then not touch it, since it isn't in the dictionary.
        CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
        Color backgroundColor = new Color(0, 0, 0, 1);
        
        // turn off all state
        foreach(var c in Camera.allCameras)
        {
            if(c != currentCamera)
            {
                enableStates[c] = c.enabled;
                c.enabled = false;
            }
            else
            {
                enableStates[c] = c.enabled;
                clearFlags = c.clearFlags;
                backgroundColor = c.backgroundColor;

                c.clearFlags = CameraClearFlags.SolidColor;
                // Alpha 0 clears to transparent black, so the capture holds only what this camera
                // draws.
                c.backgroundColor = new Color(0, 0, 0, 0);
            }
        }

        // return restore state action
        return () => 
        {
            foreach(var c in enableStates)
            {
                var cam = c.Key;

                // The capture camera was never disabled, so only its clear flags and background
                // are restored; the others get their saved enabled state.
                if(cam != currentCamera)
                {
                    cam.enabled = c.Value;
                }
                else
                {
                    cam.clearFlags = clearFlags;
                    cam.backgroundColor = backgroundColor;
                }
            }
        };
    }
}
