/*
 * Keeps the dressup screen's state in bindable properties and drives a dressup manager through
 * preview, snapshot sharing and the enter, leave and close lifecycle. Most setters store a value
 * and then raise a change notification so bound views update. A preview equips an item through the
 * manager for a short time, and cancelling it reloads the saved outfit; both refresh the element
 * view models whose items were worn before or after. Init must run before OnEnter, which uses the
 * AskForAdvice it sets. OnEnter subscribes to status-bar popups and OnLeave removes that handler,
 * saves, and runs CloseCommand. DoClose then releases the manager, so later preview and camera
 * calls do nothing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using OurMallGame.Services;
using OurMallGame.Models;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Efa;
using OurMallGame.Models.DB;
using UnityEngine;
using System.Collections;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel{

    /// <summary>
    /// OnLeave and DoClose read this mode to pick the contest cleanup and the analytics event to
    /// log.
    /// </summary>
    public DressupModeEnum DressupMode
    {
        get { return _dressupMode; }
        set
        {
            _dressupMode = value;
            RaisePropertyChanged(() => DressupMode);
        }
    }

	public DressupTabTypeEnum DressupTabType
	{
		get { return _dressupTabType; }
		set
		{
			_dressupTabType = value;
			RaisePropertyChanged(() => DressupTabType);
		}
	}

	public AssetSortOrder AssetSortOrder
	{
		get { return _assetSortOrder; }
		set
		{
			_assetSortOrder = value;
			RaisePropertyChanged(() => AssetSortOrder);
		}
	}
	public AssetSortOrder LastAssetSortOrder
	{
		get { return _lastAssetSortOrder; }
		set
		{
			_lastAssetSortOrder = value;
			RaisePropertyChanged(() => LastAssetSortOrder);
		}
	}
    
	public bool FilterEnabled
	{
		get { return _filterEnabled; }
		set
		{
			_filterEnabled = value;
			RaisePropertyChanged(() => FilterEnabled);
		}
	}

	public bool ShowFilter
	{
		get { return _ShowFilter; }
		set
		{
			_ShowFilter = value;
			RaisePropertyChanged(() => ShowFilter);
		}
	}

	public bool ShowRemoveAll
	{
		get { return _ShowRemoveAll; }
		set
		{
			_ShowRemoveAll = value;
			RaisePropertyChanged(() => ShowRemoveAll);
		}
	}
	
	public IList<IDressupObject> DressupObjects 
    {
        get { return _dressupObjects; }
    }

    public DressupElementViewModel SelectedGemUnlock
    {
        get { return _selectedGemUnlock; }
    }	

    public ElementViewModel SelectedElementViewModel
    {
		get { return _selectedElementViewModel; }
    }

    /// <summary>
    /// Init sets this to Fashion each time the screen is set up.
    /// </summary>
    public DressupTabEnum SelectedTab { 
		get { 
			return _selectedTab; 
		}
		set { 
			_selectedTab = value;
			RaisePropertyChanged(()=>SelectedTab);
		}		
	}

	public bool ShowShareButton
	{
		get { return _ShowShareButton; }
		set
		{
			_ShowShareButton = value;
			RaisePropertyChanged(() => ShowShareButton);
		}
	}

	public bool DisplayMannequin
	{
		get { return _displayMannequin; }
		set
		{
			_displayMannequin = value;
			RaisePropertyChanged(() => DisplayMannequin);
		}
	}

	public bool RefreshMannequin
	{
		get { return _refreshMannequin; }
		set
		{
			_refreshMannequin = value;
			RaisePropertyChanged(() => RefreshMannequin);
		}
	}	

	public int UserFurnitureId
	{
		get { return _userFurnitureId; }
		set
		{
			_userFurnitureId = value;
			RaisePropertyChanged(() => UserFurnitureId);
		}
	}

    /// <summary>
    /// Returns early, without counting a preview, when there is no manager or when the element
    /// wraps the very object already being previewed. Objects are compared by reference.
    /// </summary>
    private void _previewItem(DressupElementViewModel element)
    {
        try
        {
            if (_dressupManager == null)
            {
                return;
            }

            // No need to do anything if it's the same item as current preview
            if (_currentPreviewItem == element.DressupObject)
            {
                return;
            }

            // With no current preview the old part stays None, so a new item with any other part
            // takes the full-refresh branch below.
            var oldPreviewPart = CosmeticPart.None;
            if (_currentPreviewItem != null)
            {
                oldPreviewPart = _dressupManager.GetCosmeticsPart(_currentPreviewItem);
            }

            var newPreviewPart = _dressupManager.GetCosmeticsPart(element.DressupObject);

            // Different parts mean the old preview's body part must go back to its worn look, so
            // materials are refreshed. A matching part is about to be replaced by the new item
            // anyway.
            if (newPreviewPart == oldPreviewPart)
            {
                // No need to restore prev model if it has the same cosmetic part
                _cancelCurrentPreview(RefreshMaterials: false);
            }
            else
            {
                _cancelCurrentPreview();
            }

            _currentPreviewItem = element.DressupObject;

            // Taken before Equip so that items the preview pushes off the character are still
            // refreshed below.
            var wornItems = _dressupManager.GetCurrentWornList();

            // we don't want this to be permanent
            _dressupManager.Equip(_currentPreviewItem);

            // Poses and expressions skip the element refresh, because only clothing changes which
            // items show as worn.
            if (_currentPreviewItem.UnlockType != UnlockTypeEnum.Pose && _currentPreviewItem.UnlockType != UnlockTypeEnum.Expression)
            {
                List<IDressupObject> allCosmetics = _dressupManager.GetCurrentWornList();
                List<int> wornCosmetics = allCosmetics.Select(x => x.GetItemId()).ToList();

                // Builds the union of item ids worn before and after equipping, without
                // duplicates. For example, before [3, 7] and after [3, 9] give [3, 9, 7].
                for (int i = 0; i < wornItems.Count; i++)
                {
                    int itemId = wornItems[i].GetItemId();

                    if (!wornCosmetics.Contains(itemId))
                    {
                        wornCosmetics.Add(itemId);
                    }
                }

                List<DressupElementViewModel> suitemList = new List<DressupElementViewModel>();
                suitemList.AddRange(DressupObjectList);
                suitemList.AddRange(TodaySpecialDressupObjectList.Select(x => x));
                suitemList.AddRange(OnSaleDressupObjectList.Select(x => x));

                // Refreshes every listed element, including daily and on-sale entries, whose item
                // is in that union. The previewed item itself is skipped.
                for (int i = 0; i < suitemList.Count; i++)
                {
                    for (int j = 0; j < wornCosmetics.Count; j++)
                    {
                        if (wornCosmetics[j] == suitemList[i].DressupObject.GetItemId()
                            && element.DressupObject.GetItemId() != suitemList[i].DressupObject.GetItemId())
                        {
                            suitemList[i].Refresh();
                        }
                    }
                }
            }

			// The camera only moves when the selected element's index equals the first category's
			// index.
			var cat = CategoryList.FirstOrDefault();

			if (cat != null && SelectedElementViewModel.Index == cat.Index) 
			{
				// If we're currently previewing an outfit,
				// only update the camera if that is an outfit related category we need to go to

				switch (element.DressupObject.UnlockType) 
				{
					case UnlockTypeEnum.Pose:
						_dressupManager.UpdateDressupCamera(19);
						break;	
					// Poses and expressions use fixed camera values. Other items use the category
					// id of the catalog item looked up by item id.
					case UnlockTypeEnum.Expression:
						_dressupManager.UpdateDressupCamera(74);
						break;
					default:
						_dressupManager.UpdateDressupCamera(UserDataService.GetItem(element.DressupObject.GetItemId()).CategoryId);
						break;
				}

			}

			// Any exception below is logged and not rethrown, so callers never see a failed
			// preview.
			UserDataService.UserStatLogger.TotalDressupPreview += 1;
		}
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError(ex);
        }
    }

	/// <summary>
	/// With no active preview this only clears the two fields at the end. With a preview but no
	/// manager it returns before clearing them.
	/// </summary>
	private void _cancelCurrentPreview(bool RefreshMaterials = true)
    {
        if (_currentPreviewItem != null)
        {
            if (_dressupManager == null)
            {
                return;
            }

            // Read before the reload, so the list still holds the items worn during the preview.
            List<IDressupObject> items = _dressupManager.GetCurrentWornList();

            if (_dressupManager != null)
            {
                _dressupManager.ReloadEquippedItems(RefreshMaterials);
            }
            // Refreshes elements for the union of the previewed item, the items worn during the
            // preview and the items worn after reload. Unlike _previewItem, the previewed item is
            // refreshed here as well.
            if (_currentPreviewItem.UnlockType != UnlockTypeEnum.Pose && _currentPreviewItem.UnlockType != UnlockTypeEnum.Expression)
            {
                List<IDressupObject> allCosmetics = _dressupManager.GetCurrentWornList();

                List<int> wornCosmetics = allCosmetics.Select(x => x.GetItemId()).ToList();
                
                if (!wornCosmetics.Contains(_currentPreviewItem.GetItemId()))
                {
                    wornCosmetics.Add(_currentPreviewItem.GetItemId());
                }

                for (int i = 0; i < items.Count; i++)
                {
                    int itemId = items[i].GetItemId();

                    if (!wornCosmetics.Contains(itemId))
                    {
                        wornCosmetics.Add(itemId);
                    }
                }

                List<DressupElementViewModel> suitemList = new List<DressupElementViewModel>();
                suitemList.AddRange(DressupObjectList);
                suitemList.AddRange(TodaySpecialDressupObjectList.Select(x => x));
                suitemList.AddRange(OnSaleDressupObjectList.Select(x => x));

                for (int i = 0; i < suitemList.Count; i++)
                {
                    for (int j = 0; j < wornCosmetics.Count; j++)
                    {
                        if (wornCosmetics[j] == suitemList[i].DressupObject.GetItemId())
                        {
                            suitemList[i].Refresh();
                        }
                    }
                }
            }
        }

        // The locked-item reference is cleared too, so a locked-item popup does not outlive the
        // preview that raised it.
        _currentPreviewItem = null;
        LockedItemDressupObject = null;
    }

    public bool ShowItemLockedPopup
    {
        get { return _showItemLockedPopup; }
        set
        {
            _showItemLockedPopup = value;
            RaisePropertyChanged(() => ShowItemLockedPopup);
        }
    }

	#region Pose Preview

	public bool CanChangeLook
	{
		get { return _canDressup; }
		set
		{
			_canDressup = value;
			RaisePropertyChanged(() => CanChangeLook);
		}
	}	

	/// <summary>
	/// Reads and parses the config value on every get. int.Parse throws if the value is not an
	/// integer.
	/// </summary>
	public bool CanJoinClub
	{
		get { return UserDataService.UserData.UserLevel >= int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialJoinClubLevel)); }
	}

	public bool CanContestSnapshot
	{
		get { return _canContestSnapshot; }
		set
		{
			_canContestSnapshot = value;
			RaisePropertyChanged(() => CanContestSnapshot);
		}
	}

	public ContestIndicatorViewModel ContestIndicatorViewModel
	{
		get;
		private set;
	}

	public string ContestIcon
	{
		
		get { return _contestIcon; }

		set
		{
			_contestIcon = value;
			RaisePropertyChanged(() => ContestIcon);
		}
	}
	/// <summary>
	/// The setter stores the value with a prefix, so setting "bg" stores "Images/2x/bg".
	/// </summary>
	public string DailySpecialBackgroundTextureName
	{

		get { return _DailySpecialBackgroundTextureName; }

		set
		{
			_DailySpecialBackgroundTextureName = string.Format("Images/2x/{0}", value) ;
			RaisePropertyChanged(() => DailySpecialBackgroundTextureName);
		}
	}
	public string OnSaleBackgroundTextureName
	{

		get { return _OnSaleBackgroundTextureName; }

		set
		{
			_OnSaleBackgroundTextureName = string.Format("Images/2x/{0}", value);
			RaisePropertyChanged(() => OnSaleBackgroundTextureName);
		}
	}

	public string DressupBg
	{

		get{return _DressupBg;}

		set
		{
			_DressupBg = value;
			RaisePropertyChanged(()=>DressupBg);
		}
	}

	public string ContestFullfillForQuestLabel
	{
		get { return _ContestFullfillForQuestDisplay; }

		set
		{
			_ContestFullfillForQuestDisplay = value;
			RaisePropertyChanged(() => ContestFullfillForQuestLabel);
		}
	}

	/// <summary>
	/// Created once and cached. It only enables the advice panel when a snapshot exists and the
	/// panel is set.
	/// </summary>
	public ICommand ShareSnapshotCommand
	{
		get 
		{
			return _shareSnapshotCommand ?? (_shareSnapshotCommand = new MvxCommand(() =>
			{
				if (SnapshotTex != null && AskForAdvice != null)
					AskForAdvice.Enabled = true;
			}));
		}
	}

	/// <summary>
	/// The upload gets the current SnapshotTex before it is cleared below, and it finishes in a
	/// callback. The panel is disabled at once, while the upload may still be running. The current
	/// time string serves as the upload name.
	/// </summary>
	private void ShareOutfit(string msg)
	{		
		var emoName = UnbiasedTime.Instance.Now(false).ToString();
		GameController.Instance.ContestService.UploadImage(SnapshotTex, emoName, true, (success, url) =>
		{        
			if (success)
				GameController.Instance.StatusBarViewModel.DoShareOutfit(msg, ContestBgTexture, url);
			else
				ShowAlert(AlertFactory.CreateNetworkProblemAlert(), () => { }, null);
		});
		AskForAdvice.Enabled = false;
		SnapshotTex = null;
	}

	/// <summary>
	/// Builds a new command on every get.
	/// </summary>
	public ICommand ShareOutfitCommand
	{
		get
		{
			return new MvxCommand(DoShareOutfit);
		}
	}

	/// <summary>
	/// Runs only when the user's profile has a club. Otherwise nothing happens.
	/// </summary>
	private void DoShareOutfit()
	{
        if (DynamoDBService.MyUserProfile.HasClub)
        {
			ForShareClub = true;
			PrepareSnapshot ();

			// An earlier snapshot is removed before a new one is taken.
			RemoveSnapshotTex();

            float targetHeight = UnityEngine.Screen.height;


            // The capture area fills the screen height and takes its width from the snapshot
            // aspect ratio, centred across the screen. For a 600x800 size on a 1920x1080 screen,
            // width = 600*1080/800 = 810, x = (1920-810)/2 = 555 and y = 0.
            float targetWidth = (ContestService.FashionSnapshotSize.x * targetHeight) /
                                ContestService.FashionSnapshotSize.y;

            var x = (UnityEngine.Screen.width - targetWidth) / 2;
            var y = (UnityEngine.Screen.height - targetHeight) / 2;

            // Contest mode captures the screen area. Other modes take a two-texture snapshot and
            // keep the white-background one. Success and failure both call RestoreAfterSnapshot.
            if (IsContest)
            {
                GameController.Instance.OthographicScreenCapturer.CaptureScreen(new Rect(x, y, targetWidth, targetHeight),
                    (tex) =>
                    {
                        SnapshotTex = tex;
                        RestoreAfterSnapshot();
                    },
                    () =>
                    {
                        RestoreAfterSnapshot();
                    });

            }
            else
            {
                GameController.Instance.OrthographicCameraSetup.TakeSnapShotWith2Textures((int)targetWidth, (int)targetHeight, (whiteBg, blackBg) =>
                {
                    SnapshotTex = whiteBg;
                    RestoreAfterSnapshot();
                },

                () =>
                {
                    RestoreAfterSnapshot();
                }
                );
            }

        }
	}	

	#endregion

	public ICommand FilterButtonCommand
	{
		get
		{
			return new MvxCommand(OpenFilterView);
		}
	}

	#region Daily Specials

	/// <summary>
	/// Must run before OnEnter, which sets fields on the AskForAdvice taken from the main menu
	/// here.
	/// </summary>
	public void Init()
	{
		SelectedTab = DressupTabEnum.Fashion;
        LightMode = GameController.Instance.DialogLightMode;

		AskForAdvice = GameController.Instance.MainMenuViewModel.AskForAdvice;

		MinSwipeValue = 50;
	}

	private void OnSendAdvice(string obj)
	{
		ShareOutfit(obj);
	}

	#endregion

	/// <summary>
	/// Adds nothing beyond the base dispose.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		
	}

	/// <summary>
	/// Clears the close flag that OnLeave sets, hooks the status bar, sets up the advice panel and
	/// rebuilds both daily lists. OnLeave later removes the popup handler added here.
	/// </summary>
	public void OnEnter()
	{
		IsCalledCloseCommand = false;

		GameController.Instance.StatusBarViewModel.OnOpenPopup += OnOpenPopup;
		GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.Half);

		AskForAdvice.Enabled = false;
		AskForAdvice.OnSendAdvice = OnSendAdvice;
		AskForAdvice.DefaultText = "Like this look?";
		// The button text uses the club display name from ClubService.
		AskForAdvice.DefaultBtnText = string.Format("Share to {0}", ClubService.MyClubInfo.ClubDisplayName);


		DownloadAsTransparent = false;

		var dailySpecialList = new ObservableCollection<DailySpecialElementViewModel>();

		// Both lists are built from this one sequence, filtered once for today's featured items
		// and once for on-sale items, with every element given index 0.
		var dailyItems = UserDataService.DailySpecialItems.Select(x => x.Value);

		foreach (var item in dailyItems)
		{
			if (UserDataService.IsDailyItemForToday(item))
			{
				dailySpecialList.Add(new DailySpecialElementViewModel(0, UserDataService, this, item, isFeaturedToday: true, onTapped: OnBuyDailyItem));
			}
		}

		TodaySpecialDressupObjectList = dailySpecialList;

		dailySpecialList = new ObservableCollection<DailySpecialElementViewModel>();

		foreach (var item in dailyItems)
		{
			if (UserDataService.IsDailyOnSaleItem(item))
			{
				dailySpecialList.Add(new DailySpecialElementViewModel(0, UserDataService, this, item, isFeaturedToday: false, onTapped: OnBuyDailyItem));
			}
		}

		OnSaleDressupObjectList = dailySpecialList;

		DailySpecialBackgroundTextureName = DailySpecialPanelViewModel.DAILY_SPECIAL_DRESSUP_BG;
		OnSaleBackgroundTextureName = DailySpecialPanelViewModel.ON_SALE_DRESSUP_BG;
	}

	void OnBuyDailyItem(IDressupObject obj)
	{
	}

    /// <summary>
    /// Opening any status-bar popup finishes the dressup session through DoneCommand.
    /// </summary>
    public void OnOpenPopup()
    {
        DoneCommand.Execute(null);
    }

	/// <summary>
	/// The order matters: info flags and contest state are cleared, then the snapshot is removed
	/// and handlers detached, then the profile is updated and the outfit saved, then CloseCommand
	/// runs.
	/// </summary>
	public void OnLeave()
	{
		DressupBg = string.Empty;
		// Blow up this flag when we leave dressup
		IsCalledCloseCommand = true;

		foreach (var vm in DressupObjectList)
		{
			if(vm.DressupObject!=null)
				vm.DressupObject.IsShowingInfo = false;
		}

		if(DressupMode == DressupModeEnum.Contest)
		{
			if(_contest != null)
			{
				ShowSubmitYesNoPanel = false;
				ContestBgTexture = null;
			}
		}

		RemoveSnapshotTex();

		GameController.Instance.StatusBarViewModel.OnOpenPopup -= OnOpenPopup;		
		GameController.Instance.StatusBarViewModel.SetStatus(StatusBarViewModel.StatusBarType.Normal);

		// The chat-window handler is only removed while DisplayMannequin is still true. DoClose
		// later sets it to false.
		if(DisplayMannequin)		
			GameController.Instance.StatusBarViewModel.OnOpenningChatWindow -= OnOpenningChatWindow;		

		// The wearing profile only changes when the dialog character is the user. Any exception
		// here is ignored so that saving and closing still run.
		try
		{
			if (_dressupManager != null && _dressupManager.DressupCameraImpl != null)
			{
				var character = _dressupManager.DressupCameraImpl.GetDialogCharacter();

				if (character != null && character.IsYou())
				{
					UpdateUserWearingProfile();
				}
			}
		}
		catch (Exception)
		{}

		SaveDressup();
		_hideUnlockWithGemsButton();

		CloseCommand.Execute(null);

		_isEntered = false;
		_LastSelectedCat = DressupTabEnum.None;
	}

	/// <summary>
	/// Shows the characters again, resets the character's rotation when a contest applied one, and
	/// shuts the manager down before logging and returning Close(this).
	/// </summary>
	protected override bool DoClose()
	{        
		LockedItemDressupObject = null;

		GameController.Instance.CharacterService.ShowCharacters(true);

		if (_dressupManager != null)
		{            
			if(_contest != null)
			{
				if(_contest.OptionalRotateAngle !=0)
				{
					_dressupManager.ResetCharacterRotation();
				}
			}

			_dressupManager.OnClose();
			// Once this is null, _previewItem, _cancelCurrentPreview and UpdateDressupCamera
			// return without acting.
			_dressupManager = null;
		}

		DisplayMannequin = false;
		UserFurnitureId = 0;

		_productCategoryLevelReqDict = null;


		// Analytics are logged only when _didChange is set. Only the Mannequin and Staff modes
		// send an event.
		if (_didChange)
		{
			switch (DressupMode)
			{
				case DressupModeEnum.Mannequin:
					OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Dressup_Mannequin", UserDataService.UserData.UserLevel);
					break;
				case DressupModeEnum.Staff:					
					OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Dressup_Staff", UserDataService.UserData.UserLevel);
					//count the avatar has been dressuped
					OmgGoogleAnalyticsService.Instance.LogRetentionModel("Dressuped_Avatar");
					break;
			}
		}

		if(DressupMode == DressupModeEnum.Contest)
		{
			GameController.Instance.ContestRequirementService.OnLeaveFashionContest();
		}

		return Close(this);
	}

	/// <summary>
	/// Passes the category to the manager, or does nothing once the manager has been released.
	/// </summary>
	public void UpdateDressupCamera(int cat)
	{
		if (_dressupManager != null)
		{
			_dressupManager.UpdateDressupCamera(cat);
		}
	}
}
