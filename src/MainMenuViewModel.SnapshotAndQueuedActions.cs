/*
 * Runs the boutique snapshot flow and the main menu's queued popup handlers. Entering snapshot
 * mode saves the slot panel visibility, status bar type and world overlay camera state into
 * fields, then hides the UI. Leaving restores those same fields, so each enter must be paired with
 * one leave. Captured textures flow into the preview, where they are shared by upload, saved to
 * the gallery, or passed to a caller's callback. The popup handlers mostly advance the popup queue
 * through DoPopup, and a nested scope class gathers contest results and queues a result popup once
 * two images have loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame;
using OurMallGame.Data;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;
using Object = UnityEngine.Object;
using EvdaFen.IO;
using EvdaFen.Services.SaveToGallery;
using EvdaFen.Threading;

public partial class MainMenuViewModel : BaseViewModel {
  /// <summary>
  /// TAB_INDEX_MAX is the last member, so its integer value (7) equals the number of real tabs
  /// before it.
  /// </summary>
  public enum TabIndex {
    TAB_INDEX_ORDER,      //订单
    TAB_INDEX_DECORATE,   //布置
    TAB_INDEX_DRESSUP,    //搭配
    TAB_INDEX_CONTEST,    //比赛
    TAB_INDEX_MAP,        //左边mall截图
    TAB_INDEX_BOOST_TIPS, //是否搜索或者小材料提示
    TAB_INDEX_BOOST_SOLDOUT,  //是否快要卖完
    TAB_INDEX_MAX,        //上限
  }

  #region boutique snapshot

  /// <summary>
  /// Null marks that snapshot mode is not active; OnLeaveSnapshotBoutique resets the mode to it.
  /// </summary>
  public enum BoutiqueSnapshotMode {
    Null,
    Normal,
    Quest,
  }

  /// <summary>
  /// Each value it overwrites is first saved (_slotBarIsActive, prevBarType,
  /// beforeEnterSnapshotBoutiqueWorldOverlayCamera), and OnLeaveSnapshotBoutique reads those fields
  /// back. Entering twice without leaving would save the already hidden state and lose the
  /// original.
  /// </summary>
  private void OnEnterSnapshotBoutique(BoutiqueSnapshotMode mode) {
    CurrentBoutiqueSnapshotMode = mode;
    GameController.Instance.CharacterService.ShowCharacters(false);
    GameController.Instance.FurnitureService.CanSelectFurniture = false;
    GameController.Instance.SetSnapCamera(true);
    _slotBarIsActive = SlotPanel.IsShow;
    SlotPanel.IsShow = false;
    SlotPanel.CanHide = false;
    ShowMainMenuBar = false;
    prevBarType = GameController.Instance.StatusBarViewModel.CurrentStatusBarType;
    GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.None);
    GameController.Instance.CanClickToClose = false;

    // This throws if no object carries the WorldOverlayCamera tag or the object has no Camera
    // component.
    Camera worldOverlayCamera = GameObject.FindGameObjectWithTag("WorldOverlayCamera").GetComponent<Camera>();
    beforeEnterSnapshotBoutiqueWorldOverlayCamera = worldOverlayCamera.enabled;
    worldOverlayCamera.enabled = false;

    // The take-snapshot panel opens only after the scene and UI are set up for capture.
    OpenTakeBoutiqueSnapshotPanelCommand.Execute(null);
  }

  /// <summary>
  /// Clears _currentBoutiqueSnapshotCallback, so a callback set by EnterBoutiqueSnapshot lasts only
  /// one snapshot session.
  /// </summary>
  private void OnLeaveSnapshotBoutique() {
    CurrentBoutiqueSnapshotMode = BoutiqueSnapshotMode.Null;
    _currentBoutiqueSnapshotCallback = null;
    GameController.Instance.CharacterService.ShowCharacters(true);
    GameController.Instance.FurnitureService.CanSelectFurniture = true;
    GameController.Instance.SetSnapCamera(false);
    SlotPanel.IsShow = _slotBarIsActive;
    // CanHide is always restored to true rather than to a saved value, because entry
    // unconditionally set it to false.
    SlotPanel.CanHide = true;
    ShowMainMenuBar = true;
    GameController.Instance.StatusBarViewModel.SetStatus(prevBarType);
    GameController.Instance.CanClickToClose = true;

    Camera worldOverlayCamera = GameObject.FindGameObjectWithTag("WorldOverlayCamera").GetComponent<Camera>();
    worldOverlayCamera.enabled = beforeEnterSnapshotBoutiqueWorldOverlayCamera;
  }

  /// <summary>
  /// Commands in this file are created on first access and then cached in their backing field, so
  /// every access returns the same instance.
  /// </summary>
  public ICommand FirstOpenTakeBoutiqueSnapshotPanelAndHideUICommand {
    get {
      return this._firstOpenTakeBoutiqueSnapshotPanelAndHideUICommand
        ?? (_firstOpenTakeBoutiqueSnapshotPanelAndHideUICommand = new MvxCommand<BoutiqueSnapshotMode>(
          (mode) => OnEnterSnapshotBoutique(mode)
        ));
    }
  }

  public ICommand OpenTakeBoutiqueSnapshotPanelCommand {
    get {
      return this._openTakeBoutiqueSnapshotPanelCommand
        ?? (_openTakeBoutiqueSnapshotPanelCommand = new MvxCommand(
          () => {
            // The two panel flags are kept mutually exclusive: the take panel and the preview
            // panel never both show.
            ShowBoutiqueSnapshotPreview = false;
            ShowTakeBoutiqueSnapShot = true;
          })
        );
    }
  }

  public ICommand OpenBoutiqueSnapshotPreviewCommand {
    get {
      return this._openBoutiqueSnapshotPreviewCommand
        ?? (_openBoutiqueSnapshotPreviewCommand = new MvxCommand(
          () => {
            ShowTakeBoutiqueSnapShot = false;
            ShowBoutiqueSnapshotPreview = true;
          })
        );
    }
  }

  /// <summary>
  /// Hides both panels and leaves snapshot mode without using the texture or calling the callback.
  /// </summary>
  public ICommand CancelTakeBoutiqueSnapshotPanelCommand {
    get {
      return this._cancelTakeBoutiqueSnapshotPanelCommand
         ?? (_cancelTakeBoutiqueSnapshotPanelCommand = new MvxCommand(
           () => {
             ShowBoutiqueSnapshotPreview = false;
             ShowTakeBoutiqueSnapShot = false;

             OnLeaveSnapshotBoutique();
           })
        );
    }
  }

  public Texture2D BoutiqueSnapshotTexture {
    get { return _boutiqueSnapshotTexture; }
    set {
      _boutiqueSnapshotTexture = value;
      this.RaisePropertyChanged(() => BoutiqueSnapshotTexture);
    }
  }

  public ICommand BoutiqueSnapshotCommand {
    get {
      return this._boutiqueSnapshotCommand ?? (_boutiqueSnapshotCommand = new MvxCommand(
        () => {
          // HideAllOtherCameras returns a restore delegate, and both the success and the failure
          // branch call it, so the cameras come back even when the capture fails.
          var restoreCameras = this.HideAllOtherCameras();
          GameController.Instance.ScreenCapturer.CaptureScreen(BoutiqueSnapshotRect,
            (tex) => {
              restoreCameras();
              // Storing the texture raises PropertyChanged before the preview opens, so the
              // preview binds to the new image.
              BoutiqueSnapshotTexture = tex;
              OpenBoutiqueSnapshotPreviewCommand.Execute(null);
            }, 
            () => {
              restoreCameras();
              ShowAlert(
                AlertFactory.Create("Snapshot fail", "Snapshot fail", false, "Okay")
              );
            }
          );

        }
      ));
    }
  }

  public ICommand ShareBoutiqueSnapshotCommand {
    get {
      return this._shareBoutiqueSnapshotCommand ?? (_shareBoutiqueSnapshotCommand = new MvxCommand(
        () => {
          // Does nothing unless a capture exists and the AskForAdvice dialog is available.
          if (BoutiqueSnapshotTexture != null && AskForAdvice != null) {
            AskForAdvice.DefaultText = "Like this boutique?";
            // An ActiveContestId of 0 means no active contest; the title is used only when that
            // contest exists and is a boutique contest, otherwise the generic prompt stays.
            if (GameController.Instance.StatusBarViewModel.ContestIndicatorViewModel.ActiveContestId != 0) {
              var contest = GameController.Instance.ContestService.GetContest(GameController.Instance.StatusBarViewModel.ContestIndicatorViewModel.ActiveContestId);
              if (contest != null && contest.IsBoutiqueContest) {
                AskForAdvice.DefaultText = string.Format("Like this boutique for {0}?", contest.Title);
              }
            }
            AskForAdvice.DefaultBtnText = string.Format("Share to {0}", ClubService.MyClubInfo.ClubDisplayName);
            // The dialog's send action is wired to OnSendAdvice, which uploads the current
            // BoutiqueSnapshotTexture.
            AskForAdvice.OnSendAdvice = OnSendAdvice;
            AskForAdvice.Enabled = true;
          }
        }
      ));
    }
  }

  #region AskForAdvice
  /// <summary>
  /// The dialog is disabled before the upload starts. The current time string is passed to
  /// UploadImage alongside the texture.
  /// </summary>
  private void OnSendAdvice(string obj) {
    GameController.Instance.MainMenuViewModel.AskForAdvice.Enabled = false;

    var now = UnbiasedTime.Instance.Now().ToString();
    GameController.Instance.ContestService.UploadImage(BoutiqueSnapshotTexture, now, false, (success, url) => {
      if (success) {
        // On success the uploaded URL becomes orgPath, and the thumbnail path is always empty from
        // this call.
        OnSendAdviceFinish(LoadingStatus.SUCCESS, url, string.Empty);
      } else {
        // On failure only a network alert is shown, with an empty onOk handler, and the dialog
        // stays disabled.
        ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), onOk: () => {
        });
      }
    });
  }

  private void OnSendAdviceFinish(LoadingStatus status, string orgPath, string thumbPath) {
    if (status == LoadingStatus.SUCCESS) {
      ShowAlert(AlertFactory.CreateCustomAlert("SUBMITTED", string.Empty));

      // The share payload joins the advice text and both paths with ";;". For example, FinalText
      // "Nice" with url "U" and an empty thumb gives "Nice;;U;;".
      GameController.Instance.StatusBarViewModel.ShareBoutiqueCommand.Execute(GameController.Instance.MainMenuViewModel.AskForAdvice.FinalText + ";;" + orgPath + ";;" + thumbPath);
    } else {
      ShowAlert(AlertFactory.CreateCustomAlert("Upload failed", "Pleade try again later..."));
    }
  }
  #endregion

  /// <summary>
  /// A successful save shows an alert. Only its OK handler clears the texture, leaves snapshot mode
  /// through the cancel command, and reports the snapshot to the quest service.
  /// </summary>
  public ICommand SaveBoutiqueSnapshotCommand {
    get {
      return this._saveBoutiqueSnapshotCommand ?? (_saveBoutiqueSnapshotCommand = new MvxCommand(
        () => {
          SaveToGallery(() => {
            ShowAlert(AlertFactory.CreateBoutiqueSnapshotSavedAlert(),
              onOk: () => {
                BoutiqueSnapshotTexture = null;
                CancelTakeBoutiqueSnapshotPanelCommand.Execute(null);
                
                GameController.Instance.QuestService.TakeSnapshotBoutique(GameController.Instance.CurrentBoutiqueId);
              });
          }, () => {
            ShowAlert(AlertFactory.Create("Snapshot fail", "Snapshot fail", false, "Okay"));
          });
        }
      ));
    }
  }

  /// <summary>
  /// Both callbacks are optional. A null texture or any exception during encoding, writing or
  /// gallery saving invokes onCaptureFail, and onCaptured runs only after all three steps finish.
  /// </summary>
  private void SaveToGallery(Action onCaptured = null, Action  onCaptureFail = null ) {
    if (BoutiqueSnapshotTexture != null) {
      try {
        byte[] val = BoutiqueSnapshotTexture.EncodeToPNG();
        // The file name uses the milliseconds elapsed since DateTime.MinValue. This keeps repeated
        // saves in the temporary folder from sharing a name unless they fall within the same
        // millisecond.
        string text = StoragePath.Instance.GetTemporaryPath(new string[]
                {
                    string.Format("BoutiqueSnapshot_{0}.jpg", DateTime.UtcNow.Subtract(DateTime.MinValue).TotalMilliseconds)
                });
        File.WriteAllBytes(text, val);
        GalleryService.SaveImageToPhotoAlbum(text);
        if (onCaptured != null)
          onCaptured();
      }
      catch (Exception) {
        if (onCaptureFail != null)
          onCaptureFail();
      }
    } else if (onCaptureFail != null)
      onCaptureFail();
  }


  public BoutiqueSnapshotMode CurrentBoutiqueSnapshotMode {
    get {
      return _currentBoutiqueSnapshotMode;
    }
    set {
      _currentBoutiqueSnapshotMode = value;
      this.RaisePropertyChanged(() => CurrentBoutiqueSnapshotMode);
    }
  }

  /// <summary>
  /// Public entry point into snapshot mode. The callback is stored before the command runs and is
  /// cleared again by OnLeaveSnapshotBoutique.
  /// </summary>
  public void EnterBoutiqueSnapshot(BoutiqueSnapshotMode mode = BoutiqueSnapshotMode.Normal, Action<Texture2D> callback = null) {
    _currentBoutiqueSnapshotCallback = callback;

    FirstOpenTakeBoutiqueSnapshotPanelAndHideUICommand.Execute(mode);
  }

  /// <summary>
  /// Hides both panels, hands the texture to the stored callback if one is set, and notifies the
  /// quest service, both only when a capture exists. It then leaves snapshot mode, which also drops
  /// the callback.
  /// </summary>
  public void OnBoutiqueSnapshotConfirmed() {
    ShowBoutiqueSnapshotPreview = false;
    ShowTakeBoutiqueSnapShot = false;

    if (BoutiqueSnapshotTexture != null) {
      //if we need callback, execute it (ex: change walpaper)
      if (_currentBoutiqueSnapshotCallback != null) {
        _currentBoutiqueSnapshotCallback(BoutiqueSnapshotTexture);
      }

      //if it's triggered by a quest, notify quest service
      GameController.Instance.QuestService.TakeSnapshotBoutique(GameController.Instance.CurrentBoutiqueId);
    }

    OnLeaveSnapshotBoutique();
  }


  public ICommand OkBoutiqueSnapshotCommand {
    get {
      return this._okBoutiqueSnapshotCommand
        ?? (_okBoutiqueSnapshotCommand = new MvxCommand(
          OnBoutiqueSnapshotConfirmed));
    }
  }
  #endregion

  #region ActionWhenQueueIsEmpty

  /// <summary>
  /// 开始准备，跳至商店
  /// </summary>
  private void EmptyAction000(object t) {
    // Records the user's current level in lastLevelUp before continuing the popup queue.
    ShowAdsAfterGoNormalState = true;
    lastLevelUp = UserDataService.UserData.UserLevel;
    DoPopup();
  }


  /// <summary>
  /// 明日DRESS
  /// </summary>
  private void EmptyAction00001(object t) {
    ShowAdsAfterGoNormalState = true;
    DoPopup();
  }

  /// <summary>
  /// DRESS摆放完成
  /// </summary>
  private void EmptyAction00002(object t) {
    DoPopup();
  }

  /// <summary>
  /// 第一次DRESS完成，自动打开撒旦的引座力
  /// </summary>
  private static void EmptyAction00003(object t) {
    // Unlike the other handlers here, this one does not call DoPopup. It switches to the dress-up
    // state for the staff member with character id 1 and queues a QuestAutoStart popup, and any
    // exception is only logged.
    try {
      var staff = GameController.Instance.CharacterService.GetStaffByCharacterId(1);
      StateService.Instance.GoToFashionDressUpStaffState(staff,0,0,0);
      GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestAutoStart);
    }
    catch (Exception) {
      Debug.Log("<color=red>Caught Exception</color>");
    }
  }


  /// <summary>
  /// 第一次撒旦的演讲完成
  /// </summary>
  private void EmptyAction00004(object t) {
    DoPopup();
  }

  /// <summary>
  /// 24小时以后回归GAME
  /// </summary>
  private void EmptyAction00006(object t) {
    // DoPopup is deferred until CrossPromoService reports back through its callback.
    CrossPromoService.CheckHaveFinishData(() => {
      DoPopup();
    });
  }


  /// <summary>
  /// 第一次DRESS指导完成
  /// </summary>
  private void EmptyAction00007(object t) {
    DoPopup();
  }

  /// <summary>
  /// R导购告知比赛开始
  /// </summary>
  private void EmptyAction00008(object t) {
    DoPopup();
  }

  /// <summary>
  /// 经理告知比赛开始
  /// </summary>
  private void EmptyAction00009(object t) {
    DoPopup();
  }

  /// <summary>
  /// 进入矿山NPC告知玩家比赛开始
  /// </summary>
  private void EmptyAction00010(object t) {
    DoPopup();
  }

  /// <summary>
  /// 进入冰雪岛NPC告知玩家比赛开始
  /// </summary>
  private void EmptyAction00011(object t) {
    DoPopup();
  }

  /// <summary>
  /// 导购玩游戏报名面板弹出
  /// </summary>
  private void EmptyAction00012(object t) {
    DoPopup();
  }

  /// <summary>
  /// 比赛达到BASE要求弹出
  /// </summary>
  private void EmptyAction00013(object t) {
    DoPopup();
  }

  /// <summary>
  /// 七日未玩弹出
  /// </summary>
  private void EmptyAction00015(object t) {
    DoPopup();
  }

  /// <summary>
  /// 经理发起换装
  /// </summary>
  private void EmptyAction00016(object t) {
    DoPopup();
  }

  /// <summary>
  /// 经理发1类型升级奖励邮件
  /// </summary>
  private void EmptyAction00017(object t) {
    DoPopup();
  }

  /// <summary>
  /// 经理发2类型升级奖励邮件
  /// </summary>
  private void EmptyAction00018(object t) {
    DoPopup();
  }

  /// <summary>
  /// 经理引导换装
  /// </summary>
  private void EmptyAction00019(object t) {
    DoPopup();
  }

  /// <summary>
  /// 经理发送经理完成升级信
  /// </summary>
  private void EmptyAction00020(object t) {
    DoPopup();
  }

  //2步引导
  private void EmptyAction00021() {
    DoPopup();
  }

  //3步引导
  private void EmptyAction00022() {
    DoPopup();
  }

  /// <summary>
  /// The ad action runs only if one is set, and its dialog id is reset to 0 after it runs. DoPopup
  /// runs in either case.
  /// </summary>
  private void EmptyAction1150(object t) {
    if (GameController.Instance.PlayVideoAdAction != null) {
      GameController.Instance.PlayVideoAdAction();
      GameController.Instance.VideoRequestOpenDialogId = 0;
    }
    DoPopup();
  }

  /// <summary>
  /// Same pattern as EmptyAction1150, for the after-ad action and its close dialog id.
  /// </summary>
  private void EmptyAction1151(object t) {
    if (GameController.Instance.AfterPlayVideoAdAction != null) {
      GameController.Instance.AfterPlayVideoAdAction();
      GameController.Instance.VideoRequestCloseDialogId = 0;
    }
    DoPopup();
  }

  #endregion

  #region Conditionfire
  /// <summary>
  /// The argument must be a boxed bool: the cast throws on null or any other type. The queue
  /// advances only when the value is false, after the contest-started check.
  /// </summary>
  private void Condition000(object IsGoContest){
    //看看有沒有contest 可能status change也開了 
    TryShowContestStartedPopup();
    if (!(bool)IsGoContest) {
      DoPopup();

    }
  }

  #endregion

  #region contestfire

  /// <summary>
  /// A non-null argument is passed to DoPopup as its string form; null uses the parameterless
  /// overload. The four handlers that follow behave the same way.
  /// </summary>
  private void SendAPoint0000(object t) {
    if (t != null) {
      DoPopup(t.ToString());
    } else {
      DoPopup();
    }
  }

  private void SendAPoint0001(object t) {
    if (t != null) {
      DoPopup(t.ToString());
    } else {
      DoPopup();
    }
  }

  private void SendAPoint0002(object t) {
    if (t != null) {
      DoPopup(t.ToString());
    } else {
      DoPopup();
    }
  }

  private void SendAPoint0003(object t) {
    if (t != null) {
      DoPopup(t.ToString());
    } else {
      DoPopup();
    }
  }

  private void SendAPoint0004(object t) {
    if (t != null) {
      DoPopup(t.ToString());
    } else {
      DoPopup();
    }
  }

  #endregion


  /// <summary>
  /// Holds a contest together with the view model so that UserContestScope can reach both from its
  /// callback.
  /// </summary>
  private sealed class ContestScope {
    internal Contest contest;
    internal MainMenuViewModel viewModel;

    public ContestScope() {
    }
  }

  private sealed class UserContestScope {
    internal UserContest userContest;
    internal MainMenuViewModel.ContestScope contestScope;

    public UserContestScope() {
    }

    /// <summary>
    /// Callback for a contest and top-ten refresh; on failure it only logs. On success it builds
    /// result data and starts two image loads, and the popup is queued only when both loads
    /// succeed.
    /// </summary>
    internal void OnContestAndTopTenUpdated(bool success, int errorCode) {
      if (success) {
        //然后算分 算boss 排名前10的人
        int score = ContestService.GetScore(this.userContest.Ranking,
              this.userContest.TotalUser, this.contestScope.contest.BasePercent);
        List<ContestService.TopTenData> topTen = GameController.Instance.ContestService.GetTopTenList(this.contestScope.contest);
        ContestService.TopTenData winnerData;
        // With no top-ten entries, a placeholder winner is used with rank 1, score 100 and record
        // id 1.
        if (topTen != null && topTen.Count > 0) {
          winnerData = topTen[0];
        } else {
          winnerData = new ContestService.TopTenData();
          winnerData.Rank = 1;
          winnerData.Score = 100;
          winnerData.ImagePath = "http://static.example/public/icon/android.png";
          winnerData.RecordId = 1;
        }

        ContestService.ResultPopupData data = new ContestService.ResultPopupData();
        data.Contest = this.contestScope.contest;
        data.UserContest = this.userContest;
        data.WinnerData = winnerData;
        data.Score = score;
        // The reward flags come from CanShowGoodGreatRewardInResult with indices 0, 2 and 1,
        // assigned to gem, coin and item respectively.
        data.IsGemRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(this.contestScope.contest, 0);
        data.IsCoinRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(this.contestScope.contest, 2);
        data.IsItemRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(this.contestScope.contest, 1);

        Item item = this.contestScope.viewModel.UserDataService.GetItem(this.contestScope.contest.RewardGreatValue);
        data.RewardItem = item;


        // loadedCount is shared by both load callbacks. Whichever callback succeeds second sees 2
        // and is the only one that adds the data and queues the popup, so a single failed load
        // means no result popup.
        int loadedCount = 0;

        UIThreadDispatcher.Instance.EnqueueOnMainThread(ContestService.LoadImageAsyncEnumerator(this.userContest.ServerRecordId,
            this.userContest.SubmittedPath,
            (int rid, bool load_success, byte[] rawData) => {
              if (load_success) {
                loadedCount += 1;
                data.UserSubmittedImageRaw = rawData;

                if (loadedCount == 2) {
                  GameController.Instance.ContestService.ContestResultPopupDataQueue.Add(data);
                  Debug.Log("Result Popup Load Success");
                  GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
                  // The queued ContestResult state is entered right away only if the controller
                  // allows a popup state now; otherwise it stays queued.
                  if (GameController.Instance.CanGoPopupState()) {
                    StateService.Instance.GoToPopupState();
                  }
                }

              }
            }
            ));




        //讀取WINNER頭像
        UIThreadDispatcher.Instance.EnqueueOnMainThread(ContestService.LoadImageAsyncEnumerator(winnerData.RecordId,
            winnerData.ImagePath,
            (int rid, bool load_success, byte[] rawData) => {
              if (load_success) {
                loadedCount += 1;
                data.WinnerImageRaw = rawData;

                if (loadedCount == 2) {
                  GameController.Instance.ContestService.ContestResultPopupDataQueue.Add(data);
                  Debug.Log("Result Popup Load Success");
                  GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
                  if (GameController.Instance.CanGoPopupState()) {
                    StateService.Instance.GoToPopupState();
                  }
                }

              }
            })
          );
      } else {
        Debug.Log("Cannot load ContestResult, UpdateContestAndTopTen Fail");
      }
    }
  }
}
