/*
 * Handles entering and leaving the dress-up screen and the commands bound to its buttons. The
 * entry methods ShowStaff, ShowStaffWithBrand, ShowContestWithStaff and ShowMannequin set the
 * background flags, mode, sort order and tab, then build a fresh dressup manager for a character
 * or a mannequin. They load the subcategory list, may jump to a requested product, category, brand
 * or customization, and mark the screen entered. The tab, remove-all and undo commands cancel the
 * current preview before they touch worn items. The back command saves through SaveDressup when
 * _didChange is set and picks the next game state, but it only saves or changes state after a Show
 * method has set _isEntered.
 */
using UnityEngine;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Services;
using OurMallGame.Models.DB;
using System.Collections.Generic;
using EvdaFen.Efa;
using System;
using System.Linq;
using System.Windows.Input;
using DG.Tweening;

public partial class DressupViewModel : BaseViewModel
	, IDressupViewModel
{
	/// <summary>
	/// Picks a FilterListType from SelectedTab and opens FilterViewModel with the Dressup position.
	/// Look and the fallback tabs split further on whether the first category is selected, and the
	/// fallback also checks for a category with Index 47. Blank opens nothing. Example: SelectedTab
	/// is Look and CategoryList is empty, so the Count test fails and the Look list opens.
	/// </summary>
	private void OpenFilterView () {
		if (SelectedTab == DressupTabEnum.Brand) {
			FilterViewModel.Parameters p = new FilterViewModel.Parameters();
			p.PositionType = FilterPosition.Dressup;
			p.ListType = FilterListType.Brand;
			this.ShowViewModel<FilterViewModel> (p);
		} else if (SelectedTab == DressupTabEnum.Look) {
			// The Count test guards First(), which would throw on an empty list.
			if (this.CategoryList.Count > 0 && this.CategoryList.First().IsSelected) {
				FilterViewModel.Parameters p = new FilterViewModel.Parameters();
				p.PositionType = FilterPosition.Dressup;
				p.ListType = FilterListType.AllLook;
				this.ShowViewModel<FilterViewModel> (p);
			} else {
				FilterViewModel.Parameters p = new FilterViewModel.Parameters();
				p.PositionType = FilterPosition.Dressup;
				p.ListType = FilterListType.Look;
				this.ShowViewModel<FilterViewModel> (p);
			}
		} else if (SelectedTab == DressupTabEnum.Contest) {
			FilterViewModel.Parameters p = new FilterViewModel.Parameters();
			p.PositionType = FilterPosition.Dressup;
			p.ListType = FilterListType.Award;
			this.ShowViewModel<FilterViewModel> (p);
		} else if (SelectedTab == DressupTabEnum.VipShop) {
			FilterViewModel.Parameters p = new FilterViewModel.Parameters();
			p.PositionType = FilterPosition.Dressup;
			p.ListType = FilterListType.VipShop;
			this.ShowViewModel<FilterViewModel> (p);
		} else if (SelectedTab == DressupTabEnum.Blank) {
			
		} else {
			// Every tab not matched above, including Fashion, lands here.
			if (this.CategoryList.Count > 0 && this.CategoryList.First().IsSelected) {
				FilterViewModel.Parameters p = new FilterViewModel.Parameters();
				p.PositionType = FilterPosition.Dressup;
				p.ListType = FilterListType.AllFashion;
				this.ShowViewModel<FilterViewModel> (p);
			} else {
				var foundTattooTab = false;
				// This scans all categories, not only the selected one, so any entry with Index 47
				// picks the Tattoo list.
				foreach (var x in CategoryList) {
					if (x.Index == 47) {
						foundTattooTab = true;
					}
				}

				if (foundTattooTab) {
					FilterViewModel.Parameters p = new FilterViewModel.Parameters();
					p.PositionType = FilterPosition.Dressup;
					p.ListType = FilterListType.Tattoo;
					this.ShowViewModel<FilterViewModel> (p);
				} else {
					FilterViewModel.Parameters p = new FilterViewModel.Parameters();
					p.PositionType = FilterPosition.Dressup;
					p.ListType = FilterListType.Other;
					this.ShowViewModel<FilterViewModel> (p);
				}
			}
		}

	}

	/// <summary>
	/// A new MvxCommand is built on each get, unlike the cached commands further down.
	/// </summary>
	public ICommand RemoveAllButtonCommand {
		get {
			return new MvxCommand (RemoveAll);
		}
	}

	/// <summary>
	/// Drops preview state, the locked object and _lastItemId, and shows the share button when not
	/// in mannequin mode and the look can change. It then cancels the preview and unequips every
	/// item, in that order.
	/// </summary>
	void RemoveAll() {
		isPreviewing = false;
        this.LockedItemDressupObject = null;
		_lastItemId = 0;
		if (DressupMode != DressupModeEnum.Mannequin) {
			if (CanChangeLook) {
				ShowShareButton = true;
			}
		}
		_cancelCurrentPreview(true);
		UnequipAllItem ();
    }

	public ICommand PreviousWornCommand {
		get {
			return new MvxCommand (UndoWorn);
		}
	}

    /// <summary>
    /// Same reset as RemoveAll, but it ends by re-equipping the previous items instead of
    /// unequipping.
    /// </summary>
    void UndoWorn ()
    {
        isPreviewing = false;
        this.LockedItemDressupObject = null;
        _lastItemId = 0;
        if (DressupMode != DressupModeEnum.Mannequin)
        {
            if (CanChangeLook)
            {
                ShowShareButton = true;
            }
        }
        _cancelCurrentPreview(true);
        EquipAllPreviousItem();
    }

    /// <summary>
    /// Cached in _onTabSelected. The int argument is cast to DressupTabEnum, so callers pass the
    /// enum's numeric value, as ShowStaff does for DailySpecial. Choosing the tab that is already
    /// selected does nothing.
    /// </summary>
    public ICommand OnTabSelectedCommand
    {
        get
        {
            if (this._onTabSelected == null)
                this._onTabSelected = new MvxCommand<int>(delegate(int tabIntValue)
                {
                    try
                    {
                        var tab = (DressupTabEnum)tabIntValue;
                        if (SelectedTab == tab)
                            return;

                        // The preview is cancelled and worn items are saved on the manager before
                        // SelectedTab changes. If _dressupManager is null this throws, the catch
                        // below logs it, and the tab stays as it was.
                        this._cancelCurrentPreview(true);
                        _dressupManager.SaveCurrentWornItems();

                        SelectedTab = tab;

                        // DailySpecial and VipShop use their own backgrounds outside contests, and
                        // the cheat white-background flag overrides both.
                        if (tab == DressupTabEnum.DailySpecial ||
                            tab == DressupTabEnum.VipShop) {

                            if (tab == DressupTabEnum.DailySpecial && !this.IsContest) {
								if (GameController.Instance.MainMenuViewModel.CheatShowWhiteDressupBg) {
									ShowWhiteDressupBg = true;
									ShowDailyDressupBg = false;
									ShowVipShopDressupBg = false;
								} else {
									DressupBg = string.Empty;
									ShowDailyDressupBg = true;
									ShowVipShopDressupBg = false;
									ShowWhiteDressupBg = false;
								}
							} 

							if (tab == DressupTabEnum.VipShop) {
								// Users below level 3 get an alert, but the tab switch still goes
								// ahead.
								if (UserDataService.UserData.UserLevel < 3) {
									ShowAlert (AlertFactory.CreateNoVipShopItemsAlert ());
								}
								if (!IsContest) {
									if (GameController.Instance.MainMenuViewModel.CheatShowWhiteDressupBg) {
										ShowWhiteDressupBg = true;
										ShowDailyDressupBg = false;
										ShowVipShopDressupBg = false;
									} else {
										DressupBg = string.Empty;
										ShowVipShopDressupBg = true;
										ShowDailyDressupBg = false;
										ShowWhiteDressupBg = false;
										// ChangeIconsInVipShop and UpdateSortButtons are flipped
										// rather than set to a fixed value, so each pass changes
										// them.
										ChangeIconsInVipShop = !ChangeIconsInVipShop;
									}
								}
                                // The current order is kept in LastAssetSortOrder before VIP
                                // sorting is forced, and the else branch restores it. Example:
                                // LevelAscending, then VipShop gives VipLevelAscending, then
                                // Fashion restores LevelAscending.
                                LastAssetSortOrder = AssetSortOrder;
								AssetSortOrder = AssetSortOrder.VipLevelAscending;
								UpdateSortButtons = !UpdateSortButtons;
                            }
                        } else
                        {
							if (!IsContest) {
								// The Worn tab keeps whatever background is showing.
								if (tab != DressupTabEnum.Worn) {
									if (GameController.Instance.MainMenuViewModel.CheatShowWhiteDressupBg) {
										ShowWhiteDressupBg = true;
										ShowDailyDressupBg = false;
										ShowVipShopDressupBg = false;
									} else {
										ShowVipShopDressupBg = false;
										ShowDailyDressupBg = false;
										ShowWhiteDressupBg = false;

										DressupBg = GameController.Instance.CurrentBoutique.DressupScreen;
									}
								}
								ChangeIconsInVipShop = !ChangeIconsInVipShop;
							}

							// The order is restored only while a VIP order is active, so a sort
							// the user picked on another tab is kept.
							if (AssetSortOrder == AssetSortOrder.VipLevelDescending ||
								AssetSortOrder == AssetSortOrder.VipLevelAscending) {
                                AssetSortOrder = LastAssetSortOrder;
								UpdateSortButtons = !UpdateSortButtons;
							}
						}

						// Mannequin mode reloads from the _whiteList that ShowMannequin built, and
						// other modes use the normal loader.
						if (_dressupMode == DressupModeEnum.Mannequin) {
							this._loadMannequinSubcategoryElements(this._whiteList, true);
						} else {
							this._loadSubcategoryElements(true);
						}

						_hideUnlockWithGemsButton();
						_updateCategoryLock();
						_refreshMiscUI();


                    } catch (System.Exception e)
                    {
                        // Any exception is logged and swallowed, so a failed switch can leave the
                        // background and sort flags partly updated.
                        Debug.LogError(e);
                    }
                });
            return this._onTabSelected;
        }
    }

    public ICommand DoneCommand
    {
        get
        {
            // Cached in _doneCommand; it runs the same exit path as the back button.
            return _doneCommand ?? (_doneCommand = new MvxCommand(() =>
            {
                OnBackButtonClikced();
            }
            ));
        }
    }

    /// <summary>
    /// While quest 4001 is in the available list and itemNotselectedAlertShown is false, the exit
    /// logic runs in the alert's first callback. Otherwise it runs at once. Both paths set
    /// itemNotselectedAlertShown, so later calls skip the alert.
    /// </summary>
    public void OnBackButtonClikced()
    {
        bool req = GameController.Instance.QuestService.AvailQuestIdList.Contains(4001);
        if (req && !itemNotselectedAlertShown)
        {
            ShowAlert(AlertFactory.CreateNUXItemNotselectedAlert(), () =>
            {
                // The previous-worn list is emptied on every exit, whether or not the screen was
                // entered.
                if (this._dressupManager != null && this._dressupManager.PreviousWornList.Count > 0)
                {
                    this._dressupManager.PreviousWornList.Clear();
                }

                itemNotselectedAlertShown = true;

                // Beyond that clearing, nothing happens unless a Show method has set _isEntered.
                if (_isEntered)
                {

                    var doQuit = true;

                    // A successful save makes doQuit false, so the state changes only when a quest
                    // completion is pending. Example: a save succeeds, PendingQuestComplete is
                    // true, no unlock popup is showing and QueueCount is 2, so GoToPopupState
                    // runs.
                    if (_didChange)
                    {
                        doQuit = !SaveDressup();
                    }
                    if (doQuit)
                    {
                        // Contest mode with a loaded contest returns to that contest's state, and
                        // every other case goes to the normal state.
                        if (DressupMode == DressupModeEnum.Contest && _contest != null)
                        {
                            StateService.Instance.GoToContestState(_contest.ContestId);

                            if (GameController.Instance.QuestService.HaveFinishedQuest)
                            {
                            }
                        }
                        else
                        {
                            StateService.Instance.GoToNormalState();
                        }
                    }
                    else
                    {
                        if (this._dressupManager.PendingQuestComplete)
                        {
                            if (!this.ShowingUnlockDressupItemPopup && GameController.Instance.QueuePopupService.QueueCount > 0)
                            {
                                StateService.Instance.GoToPopupState();
                            }
                            else
                            {
                                StateService.Instance.GoToNormalState();
                            }
                        }
                    }




                    // _FurnitureView is set only by ShowMannequin, and its art is scaled back to
                    // one on exit.
                    if (_FurnitureView != null)
                    {
                        _FurnitureView.ArtModel.localScale = Vector3.one;
                    }
                    TriggerAutoClose = false;
                }

            }, () =>
            {
            }
            );
        }
        else
        {

            // The same exit steps as the alert callback, run without the alert.
            if (this._dressupManager != null && this._dressupManager.PreviousWornList.Count > 0)
            {
                this._dressupManager.PreviousWornList.Clear();
            }

            if (_isEntered)
            {

                var doQuit = true;

                if (_didChange)
                {
                    doQuit = !SaveDressup();
                }
                if (doQuit)
                {
                    if (DressupMode == DressupModeEnum.Contest && _contest != null)
                    {
                        StateService.Instance.GoToContestState(_contest.ContestId);

                        if (GameController.Instance.QuestService.HaveFinishedQuest)
                        {
                        }
                    }
                    else
                    {
                        StateService.Instance.GoToNormalState();
                    }
                }
                else
                {
                    if (this._dressupManager.PendingQuestComplete)
                    {
                        if (!this.ShowingUnlockDressupItemPopup && GameController.Instance.QueuePopupService.QueueCount > 0)
                        {
                            StateService.Instance.GoToPopupState();
                        }
                        else
                        {
                            StateService.Instance.GoToNormalState();
                        }
                    }
                }




                if (_FurnitureView != null)
                {
                    _FurnitureView.ArtModel.localScale = Vector3.one;
                }
                TriggerAutoClose = false;
            }

            itemNotselectedAlertShown = true;
        }
    }

    public ICommand ChangeLightModeCommand {
		get {
			return _ChangeLightModeCommand ?? (_ChangeLightModeCommand = new MvxCommand (delegate() {
			}));
		}
	}

    /// <summary>
    /// Enters staff dress-up from a parameter object. It sets the background and the download
    /// panel, leaves any VIP sort, and resets the filter when a product or customization is
    /// targeted. A BrandId hands off to ShowStaffWithBrand. Otherwise it builds a
    /// CharacterDressupManager and routes on TargetObjectType.
    /// </summary>
    public void ShowStaff(ChangeToDressUpStateParameter p)
    {
        List<UserCharacterWornItem> wornItems = UserDataService.GetUserCharacterWornItemList(UserDataService.GetUserCharacterByCharacterId(p.Character.CharacterId)).ToList();
        TriggerAutoClose = false;
		if (GameController.Instance.MainMenuViewModel.CheatShowWhiteDressupBg) {
			ShowWhiteDressupBg = true;
			ShowDailyDressupBg = false;
			ShowVipShopDressupBg = false;
		} else {
	        ShowWhiteDressupBg = false;
			ShowVipShopDressupBg = false;
			ShowDailyDressupBg = false;

			DressupBg = GameController.Instance.CurrentBoutique.DressupScreen;
		}

        // Level 3 or below hides the download panel; higher levels show it.
        if (UserDataService.CurrentLevelConfig.UserLevel <= 3)
		{
			ShowDownloadPanel = false;
		}
		else
		{
			ShowDownloadPanel = true;
		}
		
        if (AssetSortOrder == AssetSortOrder.VipLevelAscending ||
            AssetSortOrder == AssetSortOrder.VipLevelDescending) {
            AssetSortOrder = AssetSortOrder.LevelAscending;
        }

        // The filter is reset only when a product or customization is targeted, so a plain entry
        // keeps the user's filter.
        if (p.ProductId > 0 || p.YouCustomizationId > 0)
        {
            this.UserDataService.DressupFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);
        }

        // The brand route returns early and uses the other ShowStaff overload. That overload does
        // not set CanChangeLook, ShowZoomButton or PanLevel.
        if (p.BrandId > 0) {
            ShowStaffWithBrand(p.Character, p.BrandId);
            return;
        }
        
        var character = p.Character;
        // CanChangeLook is true only for CharacterId 1.
        CanChangeLook = p.Character.CharacterId == 1;
        DressupMode = DressupModeEnum.Staff;
        ShowZoomButton = true;
        
        _didChange = false;
        TitleBarText = character.DisplayName;
        IsContest = false;
        ContestIcon = null;
        _dressupManager = new CharacterDressupManager(UserDataService, character, this, false);
        _dressupManager.ReloadEquippedItems();
		// Product targets and CategoryId 6 pick Look or Fashion, and an accessory product then
		// forces Look.
		if (p.TargetObjectType == ChangeToDressUpStateParameter.DressupObjectType.Product ||
            p.CategoryId == 6
		) {
			if (p.CategoryId == 6)
            {
				SelectedTab = DressupTabEnum.Look;
            }
            else
            {
				SelectedTab = DressupTabEnum.Fashion;
            }
            Product product = UserDataService.GetProduct(p.ProductId);
            int categoryId = 0;
            // When the product is not found, p.CategoryId is used instead. When the product exists
            // but its item does not, categoryId stays 0.
            if (product != null)
            {
                Item item = UserDataService.GetItem(product.ItemId);
                if (UserDataService.IsAccessory(item))
                {
					SelectedTab = DressupTabEnum.Look;
                }
                if (item != null)
                {
                    categoryId = item.CategoryId;
                }
            }
            else
            {
                categoryId = p.CategoryId;
            }
			// Passing categoryId == 0 lets the loader pick its default. Example: a product in
			// category 12 loads with false, then selects and scrolls to category 12.
			_loadSubcategoryElements(categoryId == 0);
			if (categoryId > 0) {
				_onCategorySelected(categoryId);
				jumpToCategory(categoryId);
			}
			// The first object with a matching product id is scrolled to, and a locked one gets
			// the quest-lock popup check.
			var dressObject = DressupObjects.Where(x => x.GetProductId() == p.ProductId).FirstOrDefault();
			if (dressObject != null) {
				var index = DressupObjects.IndexOf(dressObject);
				jumpTo(index);
                if (!GameController.Instance.UserDataService.HasUserUnlockItem(dressObject))
                {
                    this._checkDisplayQuestLockedPopup(dressObject.GetUnlockQuestId());
                }
                Debug.Log("Selected index: " + index);
			}
		} else if (p.TargetObjectType == ChangeToDressUpStateParameter.DressupObjectType.DailySpecial) {
			// DailySpecial goes through the tab command, which sets its background and loads the
			// list, and then the waiting-panel flag is cleared.
			OnTabSelectedCommand.Execute((int)DressupTabEnum.DailySpecial);				
			UserDataService.IsWaitingToShowDailyDressupPanelForToday = false;
		} else {
            int categoryId = 0;
            // The customization route always ends on the Look tab, with the category from the
            // customization's item or from p.CategoryId.
            YouCustomization youCustomization = UserDataService.GetYouCustomization(p.YouCustomizationId);
            if (youCustomization != null)
            {
                Item item = UserDataService.GetItem(youCustomization.ItemId);
                if (item != null)
                {
                    categoryId = item.CategoryId;
                }
				SelectedTab = DressupTabEnum.Look;
            } else {
				categoryId = p.CategoryId;
				SelectedTab = DressupTabEnum.Look;
            }

			_loadSubcategoryElements (categoryId == 0);	
			if (categoryId > 0) {
				_onYouCustomizationSelected(categoryId);
			} 

            if (youCustomization != null)
            {
				// The search stops at the first object whose item id matches the customization's
				// item id.
				foreach (IDressupObject dObj in _dressupObjects)
                {
					if (dObj.GetItemId() == youCustomization.GetItemId())
					{
						var index = DressupObjects.IndexOf(dObj);
						jumpTo(index);
                        if (!GameController.Instance.UserDataService.HasUserUnlockItem(dObj))
                        {
                            this._checkDisplayQuestLockedPopup(dObj.GetUnlockQuestId());
                        }
						break;
					}
                }
            }
            else
            {
                wornItems = UserDataService.GetUserCharacterWornItemList(UserDataService.GetUserCharacterByCharacterId(p.Character.CharacterId)).ToList();
                Debug.Log("Show staff:Before reinit all reload Wearing:" + wornItems.Count);
                // With no customization, every item is reinitialised, and the worn count is logged
                // before and after.
                ReInitAllItems();
                wornItems = UserDataService.GetUserCharacterWornItemList(UserDataService.GetUserCharacterByCharacterId(p.Character.CharacterId)).ToList();
                Debug.Log("Show staff:Before reinit all reload Wearing:" + wornItems.Count);

            }
        }
        _updateCategoryLock();
        _refreshMiscUI();

        _isEntered = true;

        // PanLevel is reset and its change raised explicitly.
        PanLevel = 0;
        RaisePropertyChanged(() => PanLevel);

        OurMallGame.Services.OmgGoogleAnalyticsService.Instance.LogScreen("DressupStaff");
    }

    /// <summary>
    /// Lighter staff entry, used directly and by ShowStaffWithBrand. With selectDefault true it
    /// picks Fashion, loads the list, and after the manager is built runs ReInitAllItems and a UI
    /// refresh. With false the caller has already chosen the tab and list, and only the category
    /// lock is updated.
    /// </summary>
    public void ShowStaff(OurMallGame.Services.OmgCharacter character, bool selectDefault = true)
    {
        TriggerAutoClose = false;
		if (GameController.Instance.MainMenuViewModel.CheatShowWhiteDressupBg) {
			ShowWhiteDressupBg = true;
			ShowDailyDressupBg = false;
			ShowVipShopDressupBg = false;
		} else {
	        ShowWhiteDressupBg = false;
			ShowVipShopDressupBg = false;
			ShowDailyDressupBg = false;
	
			DressupBg = GameController.Instance.CurrentBoutique.DressupScreen;
		}

		DressupMode = DressupModeEnum.Staff;
        _didChange = false;
                    
        if (AssetSortOrder == AssetSortOrder.VipLevelAscending ||
            AssetSortOrder == AssetSortOrder.VipLevelDescending) {
            AssetSortOrder = AssetSortOrder.LevelAscending;
        }

        if (selectDefault) {
            SelectedTab = DressupTabEnum.Fashion;
            this._loadSubcategoryElements();
        }
        TitleBarText = character.DisplayName;
        IsContest = false;
        ContestIcon = null;
        // The last argument is true here, while the parameter-based overload passes false.
        _dressupManager = new CharacterDressupManager(UserDataService, character, this, true);
        _dressupManager.ReloadEquippedItems();
 
       	_updateCategoryLock();

        if (selectDefault)
        {
            ReInitAllItems();
            _refreshMiscUI();
        }

        _isEntered = true;

		OurMallGame.Services.OmgGoogleAnalyticsService.Instance.LogScreen("DressupStaff");
    }
    

    /// <summary>
    /// Selects the Brand tab, loads the list without a default, then selects and scrolls to the
    /// brand. It calls ShowStaff with selectDefault false so that the Fashion default does not
    /// replace the brand selection.
    /// </summary>
    public void ShowStaffWithBrand(OurMallGame.Services.OmgCharacter character, int brandId)
    {
        TriggerAutoClose = false;

        var brand = UserDataService.GetBrand(brandId);
        SelectedTab = DressupTabEnum.Brand;
        this._loadSubcategoryElements(false);
        this._onBrandSelected(brandId);
        jumpToBrand(brandId);

        ShowStaff(character, false);

    }

    /// <summary>
    /// Enters dress-up for a contest. The background, filter reset, mode and _didChange are set
    /// before the contest lookup, so they stay set if the lookup fails. Title, icon, textures,
    /// cost, zoom and rotation come from the contest. The final callback is deferred through
    /// DelayFrame.
    /// </summary>
    public void ShowContestWithStaff(OurMallGame.Services.OmgCharacter character, int contestId, bool selectDefault = true, bool showContestTip = false)
    {
        Debug.Log("Show contest staff");

		if (GameController.Instance.MainMenuViewModel.CheatShowWhiteDressupBg) {
			ShowWhiteDressupBg = true;
			ShowDailyDressupBg = false;
			ShowVipShopDressupBg = false;
		} else {
	        ShowWhiteDressupBg = false;
			ShowVipShopDressupBg = false;
			ShowDailyDressupBg = false;
			DressupBg = string.Empty;
		}
        this.UserDataService.DressupFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);
        DressupMode = DressupModeEnum.Contest;
        _didChange = false;
        CanChangeLook = character.CharacterId == 1;


        _contest = GameController.Instance.ContestService.GetContest(contestId);

        // With no contest found, the method returns before any manager is built or _isEntered is
        // set.
        if (_contest == null) {
			return;
		}

        AskForAdvice.DefaultText = string.Format("Like this look for {0}?", _contest.Title);

		if (selectDefault) {
			SelectedTab = DressupTabEnum.Fashion;
			this._loadSubcategoryElements();
		}
		
		TitleBarText = _contest.Title;
		IsContest = true;
		ContestIcon = _contest.MoodboardIconPath;
		ContestBgTexture = _contest.FashionPath;
        ContestSubmissionCost = _contest.ReqKey;
		
        _dressupManager = new CharacterDressupManager(UserDataService, character, this, true);
        _dressupManager.ReloadEquippedItems();
        
        _updateCategoryLock();
        ReInitAllItems();
		_refreshMiscUI();
		
		_isEntered = true;

		if (UserDataService.CurrentLevelConfig.UserLevel <= 3)
		{
			ShowDownloadPanel = false;
		}
		else
		{
			ShowDownloadPanel = true;
		}

        ZoomLevel = _contest.OptionalZoomLevel;
        RaisePropertyChanged(() => ZoomLevel);
        Debug.Log ("ZoomLevel: " + ZoomLevel);
        PanLevel = 0;
        // Example: OptionalZoomLevel 0 shows the zoom button, and 2 hides it.
        if (ZoomLevel == 0) {
            ShowZoomButton = true;
        } else {
            ShowZoomButton = false;
        }

        // The character is rotated only for a nonzero OptionalRotateAngle.
        if (_contest.OptionalRotateAngle != 0)
        {
            _dressupManager.rotateCharacter(_contest.OptionalRotateAngle);
        }

		CanContestSnapshot = true;

		OurMallGame.Services.OmgGoogleAnalyticsService.Instance.LogScreen("ContestDressupSnapshot");
        // This contest comes from ContestIndicatorViewModel.ActiveContestId, not from the
        // contestId argument. It is handed to _onContestDressupShown through DelayFrame with
        // DressupPlaySwipeRightAnimationId.
        var contest = UserDataService.GetContest(ContestIndicatorViewModel.ActiveContestId);
        GameController.Instance.DelayFrame(DressupPlaySwipeRightAnimationId, delegate
        {
            _onContestDressupShown(contest, showContestTip);
        });
    }

	/// <summary>
	/// Enters dress-up for a mannequin placed in the boutique. It resolves the user furniture and
	/// its view, and builds _whiteList from the mannequin settings. It chooses the tab from the
	/// target, builds a MannequinDressupManager, scrolls to the requested item or reinitialises all
	/// items, corrects the body rotation and listens for chat-window changes.
	/// </summary>
	public void ShowMannequin(ChangeToDressUpStateParameter p) {
		ShowVipShopDressupBg = false;
		ShowDailyDressupBg = false;
		DressupBg = GameController.Instance.CurrentBoutique.DressupScreen;
		DressupMode = DressupModeEnum.Mannequin;
		ShowZoomButton = false;
		ShowDownloadPanel = false;
		_didChange = false;

		if (AssetSortOrder == AssetSortOrder.VipLevelAscending ||
			AssetSortOrder == AssetSortOrder.VipLevelDescending) {
			AssetSortOrder = AssetSortOrder.LevelAscending;
		} 

		// set up camera
		GameController.Instance.DialogCamera.depth = 2;
		// The camera depth and clip range are changed before the furniture checks, so they stay
		// changed if setup returns early.
		GameController.Instance.DialogCamera.nearClipPlane = 2.9f;
		GameController.Instance.DialogCamera.farClipPlane = 3.7f;
		
		int userFurnitureId = p.UserFurnitureId;
		var userFurniture = UserDataService.GetUserFurniture(userFurnitureId);
		// Each failed lookup logs and returns with the mode already Mannequin and _isEntered
		// unchanged.
		if (userFurniture == null) {
			Debug.LogError("Failed to setup Mannequin Dressup View: UserFurniutre is null");
			return;
		}
		
		var furniture = UserDataService.GetFurniture(userFurniture.FurnitureId);
		_FurnitureView = GameController.Instance.FurnitureService.GetFurnitureView(userFurnitureId);
		
		if (furniture == null || _FurnitureView == null) {
			Debug.LogError("Failed to setup Mannequin Dressup View: Furniture or FurnitureView is null");
			return;
		}
		
		// _whiteList is rebuilt on each entry from settings whose ListType is "white" and
		// DefinitionType is "category"; ids with no category are skipped.
		_whiteList = new List<Category>();
		
		var mannequinSettings = UserDataService.GetMannequinSettingList(furniture.FurnitureId);
		foreach (var setting in mannequinSettings) {
			if (setting.ListType == "white" && setting.DefinitionType == "category") {
				var category = UserDataService.GetCategory(setting.DefinitionId);
				if (category != null) {
					_whiteList.Add(category);
				}
			}
		}
		
		// Product targets with a BrandId open the Brand tab, and others open Fashion with the
		// category taken from the product's item when it resolves.
		if (p.TargetObjectType == ChangeToDressUpStateParameter.DressupObjectType.Product) {
            if (p.BrandId > 0)
            {
				SelectedTab = DressupTabEnum.Brand;
				this._loadMannequinSubcategoryElements(_whiteList, false);
				this._onBrandSelected(p.BrandId);
			} 
			else
			{
				SelectedTab = DressupTabEnum.Fashion;
				var categoryId = p.CategoryId;
				var product = this.UserDataService.GetProduct(p.ProductId);
				if (product != null) {
					var item = this.UserDataService.GetItem(product.ItemId);
					if (item != null) {
						categoryId = item.CategoryId;
					}
				}
				this._loadMannequinSubcategoryElements(_whiteList, categoryId == 0);
				if (categoryId > 0) {
					_onCategorySelected(categoryId);
				}
			}
		} else {
			SelectedTab = DressupTabEnum.Fashion;
			this._loadMannequinSubcategoryElements(_whiteList, true);
		}
		
		TitleBarText = furniture.DisplayName;
		IsContest = false;
		ContestIcon = null;

		_dressupManager = new MannequinDressupManager(UserDataService, _FurnitureView.FurnitureNew, this);
		_dressupManager.ReloadEquippedItems();
		
        var skeleton = _FurnitureView.MannequinComponent;
		
		_updateCategoryLock();
		
		// Brand entries skip this scroll. A missing product, or any target that is not a product,
		// falls back to ReInitAllItems.
		if (p.TargetObjectType == ChangeToDressUpStateParameter.DressupObjectType.Product && p.BrandId <= 0) {
			var product = this.UserDataService.GetProduct(p.ProductId);
			if (product != null) {
				foreach (var dObj in _dressupObjects) {
					if (dObj.GetItemId() == product.ItemId) {
						var index = DressupObjects.IndexOf(dObj);
						jumpTo(index);
                        if (!GameController.Instance.UserDataService.HasUserUnlockItem(dObj))
                        {
                            this._checkDisplayQuestLockedPopup(dObj.GetUnlockQuestId());
                        }
						break;
					}
				}
			} else {
				ReInitAllItems();
			}
		} else {
			ReInitAllItems();
		}
		
		// UserFurnitureId is taken from the view, not from p.UserFurnitureId.
		UserFurnitureId = _FurnitureView.UserFurniture.UserFurnitureId;
		DisplayMannequin = true;
		_refreshMiscUI();
		
		_isEntered = true;
		

		// outfit's body's rotation can cause the character to not face the camera
		var bodyName = string.Format ("{0}_L01.Body", furniture.FurnitureName);
		var body = GameObject.Find (bodyName);
		// Unless the body's local yaw rounds up to exactly 90, the skeleton body gets the negated
		// yaw. Example: a yaw of 45 gives Ceiling 45, not 90, so the skeleton gets -45; a yaw of
		// 89.3 gives Ceiling 90 and nothing changes.
		if (body != null && body.transform.rotation.y < 1f) {
			var euler = body.transform.localEulerAngles;
			if (System.Math.Ceiling (euler.y) != 90f) {
				skeleton.Body.transform.localEulerAngles = new Vector3 (0f, body.transform.localEulerAngles.y * -1f);
			}
		}
		// Subscribing here lets the mannequin art hide while the chat window is open.
		GameController.Instance.StatusBarViewModel.OnOpenningChatWindow += OnOpenningChatWindow;
		
		OurMallGame.Services.OmgGoogleAnalyticsService.Instance.LogScreen("DressupMannequin");
    }

    /// <summary>
    /// Sets the mannequin art active to the opposite of opened, and does nothing when no furniture
    /// view is set.
    /// </summary>
    private void OnOpenningChatWindow(bool opened)
    {
        if (_FurnitureView == null) return;
        if (opened == true)
        {
            _FurnitureView.ArtModel.gameObject.SetActive(false);
        }
        else
        {
            _FurnitureView.ArtModel.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Returns false when there is no manager. While a preview item exists, it reloads the equipped
    /// items before saving. A true result keeps the back command from quitting the screen.
    /// </summary>
    bool SaveDressup() {
		if (_dressupManager != null) {
            if (this._currentPreviewItem != null)
            {
                _dressupManager.ReloadEquippedItems();
            }
			bool result = false;
			result = _dressupManager.SaveDressup();
			return result;
		}
		return false;
	}
	
	/// <summary>
	/// Refreshes every entry of the three dressup object lists with the same 0.01f argument, and
	/// does nothing when there is no manager.
	/// </summary>
	void UpdateAssetListWornStatus() {
		if (_dressupManager != null) {
            foreach (var d in DressupObjectList) {
				d.Refresh (0.01f);
			}
			foreach (var d in TodaySpecialDressupObjectList) {
				d.Refresh (0.01f);
			}
			foreach (var d in OnSaleDressupObjectList) {
				d.Refresh (0.01f);			
			}
		}
	}
}
