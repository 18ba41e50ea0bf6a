/*
 * Holds the main menu's developer cheat actions, its immediate-mode debug panels, its bound menu
 * commands and the state machine that moves the menu between modes. Most cheats and commands
 * follow one pattern: queue a popup state on the popup queue service, then ask the state service
 * to go to the popup state. ChangeState reacts to change-state messages received through the
 * subscription made in RegChangeStateMessage. It runs the leave handler of the current state, may
 * refuse the move for network or cheat reasons, then records the previous state and runs the enter
 * handler of the new one. ViewDidLoad starts session work: cross-promotion checks, bundle
 * downloads, analytics and the first quest's auto-start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Amib.Threading;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using DG.Tweening;
using EvdaFen.Net;
using EvdaFen.Services.Chartboost;
using EvdaFen.Threading;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;
using Cirrious.CrossCore;

public partial class MainMenuViewModel : BaseViewModel
{
    /// <summary>
    /// Builds and queues a contest result popup for each contest the user submitted to but has not
    /// been rewarded for. The contest data is refreshed first, and both images are loaded before
    /// the popup is queued.
    /// </summary>
    public void CheatShowContestResultPopup()
    {
        // A row qualifies only if it has a submitted image path and Rewarded is 0, so collected or
        // never-submitted contests are skipped.
        List<UserContest> uncollectUserContestList = UserDataService.GetUserContestTable().Where(x => x.SubmittedPath != null && x.Rewarded == 0).ToList();
        List<Contest> validContestList = new List<Contest>();
        foreach (UserContest userContest in uncollectUserContestList)
        {
            // User contests whose contest definition cannot be found locally are dropped here and
            // never reach the loop below.
            Contest contest = GameController.Instance.ContestService.GetContest(userContest.ContestId);
            if (contest != null)
            {
                validContestList.Add(contest);
            }
        }

        // This only logs; the loop below does nothing for an empty list anyway.
        if(validContestList.Count == 0)
        {
            Debug.Log("Cannot load ContestResult, No uncollected Contests");
        }

        if (validContestList.Count > 0)
        {
            foreach (var contest in validContestList)
            {
                // The user contest is fetched again by contest id rather than reused from the
                // filtered list, and a null result skips that contest without any log.
                UserContest userContest = GameController.Instance.ContestService.GetUserContest(contest.ContestId);
                if (userContest != null)
                {
                    // Everything after this runs in the asynchronous callback, so popups for
                    // several contests can be queued in any order as their refreshes finish.
                    GameController.Instance.ContestService.UpdateContestAndTopTen(contest, (success, errorCode) =>
                    {
                        if (success)
                        {
                            // The score is derived from the user's ranking, the total number of
                            // users and the contest's base percent, all read when the callback
                            // runs.
                            int userScore = ContestService.GetScore(userContest.Ranking, userContest.TotalUser, contest.BasePercent);
                            List<ContestService.TopTenData> topTenDataList = GameController.Instance.ContestService.GetTopTenList(contest);
                            ContestService.TopTenData topTenData;
                            // When the top-ten list is null or empty, placeholder winner data is
                            // built so the popup still has a winner image to load: rank 1, score
                            // 100, record id 1.
                            if (topTenDataList != null && topTenDataList.Count > 0)
                            {
                                topTenData = topTenDataList[0];
                            }
                            else
                            {
                                topTenData = new ContestService.TopTenData();
                                topTenData.Rank = 1;
                                topTenData.Score = 100;
                                topTenData.ImagePath = "http://icons.example/public/icon/android.png";
                                topTenData.RecordId = 1;
                            }

                            ContestService.ResultPopupData resultPopupData = new ContestService.ResultPopupData();
                            resultPopupData.Contest = contest;
                            resultPopupData.UserContest = userContest;
                            resultPopupData.WinnerData = topTenData;
                            resultPopupData.Score = userScore;
                            // The second argument picks which reward kind is checked; each flag is
                            // paired with its own code: 0 for gems, 2 for coins and 1 for items.
                            resultPopupData.IsGemRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(contest, 0);
                            resultPopupData.IsCoinRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(contest, 2);
                            resultPopupData.IsItemRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(contest, 1);
                            // The reward item is looked up by the contest's great-reward value,
                            // whether or not the item flag above is set.
                            Item item = UserDataService.GetItem(contest.RewardGreatValue);
                            resultPopupData.RewardItem = item;
                            // This counter is shared by the two image callbacks below. Whichever
                            // load finishes second sees 2 and queues the popup. Example: the user
                            // image loads (count 1), then the winner image loads (count 2), so the
                            // popup is queued once. If either load fails, the count stays below 2
                            // and no popup is queued.
                            int loadedCount = 0;
                            UIThreadDispatcher.Instance.EnqueueOnMainThread(ContestService.LoadImageAsyncEnumerator(userContest.ServerRecordId, userContest.SubmittedPath, (rid, load_success, rawData) =>
                            {
                                if (load_success)
                                {
                                    loadedCount++;
                                    resultPopupData.UserSubmittedImageRaw = rawData;
                                    // Only the second successful load reaches this block, and by
                                    // then both image fields on the shared popup data are filled.
                                    if (loadedCount == 2)
                                    {
                                        GameController.Instance.ContestService.ContestResultPopupDataQueue.Add(resultPopupData);
                                        Debug.Log("Result Popup Load Success");
                                        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
                                        // When CanGoPopupState returns false, the popup state is
                                        // still enqueued but no transition is requested here.
                                        if (GameController.Instance.CanGoPopupState())
                                        {
                                            StateService.Instance.GoToPopupState();
                                        }
                                    }
                                }
                            }));
                            // Loads the winner image the same way as the user image; this callback
                            // sets only the winner field.
                            UIThreadDispatcher.Instance.EnqueueOnMainThread(ContestService.LoadImageAsyncEnumerator(topTenData.RecordId, topTenData.ImagePath, (rid, load_success, rawData) =>
                            {
                                if (load_success)
                                {
                                    loadedCount++;
                                    resultPopupData.WinnerImageRaw = rawData;
                                    if (loadedCount == 2)
                                    {
                                        GameController.Instance.ContestService.ContestResultPopupDataQueue.Add(resultPopupData);
                                        Debug.Log("Result Popup Load Success");
                                        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
                                        if (GameController.Instance.CanGoPopupState())
                                        {
                                            StateService.Instance.GoToPopupState();
                                        }
                                    }
                                }
                            }));
                        }
                        else
                        {
                            Debug.Log("Cannot load ContestResult, UpdateContestAndTopTen Fail");
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Queues the contest-started popup only when there is a newest enterable contest; otherwise it
    /// only logs.
    /// </summary>
    public void CheatShowContestStartedPopup()
    {
        if (GameController.Instance.ContestService.NewestEnterableContest != null)
        {
            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestStarted);
            if (GameController.Instance.CanGoPopupState())
            {
                StateService.Instance.GoToPopupState();
            }
        }
        else
        {
            Debug.Log("No new enterable contests");
        }
    }

    /// <summary>
    /// Queues the sales report popup unconditionally and moves to the popup state only when the
    /// controller allows it.
    /// </summary>
    public void CheatShowSalesReportPopup()
    {
        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SalesReport);
        if (GameController.Instance.CanGoPopupState())
        {
            StateService.Instance.GoToPopupState();
        }
    }


    #region Dev GUI

    /// <summary>
    /// Immediate-mode panel that is redrawn on every GUI pass, so its input text and the contest
    /// list live in fields between passes.
    /// </summary>
    [DevGUICallBack("Contest Requirement\nTester", 500, 500)]
    public void ContestRequirementTester()
    {
        GUILayout.Label("Cheating Contest List: " + cheatingContestList);
        // The contest table is read once and cached in reversed table order, so the database query
        // does not run on every redraw.
        if (_contestList == null)
        {
            _contestList = UserDataService.Connection.Table<Contest>().ToList();
            _contestList.Reverse();
        }

        GUILayout.Label("CheatContestId");
        // The text field holds at most 100 characters, and its value is written back each pass so
        // typing persists.
        CheatContestIds = GUILayout.TextField(CheatContestIds, 100);
        // Input is a comma-separated list of ids. Example: "12, 15,abc" is trimmed to "12", "15"
        // and "abc"; 12 and 15 are handled if they exist, and "abc" is skipped silently because
        // TryParse fails.
        if (CreateGUIButton("Cheat Add Contest Button") && CheatContestIds != string.Empty)
        {
            string[] contestIds = CheatContestIds.Split(',');
            foreach (string contestId in contestIds)
            {
                int cId;
                string trimContestId = contestId.Trim();
                if(int.TryParse(trimContestId, out cId))
                {
                    Contest c = UserDataService.GetContest(cId);
                    if (c != null)
                    {
                        // Valid ids are appended to the display string and to both cheat lists
                        // without a duplicate check, so entering an id twice adds it twice. The
                        // matching contest download is also requested.
                        cheatingContestList += cId + ",";
                        GameController.Instance.ContestService.CheatContestIds.Add(cId);
                        GameController.Instance.ContestService.CheatContestList.Add(c);
                        GameController.Instance.OmgBundleUpdateService.CheatDownloadContest(cId);
                    }
                    else
                    {
                        Debug.Log("no this contest : " + cId);
                    }
                }
            }
        }

        // Clears the display string and both cheat lists; contest downloads that were already
        // requested are not undone.
        if (CreateGUIButton("cleaar cheatingContestList"))
        {
            cheatingContestList = "";
            GameController.Instance.ContestService.CheatContestIds.Clear();
            GameController.Instance.ContestService.CheatContestList.Clear();
        }
    }

    /// <summary>
    /// Panel for tuning the camera close-up offset of the current product; it draws nothing outside
    /// play mode.
    /// </summary>
    [DevGUICallBack("Adjust\nAsset closeup", 300, 500)]
    public void AdjustAssetCloseup()
    {
        if(!Application.isPlaying)
        {
            return;
        }

        // Offsets are shown with two decimal places, which hides steps smaller than 0.005.
        GUILayout.Label("Offset x:" + GameController.Instance.currentProductCloseup.x.ToString("F2"));
        GUILayout.Label("Offset y:" + GameController.Instance.currentProductCloseup.y.ToString("F2"));
        GUILayout.Label("Offset z:" + GameController.Instance.currentProductCloseup.z.ToString("F2"));


        // Each button shifts one axis of the stored close-up vector by adjustValue and reapplies
        // the whole vector to the current close-up product. Zoom in lowers z and zoom out raises
        // it.
        if(CreateGUIButton("Zoom in"))
        {
            GameController.Instance.currentProductCloseup.z -= adjustValue;
            GameController.Instance.CloseUpCameraService.ApplyProductNewSetting(GameController.Instance.currentCloseupProduct, GameController.Instance.currentProductCloseup);
        }

        if (CreateGUIButton("Zoom out"))
        {
            GameController.Instance.currentProductCloseup.z += adjustValue;
            GameController.Instance.CloseUpCameraService.ApplyProductNewSetting(GameController.Instance.currentCloseupProduct, GameController.Instance.currentProductCloseup);
        }             

        // The x axis moves left when decreased and right when increased.
        if(CreateGUIButton("Move left"))
        {
            GameController.Instance.currentProductCloseup.x -= adjustValue;
            GameController.Instance.CloseUpCameraService.ApplyProductNewSetting(GameController.Instance.currentCloseupProduct, GameController.Instance.currentProductCloseup);
        }       

        if(CreateGUIButton("Move Right"))
        {
            GameController.Instance.currentProductCloseup.x += adjustValue;
            GameController.Instance.CloseUpCameraService.ApplyProductNewSetting(GameController.Instance.currentCloseupProduct, GameController.Instance.currentProductCloseup);
        }
        

        // The y axis moves up when increased and down when decreased.
        if(CreateGUIButton("Move Up"))
        {
            GameController.Instance.currentProductCloseup.y += adjustValue;
            GameController.Instance.CloseUpCameraService.ApplyProductNewSetting(GameController.Instance.currentCloseupProduct, GameController.Instance.currentProductCloseup);
        }
            

        if(CreateGUIButton("Move down"))
        {
            GameController.Instance.currentProductCloseup.y -= adjustValue;
            GameController.Instance.CloseUpCameraService.ApplyProductNewSetting(GameController.Instance.currentCloseupProduct, GameController.Instance.currentProductCloseup);
        }
    }

    /// <summary>
    /// Lists the customer characters available at the user's level as buttons; pressing one spawns
    /// that customer if its content is downloaded.
    /// </summary>
    [DevGUICallBack("Customer\nTester", 500, 500)]
    public void CustomerTester()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        // The filter needs the type to be customer and both the unlock and spawn levels to be at
        // or below the user's level. The list is cached on first draw, so a later level-up does
        // not refresh it until the field is cleared.
        if (characterList == null)
        {
            characterList = UserDataService.CharacterList.Where(x => x.CharacterType == "customer" && x.UnlockLevel <= UserDataService.UserData.UserLevel && x.SpawnLevel <= UserDataService.UserData.UserLevel).ToList();
        }

        foreach (var character in characterList)
        {
            if (CreateGUIButton(string.Format("ID: {0}, {1} ( Spawn lv: {2})", character.CharacterId, character.DisplayName, character.SpawnLevel)))
            {
                // Download status is checked using the character's unlock level, and a character
                // that is not downloaded only produces a warning.
                if (GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(character.UnlockLevel))
                {
                    GameController.Instance.CharacterService.AddCustomer(character);
                }
                else
                {
                    Debug.LogWarning("Item not Downloaded for character: " + character.DisplayName);
                }
            }
        }
    }

    /// <summary>
    /// Same as the customer panel but for staff characters, with no level filter; any staff
    /// character is listed regardless of the user's level.
    /// </summary>
    [DevGUICallBack("Staff\nTester", 500, 500)]
    public void StaffTester()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (staffList == null)
        {
            // Cached on first draw; later changes to the character list are not picked up.
            staffList = UserDataService.CharacterList.Where(x => x.CharacterType == "staff").ToList();
        }

        foreach (var character in staffList)
        {
            if (CreateGUIButton(string.Format("ID: {0}, {1} ( Req lv: {2} in shop {3})", character.CharacterId, character.DisplayName, character.UnlockLevel, character.BoutiqueId)))
            {
                if (GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(character.UnlockLevel))
                {
                    GameController.Instance.CharacterService.CreateStaff(character.CharacterId);
                }
                else
                {
                    Debug.LogWarning("Item not Downloaded for character: " + character.DisplayName);
                }
            }
        }
    }

    /// <summary>
    /// Previews any character in the orthographic dialog camera with chosen face and body animation
    /// ids.
    /// </summary>
    [DevGUICallBack("Dialog\nTester", 500, 500)]
    public void DialogTester()
    {

        if (CreateGUIButton(string.Format("TurnOffOrthographicCamera")))
        {
            GameController.Instance.TurnOffOrthographicCamera();
        }

        GUILayout.Label("Face Animation Id");
        // The field is rebuilt from the stored int on every pass and accepts at most 3 characters.
        // Input that fails to parse, such as "1a", leaves the stored id unchanged, so the field
        // reverts to it on the next pass.
        string fId = GUILayout.TextField(faceAnimationId.ToString(), 3);
        int fIdInt;
        if (int.TryParse(fId, out fIdInt))
        {
            faceAnimationId = fIdInt;
        }

        GUILayout.Label("Body Animation Id");
        fId = GUILayout.TextField(bodyAnimationId.ToString(), 3);
        if (int.TryParse(fId, out fIdInt))
        {
            bodyAnimationId = fIdInt;
        }

        // Unlike the other panels, this list is rebuilt on every pass and covers every character
        // type.
        var characters = UserDataService.CharacterList.ToList();
        foreach (var character in characters)
        {
            if (CreateGUIButton(string.Format("ID: {0}, {1} ( Req lv: {2} in shop {3})", character.CharacterId, character.DisplayName, character.UnlockLevel, character.BoutiqueId)))
            {
                GameController.Instance.TurnOnOrthographicCamera();

                // The first press creates one dialog character on the left. Later presses reuse it
                // and only swap which character it shows.
                if (c == null)
                {
                    c = GameController.Instance.CharacterService.CreateOthographicCharacter(
                        character.CharacterId,
                        DialogCharacter.DialogPosition.Left);
                }
                else
                {
                    c.ChangeCharacter(character.CharacterId, DialogCharacter.DialogPosition.Left);
                }
                GameController.Instance.OrthographicCameraSetup.ChangeToDialogMode();
                // Animation ids are converted to asset paths and played as the idle animation
                // after the camera switches to dialog mode.
                c.PlayIdleAnimation(AssetEfaService.GetAnimationPath(faceAnimationId), AssetEfaService.GetAnimationPath(bodyAnimationId));
            }
        }

    }

    #endregion

    #region Commands

    /// <summary>
    /// Each command is created on first access and cached in its backing field, so bindings always
    /// receive the same instance.
    /// </summary>
    public ICommand ShowProfileCommand
    {
        get
        {
            return _ShowProfileCommand ?? (_ShowProfileCommand = new MvxCommand(_DoShowProfile));
        }
    }

    /// <summary>
    /// The cheat restriction is checked before the network state, so a confirmed cheater sees only
    /// the cheat alert.
    /// </summary>
    void _DoShowProfile()
    {
        if (GameController.Instance.IsConfirmedCheat)
        {
            ShowAlert(AlertFactory.CreateCheatRestrictionAlert());
            return;
        }
        if (!NetworkStatus.HaveNetwork)
        {
            ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty));
        }
        else
        {
            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.Profile);
            // Closes the chat before the popup state is entered, after the profile popup is
            // already queued.
            GameController.Instance.StatusBarViewModel.ChatCloseCommand.Execute(true);
            StateService.Instance.GoToPopupState();
        }
    }

    public ICommand ShowSettingsCommand
    {
        get
        {
            return _showSettingsCommand ?? (_showSettingsCommand = new MvxCommand(_showSettings));
        }
    }

    /// <summary>
    /// Hides the slot panel and characters and marks the settings panel as showing before the
    /// settings view model is shown.
    /// </summary>
    void _showSettings()
    {
        SlotPanel.IsShow = false;
        GameController.Instance.IsSettingPanelShowing = true;
        GameController.Instance.CharacterService.HideCharacters();
        ShowViewModel<SettingsViewModel>();
    }

    public ICommand ShowHireStaffCommand
    {
        get
        {
            return _showHireStaffCommand ?? (_showHireStaffCommand = new MvxCommand(_showHireStaff));
        }
    }

    void _showHireStaff()
    {
        ShowAlert(AlertFactory.CreateComingSoonAlert());
    }

    /// <summary>
    /// The alert is shown only from the reset's completion callback, not when the command runs.
    /// </summary>
    public ICommand ResetCrossPromoCommand
    {
        get { return _resetCrossPromoCommand ?? (_resetCrossPromoCommand = new MvxCommand(() =>
            {
                CrossPromoService.ResetCrossPromo(() =>
                {
                    ShowAlert(AlertFactory.CreateCrossPromoteResetedAlert());
                });
            })); }
    }

    public ICommand ShowQuestCommand
    {
        get
        {
            return _showQuestCommand ?? (_showQuestCommand = new MvxCommand(() =>
            {
                // Clears the new-quest indicator as soon as the quest panel is requested.
                GameController.Instance.QuestService.ShowNewQuestIndicator = false;
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestPanelShow);

                // When already in the popup state, the queued entry is added without asking for
                // another transition.
                if (_state != MainState.Popup)
                {
                    StateService.Instance.GoToPopupState();
                }
            }));
        }
    }

    public ICommand ShowGoogleCommand
    {
        get
        {
            return _showGoogleCommand ?? (_showGoogleCommand = new MvxCommand(() =>
            {
                // Same flow as the quest command, but it queues the Google panel and leaves no
                // indicator to clear.
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.GooglePanelShow);

                if (_state != MainState.Popup)
                {
                    StateService.Instance.GoToPopupState();
                }
            }));
        }
    }

    public ICommand TabCommand
    {
        get
        {
            // Maps tab indices to states: 0 Order, 1 Decorate, 3 Contest, 4 Map, 5 BoostTips and 6
            // BoostSoldOut. Index 2 and any other value do nothing. Each branch requests a move
            // only when the menu is not already in that state.
            return _tabCommand ?? (_tabCommand = new MvxCommand<int>(tabIndex =>
            {
                if (tabIndex == 0)
                {
                    if (_state != MainState.Order)
                        StateService.Instance.GoToOrderState(0, 0, 0);
                }
                else if (tabIndex == 1)
                {
                    if (_state != MainState.Decorate)
                        StateService.Instance.GoToDecorateState(0, 0, 0, false, false);
                }
                else if (tabIndex == 3)
                {
                    if (_state != MainState.Contest)
                        StateService.Instance.GoToContestState(0, false);
                }
                else if (tabIndex == 4)
                {
                    if (_state != MainState.Map)
                        StateService.Instance.GoToMapState();
                }
                else if (tabIndex == 5)
                {
                    if (_state != MainState.BoostTips)
                    {
                        // Both boost tabs turn off the boost toggle before requesting their state.
                        EnableBoostToggle = false;
                        StateService.Instance.GoToBoostTipsState();
                    }
                }
                else if (tabIndex == 6)
                {
                    if (_state != MainState.BoostSoldOut)
                    {
                        EnableBoostToggle = false;
                        StateService.Instance.GoToBoostSoldOutState();
                    }
                }
            }));
        }
    }

    #endregion

    #region

    public MainState CurrentState
    {
        get { return _state; }
    }

    /// <summary>
    /// The subscription token is kept in a field so it stays referenced for as long as this view
    /// model holds it.
    /// </summary>
    private void RegChangeStateMessage()
    {
        this._changeStateToken = this.Subscribe<ChangeStateMessage>(this.OnChangeStateMessage);
    }

    void OnChangeStateMessage(ChangeStateMessage message)
    {
        ChangeState(message.Param, message.CallBack);
    }

    /// <summary>
    /// Central state transition. It runs the leave handler of the current state, checks whether the
    /// target is allowed, then updates the stored states and runs the enter handler of the target.
    /// </summary>
    void ChangeState(ChangeStateBaseParameter param, System.Action callBack)
    {
        // Status bar popups are closed on every request, even when the target equals the current
        // state.
        StatusBar.CloseStatusBarPopups(true);

        // A request for the current state skips both the leave and enter handlers, but the
        // callback below still runs.
        if (param.State != _state)
        {
            // Leave handlers run before the network and cheat checks, so a refused move to Contest
            // has already left the current state while _state still names it.
            switch (_state)
            {
                case MainState.Normal:
                    OnLeaveNormalState();
                    break;
                case MainState.Order:
                    OnLeaveOrderState();
                    break;
                case MainState.Decorate:
                    OnLeaveDecorateState();
                    break;
                case MainState.DressUpStaff:
                    OnLeaveDressUpStaffState();
                    break;
                case MainState.Popup:
                    OnLeavePopupState();
                    break;
                case MainState.Contest:
                    OnLeaveContestState();
                    break;
                case MainState.Map:
                    OnLeaveMapState();
                    break;
                // Profile shares the Map leave and enter handlers in both switches.
                case MainState.Profile:
                    OnLeaveMapState();
                    break;
                case MainState.BoostSoldOut:
                    OnLeaverBoostSoldOutState();
                    break;
                case MainState.BoostTips:
                    OnLeaverBoostTipsState();
                    break;
            }

            // Entering Contest without a network shows an alert and requests Normal instead. It
            // returns without updating _state or running the callback.
            if (param.State == MainState.Contest && !NetworkStatus.HaveNetwork)
            {
                ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty));
                StateService.Instance.GoToNormalState();
                return;
            }

            // A confirmed cheat blocks only the Contest state; it shows the alert and returns
            // without updating _state or running the callback.
            if (GameController.Instance.IsConfirmedCheat)
            {
                switch (param.State)
                {
                    case MainState.Contest:
                        ShowAlert(AlertFactory.CreateCheatRestrictionAlert());
                        return;
                    default:
                        break;
                }
            }
			

            // The previous state is recorded before the new one is stored, so enter handlers can
            // read where the menu came from.
            _preState = _state;
            _state = param.State;

            switch (_state)
            {
                case MainState.Normal:
                    OnEnterNormalState(param);
                    break;
                case MainState.Order:
                    OnEnterOrderState(param);
                    break;
                case MainState.Decorate:
                    OnEnterDecorateState(param);
                    break;
                case MainState.DressUpStaff:
                    OnEnterDressUpStaffState(param);
                    break;
                case MainState.Popup:
                    OnEnterPopupState(param);
                    break;
                case MainState.Contest:
                    OnEnterContestState(param);
                    break;
                case MainState.Map:
                    OnEnterMapState(param);
                    break;
                case MainState.Profile:
                    OnEnterMapState(param);
                    break;
                case MainState.BoostSoldOut:
                    OnEnterBoostSoldOutState(param);
                    break;
                case MainState.BoostTips:
                    OnEnterBoostTipsState(param);
                    break;
            }
        }

        // The callback runs only on paths that did not return early.
        if (callBack != null)
        {
            callBack();
        }
    }

    #endregion

    /// <summary>
    /// The nag button is shown only when the user has reached the NUX level and the resolved ads
    /// service reports a cached interstitial; otherwise it is hidden.
    /// </summary>
    private void UpdateNagButtonState()
    {
        var chartboost = Mvx.Resolve<IChartboostService>();
        if (UserDataService.UserData.UserLevel >= UserDataService.NUXLevel && chartboost != null && chartboost.HasCachedInterstitial())
        {
            ShowNagButton = true;
        }
        else
        {
            ShowNagButton = false;
        }
    }

    /// <summary>
    /// Stepped by the background loop in ViewDidLoad. Each yield hands control back so the loop can
    /// check for cancellation between steps. The yielded 0 and 1 only mark progress in the
    /// cancellation log.
    /// </summary>
    public IEnumerator DownloadBundleEnumerator()
    {
        GameController.Instance.OmgBundleUpdateService.BundleUpdaterService.nbus.UpdateThreadPoolsSetting();
        yield return 0;

        GameController.Instance.OmgBundleUpdateService.DownloadBundlePriority_new(UserDataService.UserData.UserLevel);
        Debug.Log("DownloadBundlePriority_new done");
        yield return 1;

        // The completion callback is empty, so the log line below runs straight after the call
        // returns, not when the downloads finish.
        GameController.Instance.OmgBundleUpdateService.CheckAndDownloadBundles(UserDataService.UserData.UserLevel, () =>
        {
        });
        Debug.Log("CheckAndDownloadBundles done");
    }

    /// <summary>
    /// Session start work for the main menu, run when the view has loaded.
    /// </summary>
    public void ViewDidLoad()
    {
        // The flag makes the cross-promotion check start at most once per view model instance.
        if (!_checkedCrossPromo)
        {
            _checkedCrossPromo = true;
            UIThreadDispatcher.Instance.ExecuteOnMainThread(CheckCrossPromo());
        }

        // Users at level 1 get no bundle download here. Above level 1, exactly one of the two
        // branches runs, depending on which bundle update service is in use.
        if (UserDataService.UserData.UserLevel > 1 && !GameController.Instance.OmgBundleUpdateService.UseNewBundleUpdateService)
        {
            GameController.Instance.OmgBundleUpdateService.DownloadLevelBundleStartGame(UserDataService.UserData.UserLevel);
            GameController.Instance.OmgBundleUpdateService.DownloadBundlePriority(UserDataService.UserData.UserLevel);
        }

        if (UserDataService.UserData.UserLevel > 1 && GameController.Instance.OmgBundleUpdateService.UseNewBundleUpdateService)
        {
            // The enumerator runs on a lowest-priority pooled thread. Each MoveNext runs one step
            // on that thread, and cancellation is checked only between steps, never during one.
            ThreadService.StartThread("downloadBundle", () =>
            {
                IEnumerator enumer = DownloadBundleEnumerator();
                while (enumer.MoveNext())
                {
                    if (SmartThreadPool.IsWorkItemCanceled)
                    {
                        Debug.Log("Cancelling download bundle enumer:" + enumer.Current);
                        break;
                    }
                }
            }, WorkItemPriority.Lowest);
        }

        // The special deal service may be absent, so its session start is skipped when null.
        if (GameController.Instance.SpecialDealService != null)
            GameController.Instance.SpecialDealService.OnStartSession();

        OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Enter Game", "1", 1);
        OmgGoogleAnalyticsService.Instance.StopLoadTimer();
        // The load timer is stopped before its timing is logged, and the first-launch flag is
        // passed along with it.
        OmgGoogleAnalyticsService.Instance.LogLoadTiming(isFirstLaunch);

        GameController.Instance.IsEnteredGame = true;

        // The auto-start is enqueued for the main thread only when quest 4001 is in the available
        // quest list.
        if (GameController.Instance.QuestService.AvailQuestIdList.Contains(4001))
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(AutoStartFirstQuest());
        }
    }

    /// <summary>
    /// Waits five seconds before checking whether the target quest for cross-promotion has come in.
    /// </summary>
    private IEnumerator CheckCrossPromo()
    {
        yield return new ContinueAfterSeconds(5.0f);
        CrossPromoService.CheckTargetQuestComeIn(GameController.Instance.QuestService);
    }

    /// <summary>
    /// Waits until the end of the frame, sets quest 4001 as the new quest and queues its auto-start
    /// popup. It then unlocks a fixed set of products and customizations and enters the popup
    /// state.
    /// </summary>
    IEnumerator AutoStartFirstQuest()
    {
        yield return new WaitForEndOfFrame();
        GameController.Instance.QuestService.SetNewQuestId(4001);
        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestAutoStartBTest);

        int[] boostProducts = new int[]
        {
            13843, 13844, 13845, 13846, 13847, 13848
        };
        foreach (int productId in boostProducts)
        {
            // Each listed product is looked up and passed to the unlock call with no null check on
            // the result.
            var product = UserDataService.GetProduct(productId);
            UserDataService.AddUserUnlockItem(product);
        }

        int[] nyanSkins = new int[]
        {
            8305, 8306, 8307, 8308, 8309, 8310, 8311, 8312,
            8313, 8314, 8315, 8316, 8317, 8318, 8319, 8320,
            8321, 8322, 8323, 8324, 8325, 8326, 8327, 8328,
            8329, 8330, 8331, 8332, 8333, 8334, 8335, 8336,
            8337, 8338
        };
        foreach (int skinId in nyanSkins)
        {
            // Each listed customization is looked up and unlocked the same way, also without a
            // null check.
            var youCust = UserDataService.GetYouCustomization(skinId);
            UserDataService.AddUserUnlockItem(youCust);
        }

        StateService.Instance.GoToPopupState();

        yield break;
    }

    /// <summary>
    /// Shows the reset alert one frame later and passes the callback to the alert.
    /// </summary>
    IEnumerator ShowSorryResetAlert(System.Action cb)
    {
        yield return new WaitForEndOfFrame();
        ShowAlert(AlertFactory.CreateSorryResetAlert(), cb);
    }

    /// <summary>
    /// Waits one frame, then tries the automatic Google Play sign-in only when the controller
    /// allows a login attempt.
    /// </summary>
    IEnumerator AutoSignInGooglePlay()
    {
        yield return new WaitForEndOfFrame();
        if (GameController.Instance.CanTryGoogleLogin)
        {
            GameController.Instance.OmgGooglePlayGameServices.AutoSignInGooglePlay();
        }
    }
}
