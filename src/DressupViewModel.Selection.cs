/*
 * Handles selection in the dressup screen: equipping or unequipping a clicked item, undoing the
 * last change, clearing everything worn, and rebuilding the shown item list when a category, brand
 * or customization tab is picked. Undo state lives on the dressup manager as two parallel lists,
 * PreviousWornList (items to restore) and RemovePrevious (whether to unequip instead), which the
 * equip and clear paths keep to at most three entries and which EquipAllPreviousItem pops from the
 * end. After each worn change, element view models in the main, today's special and on-sale
 * collections are refreshed so their cells redraw. The tab handlers clear the last item, pose and
 * expression names, mark the chosen tab, replace _dressupObjects, then call
 * SetDefaultDressupObjects and Filter, cancel any preview and hide the unlock-with-gems button,
 * moving the camera only in Avatar mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using OurMallGame.Models.DB;
using UnityEngine;
using DG.Tweening;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
	// This function should only be called when user clicks on the DressablePreview (item), not by automatic script
	private void OnAssetSelectedEquipUnequipItem(DressupElementViewModel element)
	{
		// With no dressup manager there is nothing to change, so the click is dropped.
		if (_dressupManager == null)
		{
			return;
		}
		// The flag is true when no preview item is active; it is passed to Equip and Unequip and
		// decides whether quest and contest state is updated on equip.
		bool isPreviewing = _currentPreviewItem == null;
		_dressupManager.ResetPose();
		// Holds the worn element of the same kind (pose or expression) as the clicked one, so the
		// pose or expression it replaces can be put in the undo entry.
		DressupElementViewModel originalPoseOrExpressionElement = null;
		if (element.DressupObject.UnlockType == UnlockTypeEnum.Pose || element.DressupObject.UnlockType == UnlockTypeEnum.Expression)
		{
			// If several worn elements match, the last one in DressupObjectList wins.
			foreach (DressupElementViewModel dressupElementViewModel1 in DressupObjectList)
			{
				if (dressupElementViewModel1.IsWearing)
				{
					if ((dressupElementViewModel1.DressupObject.UnlockType == UnlockTypeEnum.Pose && element.DressupObject.UnlockType == UnlockTypeEnum.Pose)
						|| (dressupElementViewModel1.DressupObject.UnlockType == UnlockTypeEnum.Expression && element.DressupObject.UnlockType == UnlockTypeEnum.Expression))
					{
						originalPoseOrExpressionElement = dressupElementViewModel1;
					}
				}
			}
		}

		// Collects item ids whose cells must be refreshed at the end; it stays empty when element
		// is null, so nothing is refreshed.
		List<int> afterRemoveList = new List<int>();
		if (element != null)
		{
			this._didChange = true;

			// find out current wornList
			List<IDressupObject> wornList = _dressupManager.GetCurrentWornList ();
			List<IDressupObject> tmpWornList = new List<IDressupObject> ();

			// The history holds at most three entries: when full the oldest entry is cleared and
			// dropped before a new empty one is pushed, so the count goes 3, 2, then back to 3.
			int previousWornListCount = _dressupManager.PreviousWornList.Count ();
			if (previousWornListCount == 3)
			{
				_dressupManager.PreviousWornList [0] .Clear();
				_dressupManager.PreviousWornList.RemoveAt(0);
			}
			_dressupManager.PreviousWornList.Add (new List<IDressupObject>());
			// addedPreviousWornListCount - 1 is the index of the entry pushed just above;
			// RemovePrevious is trimmed below using the same count so both lists stay aligned.
			int addedPreviousWornListCount = _dressupManager.PreviousWornList.Count ();

			// if not wearing then equip it, and save current below
			if (!element.IsWearing)
			{
				// equip
				_dressupManager.Equip(element.DressupObject, isPreviewing);


				// Quest progress and contest requirements are only re-checked when equipping while
				// previewing; a finished quest raises TriggerAutoClose for the view.
				if (isPreviewing)
				{
					bool questFinished = _dressupManager.UpdateQuestStatus();

					if (questFinished)
					{
                        TriggerAutoClose = true;
                        this.RaisePropertyChanged(() => TriggerAutoClose);
					}

					if (DressupMode == DressupModeEnum.Mannequin)
					{
						GameController.Instance.ContestRequirementService.OnMannequinDressupChanged ();
					}
					else
					{
						GameController.Instance.ContestRequirementService.OnStaffDressupChanged ();
					}
					UpdateCanSnapshot();
				}

				// Records the game time of this dressup change on the user's unlock record, when
				// one exists.
				UserUnlockItem userUnlockItem = this.UserDataService.getUserUnlockItemByUnlockId (element.DressupObject);
				if (userUnlockItem != null)
				{
					userUnlockItem.UpdateDressupLastUpdateGameTime ();
				}
			}
			else // has equipped then unequip it
			{
				// Unlike the equip path, unequipping always notifies the staff dressup change,
				// whatever the mode.
				_dressupManager.Unequip(element.DressupObject, isPreviewing);

				GameController.Instance.ContestRequirementService.OnStaffDressupChanged ();
				UpdateCanSnapshot();
			}
				
			List<IDressupObject> afterWornList = _dressupManager.GetCurrentWornList ();

			// Starts with every id worn after the change, so all of those cells are refreshed.
			afterRemoveList = afterWornList.Select(x => x.GetItemId()).ToList();


			// add those not in current wornList to previousWornList
			// if previousWornList not empty, set the remove previous tag as false
			// if previousWornList empty, set the remove previous tag as true
			for (int i = 0; i < wornList.Count; i ++)
			{
				int wornId = wornList[i].GetItemId();
				if (!afterRemoveList.Contains(wornId))
				{
					afterRemoveList.Add(wornId);
					_dressupManager.PreviousWornList [addedPreviousWornListCount-1].Add (wornList.FirstOrDefault(x=>x.GetItemId() == wornId));
				}
			}
			// Add existing pose or expression to previous list if pose/expression changed
			if (element.DressupObject.UnlockType == UnlockTypeEnum.Pose || element.DressupObject.UnlockType == UnlockTypeEnum.Expression)
			{
				// The pose or expression that was worn before the click is also stored, so undo
				// can put it back.
				if(originalPoseOrExpressionElement != null)
				{
					_dressupManager.PreviousWornList [addedPreviousWornListCount-1].Add (originalPoseOrExpressionElement.DressupObject);
				}
			}

			// A non-empty entry means undo should re-equip its items, so the flag is false.
			if (_dressupManager.PreviousWornList [addedPreviousWornListCount - 1].Count > 0) // not empty
			{
				if (previousWornListCount == 3)
				{
					_dressupManager.RemovePrevious.RemoveAt(0);
				}
				_dressupManager.RemovePrevious.Add (false);
			} 
			else
			{
				// Nothing was displaced, so the entry stores the clicked item itself with flag
				// true, telling undo to unequip it instead.
				_dressupManager.PreviousWornList [addedPreviousWornListCount-1].Add(element.DressupObject);
				if (previousWornListCount == 3)
				{
					_dressupManager.RemovePrevious.RemoveAt(0);
				}
				_dressupManager.RemovePrevious.Add (true);
			}
		}

		// The today's special and on-sale collections are copied into new ObservableCollections
		// only so all three can be walked in one loop.
		List<ObservableCollection<DressupElementViewModel>> observableList = new List<ObservableCollection<DressupElementViewModel>> ();
		observableList.Add (DressupObjectList);
		observableList.Add (new ObservableCollection<DressupElementViewModel> (TodaySpecialDressupObjectList.Select(x => (DressupElementViewModel)x)));
		observableList.Add (new ObservableCollection<DressupElementViewModel> (OnSaleDressupObjectList.Select(x => (DressupElementViewModel)x)));

		// An element is refreshed once for each matching id, so an id listed twice refreshes its
		// cell twice.
		foreach(ObservableCollection<DressupElementViewModel > l in observableList) {
			for (int j = 0; j < l.Count(); j++)
			{
				for (int i = 0; i < afterRemoveList.Count(); i ++)
				{
					if (afterRemoveList[i] == l[j].DressupObject.GetItemId())
					{
						l[j].Refresh(0.01f);
					}
				}
			}
		}
	}

	private void UnequipAllItem()
	{
		// Same three-entry cap as a single toggle, but here RemovePrevious is trimmed at once
		// alongside PreviousWornList.
		int previousWornListCount = _dressupManager.PreviousWornList.Count();
		if (previousWornListCount == 3)
		{
			_dressupManager.PreviousWornList [0] .Clear();
			_dressupManager.PreviousWornList.RemoveAt(0);
			_dressupManager.RemovePrevious.RemoveAt(0);
		}
		// The whole current worn list becomes the undo entry with flag false, so undo re-equips
		// everything that was on.
		_dressupManager.PreviousWornList.Add (_dressupManager.GetCurrentWornList());
		_dressupManager.RemovePrevious.Add (false);
		int addedPreviousWornListCount = _dressupManager.PreviousWornList.Count();

		List<ObservableCollection<DressupElementViewModel>> observableList = new List<ObservableCollection<DressupElementViewModel>> ();
		observableList.Add (DressupObjectList);
		observableList.Add (new ObservableCollection<DressupElementViewModel> (TodaySpecialDressupObjectList.Select(x => (DressupElementViewModel)x)));
		observableList.Add (new ObservableCollection<DressupElementViewModel> (OnSaleDressupObjectList.Select(x => (DressupElementViewModel)x)));
		//for unlequip all, need to save to previous first. then loop, if it is equipping. save it to current previous list

		foreach(ObservableCollection<DressupElementViewModel > l in observableList) {

			foreach (DressupElementViewModel v in l)
			{
				// A null element ends the whole method, skipping the character pass and the
				// notifications below.
				if (v == null)
					return;
				// Elements still refreshing are skipped and are not unequipped on this pass.
				if (!v.IsRefreshing)
				{
					if (_dressupManager == null)
					{
						return;
					}
					bool isPreviewing = _currentPreviewItem == null;
					if (v != null)
					{
						this._didChange = true;

						if (v.IsWearing)
						{
							// Worn poses and expressions are appended to the undo entry here as
							// well.
							if (v.DressupObject.UnlockType == UnlockTypeEnum.Pose || v.DressupObject.UnlockType == UnlockTypeEnum.Expression)
							{
								_dressupManager.PreviousWornList [addedPreviousWornListCount-1].Add(v.DressupObject);
							}
						}
						_dressupManager.Unequip(v.DressupObject, isPreviewing);
						v.Refresh (0.01f);
					}

				}
			}
		}

		// The as cast yields null for any other kind of manager, which skips the character pass.
		CharacterDressupManager characterDressupManager = _dressupManager as CharacterDressupManager;
		if (characterDressupManager != null) 
		{
			// For a character, any item still worn that is not in that character's own item list
			// is unequipped with the preview flag set.
			IList<OurMallGame.Models.DB.Item> characterItemList = UserDataService.GetItemListForCharacter(characterDressupManager.Character.CharacterId);

			foreach(IDressupObject o in _dressupManager.GetCurrentWornList())
			{
				// Membership is tested by looking up the Item for each worn object and checking
				// the character's list with Contains.
				bool isCharacterItem = characterItemList.Contains(UserDataService.GetItem(o.GetItemId()));
				if(!isCharacterItem)
				{
					_dressupManager.Unequip(o, true);
				}
			}
		}

		GameController.Instance.ContestRequirementService.OnStaffDressupChanged ();
		UpdateCanSnapshot();
	}

	public void EquipAllPreviousItem()
	{
		int previousWornListCount = _dressupManager.PreviousWornList.Count();
		if (_dressupManager == null)
		{
			return;
		}
		if (_dressupManager.PreviousWornList.Count == 0)
		{
			return;
		}
		// An empty last entry is simply discarded, with no change to what is worn.
		if (_dressupManager.PreviousWornList [previousWornListCount - 1].Count == 0) 
		{
			_dressupManager.PreviousWornList.RemoveAt (previousWornListCount - 1);
			_dressupManager.RemovePrevious.RemoveAt (previousWornListCount - 1);
			return;
		}
		// Flag false: re-equip every stored item, poses and expressions with the preview flag true
		// and everything else with false.
		if (!_dressupManager.RemovePrevious [previousWornListCount - 1]) 
		{
			foreach (IDressupObject v in _dressupManager.PreviousWornList[previousWornListCount-1]) 
			{
				if (v.UnlockType == UnlockTypeEnum.Pose || v.UnlockType == UnlockTypeEnum.Expression)
				{
					_dressupManager.Equip (v, true);
				} 
				else
				{
					_dressupManager.Equip (v, false);
				}
			}  
		} 
		else 
		{
			// Flag true: the entry holds the single item a toggle equipped, at index 0, and it is
			// unequipped.
			_dressupManager.Unequip (_dressupManager.PreviousWornList [previousWornListCount-1][0], false);
		}

		// Worn items are saved before the history entry is popped.
		this._dressupManager.SaveCurrentWornItems();

		_dressupManager.PreviousWornList [previousWornListCount - 1].Clear ();
		_dressupManager.PreviousWornList.RemoveAt (previousWornListCount - 1);
		_dressupManager.RemovePrevious.RemoveAt (previousWornListCount - 1);
		// When this was the only entry, both lists are cleared outright.
		if (previousWornListCount == 1) 
		{
			_dressupManager.PreviousWornList.Clear ();
			_dressupManager.RemovePrevious.Clear ();
		}

		List<ObservableCollection<DressupElementViewModel>> observableList = new List<ObservableCollection<DressupElementViewModel>> ();
		observableList.Add (DressupObjectList);
		observableList.Add (new ObservableCollection<DressupElementViewModel> (TodaySpecialDressupObjectList.Select(x => (DressupElementViewModel)x)));
		observableList.Add (new ObservableCollection<DressupElementViewModel> (OnSaleDressupObjectList.Select(x => (DressupElementViewModel)x)));

		foreach (ObservableCollection<DressupElementViewModel > o in observableList) 
		{
			foreach (DressupElementViewModel v in o) 
			{
				if (v == null)
					return;
				// Every element not already refreshing is refreshed, since any of them may have
				// changed.
				if (!v.IsRefreshing) 
				{
					if (_dressupManager == null) 
					{
						return;
					}
					bool isPreviewing = _currentPreviewItem == null;
					if (v != null) 
					{
						this._didChange = true;
						v.Refresh (0.01f);
					}

				}
			}
		}

		// The Worn tab lists current worn items, so it is reloaded after an undo.
		if (SelectedTab == DressupTabEnum.Worn)
		{
			_loadCurrentWornItems ();
		}
		GameController.Instance.ContestRequirementService.OnStaffDressupChanged ();
		UpdateCanSnapshot();
	}

	public void OnAssetsSorted()
	{
		// Refreshes each main-list cell once the list order has changed.
		foreach (DressupElementViewModel dressupElementViewModel in DressupObjectList)
		{
			dressupElementViewModel.Refresh(0.01f);
		}
	}

	private void _selectElement(ElementViewModel element)
	{
		// The previous selection is cleared only when a different element is chosen; passing null
		// clears it but keeps the old reference in _selectedElementViewModel.
		if (_selectedElementViewModel != null && _selectedElementViewModel != element)
		{
			_selectedElementViewModel.IsSelected = false;
		}
		if (element != null)
		{
			_selectedElementViewModel = element;
			_selectedElementViewModel.IsSelected = true;
		}
	}

	private void _onCategorySelected(int categoryid)
	{
		_lastItemId = 0;
		_lastPoseName = string.Empty;
		_lastExpressionName = string.Empty;

		ElementViewModel currentViewModel = null;
		// If several tabs share the index, the last match is selected; with none, null is passed.
		foreach (ElementViewModel element in CategoryList)
		{
			if (element.Index == categoryid)
			{
				currentViewModel = element;
			}
		}
		_selectElement(currentViewModel);
		this._cancelCurrentPreview(true);

		// Category 0 is the all tab; its list is built once and cached in _FashionCatAllList, then
		// reused on later selections.
		if (categoryid == 0)
		{
			if (this._FashionCatAllList == null)
			{
				this._FashionCatAllList = new List<IDressupObject>();
				IList<IDressupObject> tempList = this.UserDataService.ProductList.Values.ToArray<Product>();
				for (int i = 0; i < tempList.Count; i++)
				{
					IDressupObject dressupObject = tempList [i];
					var item = this.UserDataService.GetItem(dressupObject.GetItemId());
					// Products whose item is missing locally, bags or purses, and items whose
					// category cannot be dressed are left out.
					if (item != null)//It maybe ussupported in local db
					{
						if (this.UserDataService.IsBagOrPurse(item.CategoryId))
						{
							continue;
						}
						Category category = this.UserDataService.GetCategory(item.CategoryId);
						if (category.CanDressup)
						{
							this._FashionCatAllList.Add(dressupObject);
						}
					}
				}
			}
			this._dressupObjects = this._FashionCatAllList;
		}
		else
		{
			this._dressupObjects = this.UserDataService.GetProductListByCategory(categoryid).ToArray<Product>();
		}
			
		// While quest 4001 is available and the not-selected alert has not been shown, product
		// 2000 is taken out of the list.
		bool addHidden = GameController.Instance.QuestService.AvailQuestIdList.Contains(4001);
		if (addHidden) {
			if (!itemNotselectedAlertShown) {
				_dressupObjects = _dressupObjects.Where(x => x.GetProductId() != 2000).ToList ();
			}
		}

		// The first argument is true only for the all tab.
		this.SetDefaultDressupObjects(categoryid == 0, true, false);
		this.Filter(this.UserDataService.DressupFilterParm);

		_hideUnlockWithGemsButton ();

		if (DressupMode == DressupModeEnum.Avatar && _dressupManager != null)
		{
			_dressupManager.UpdateDressupCamera (categoryid);
		}
	}

	private void _onBrandSelected(int brandId)
	{
		_lastItemId = 0;
		_lastPoseName = string.Empty;
		_lastExpressionName = string.Empty;

		ElementViewModel currentViewModel = null;
		foreach (ElementViewModel element in BrandList)
		{
			if (element.Index == brandId)
			{
				currentViewModel = element;
			}
		}
		_selectElement(currentViewModel);

		if (brandId == 0)
		{
			// Unlike the category path, the all-brands list is rebuilt on each selection; in
			// Mannequin mode only whitelisted categories are kept.
			IList<IDressupObject> tempList = this.UserDataService.ProductList.Values.ToArray<Product>();
			IList<IDressupObject> tempList2 = new List<IDressupObject>();
			foreach (var item in tempList)
			{
				Item itemInDB = this.UserDataService.GetItem(item.GetItemId());
				if (itemInDB != null)
				{
					Category category = this.UserDataService.GetCategory(itemInDB.CategoryId);
					if (category.CanDressup && (DressupMode != DressupModeEnum.Mannequin || _whiteList.Contains(category)))
					{
						tempList2.Add(item);
					}
				}
			}
			this._dressupObjects = tempList2;
			this.SetDefaultDressupObjects(true,true,false);
		}
		else
		{
			var dbItemList = this.UserDataService.GetProductListByBrand(brandId).ToList();
			var iDressupList = new List<IDressupObject>();
			foreach (var dbItem in dbItemList)
			{
				// Products without a local item or with a non-dressable category are dropped; in
				// Mannequin mode non-whitelisted categories are dropped as well.
				var item = this.UserDataService.GetItem(dbItem.ItemId);
				if (item != null && this.UserDataService.CanDressup(item.CategoryId))
				{
					if (DressupMode == DressupModeEnum.Mannequin)
					{
						//skip not allowed categories in contest
						if (!_whiteList.Contains(this.UserDataService.GetCategory(item.CategoryId)))
						{
							continue;
						}
					}
					iDressupList.Add(dbItem);
				}
			}
			_dressupObjects = iDressupList;
            this.SetDefaultDressupObjects(true,false,false);
		}
		// Here the preview is cancelled after the list is rebuilt, whereas the category path
		// cancels it before.
		this._cancelCurrentPreview(true);


		this.Filter(this.UserDataService.DressupFilterParm);

		_hideUnlockWithGemsButton ();

		if (DressupMode == DressupModeEnum.Avatar && _dressupManager != null)
		{
			// The camera is always reset to category 0 here, whichever brand is chosen.
			_dressupManager.UpdateDressupCamera (0);
		}
	}

	private void _onYouCustomizationSelected(int categoryId)
	{
		_lastItemId = 0;
		_lastPoseName = string.Empty;
		_lastExpressionName = string.Empty;

		ElementViewModel currentViewModel = null;

		Category itemCategory = null; 

		if (categoryId == 0)
		{
		}
		else
		{
			itemCategory = this.UserDataService.GetCategory(categoryId); 
		}

        // 0 is the "all" tab
		if (categoryId == 0)
		{
			// categoryIds gathers the index of every tab, used to limit the all list to categories
			// that have a tab.
			List<int> categoryIds =  new List<int>();
			foreach (ElementViewModel element in CategoryList)
			{
				if (element.Index == categoryId)
				{
					currentViewModel = element;
				}
				categoryIds.Add(element.Index);
			}

			// Without a tab of index 0 the method returns and leaves the list unchanged.
			if (currentViewModel == null)
			{
				return;
			}
			_selectElement(currentViewModel);

			if (SelectedTab == DressupTabEnum.Fashion && DressupMode != DressupModeEnum.Mannequin)
			{
				// Fashion outside Mannequin mode: customizations in tabbed categories other than
				// Cute, then bag or purse products, then every pose and every expression.
				_dressupObjects = this.UserDataService.YouCustomizationDict.Values.Where(x => categoryIds.Contains(x.Item.CategoryId) && x.Item.CategoryId != (int)CategoryId.Cute).ToArray();

				_dressupObjects = _dressupObjects.Concat(this.UserDataService.ProductList.Values.Where(x => this.UserDataService.IsBagOrPurse(x.CategoryId)).ToArray()).ToArray();

				_dressupObjects = _dressupObjects.Concat(this.UserDataService.PoseDict.Values.ToArray()).ToArray();
				_dressupObjects = _dressupObjects.Concat(this.UserDataService.ExpressionDict.Values.ToArray()).ToArray();
			}
			else if (SelectedTab == DressupTabEnum.Accessory && DressupMode == DressupModeEnum.Mannequin)
			{
				// These branches start from an empty list and union in each whitelisted category.
				_dressupObjects = new IDressupObject[0];
				foreach (Category category in _whiteList)
				{
					// Union drops duplicates by default equality, so an item in two whitelisted
					// categories appears once.
					_dressupObjects = _dressupObjects.Union(this.UserDataService.GetYouCustomizationListByCategory(category.CategoryId).ToArray<YouCustomization>()).ToArray();
				}
			}
			else if (SelectedTab == DressupTabEnum.Fashion && DressupMode == DressupModeEnum.Mannequin)
			{
				_dressupObjects = new IDressupObject[0];
				foreach (Category category in _whiteList)
				{
					_dressupObjects = _dressupObjects.Union(this.UserDataService.GetYouCustomizationListByCategory(category.CategoryId).ToArray<YouCustomization>()).ToArray();
				}
			}
			else
			{
				// Any other tab and mode combination: every customization except those in the Cute
				// category.
				this._dressupObjects = this.UserDataService.YouCustomizationDict.Values.Where(x => this.UserDataService.GetCategory(x.Item.CategoryId).CategoryId != (int)CategoryId.Cute).ToArray();
			}

			this.SetDefaultDressupObjects(true,false,false);
			this.Filter(this.UserDataService.DressupFilterParm);
			this._cancelCurrentPreview(true);
			_hideUnlockWithGemsButton ();
            if (DressupMode == DressupModeEnum.Avatar && _dressupManager != null)
            {
                _dressupManager.UpdateDressupCamera(categoryId);
            }
		}
		else
		{
			foreach (ElementViewModel element in CategoryList)
			{
				if (element.Index == categoryId)
				{
					currentViewModel = element;
				}
			}

			if (currentViewModel == null)
			{
				return;
			}
			_selectElement(currentViewModel);
			if (currentViewModel.Index == (int)CategoryId.Pose)
			{
				// Pose and expression tabs read their own dictionaries and pass false as the first
				// argument to SetDefaultDressupObjects.
				this._dressupObjects = this.UserDataService.PoseDict.Values.ToArray<Pose>();
				this.SetDefaultDressupObjects(false,false,false);
				this.Filter(this.UserDataService.DressupFilterParm);
			}
			else if (currentViewModel.Index == (int)CategoryId.Expression)
			{
				this._dressupObjects = this.UserDataService.ExpressionDict.Values.ToArray<Expression> ();
				this.SetDefaultDressupObjects(false,false,false);
				this.Filter(this.UserDataService.DressupFilterParm);
			}
			else
			{
				this._dressupObjects = this.UserDataService.GetYouCustomizationListByCategory(categoryId).ToArray<YouCustomization>();
				this.SetDefaultDressupObjects(true,false,false);
				this.Filter(this.UserDataService.DressupFilterParm);
			}

			this._cancelCurrentPreview(true);
			_hideUnlockWithGemsButton ();

			if (DressupMode == DressupModeEnum.Avatar && _dressupManager != null)
			{
				_dressupManager.UpdateDressupCamera (categoryId);
			}
		}

	}

	private void _checkDisplayQuestLockedPopup(int questId)
	{
        // Only a positive quest id shows the locked popup with that quest's title; zero or less
        // does nothing.
        if (questId > 0)
        {
            ShowAlert(AlertFactory.CreateLockedByQuestPopup(GameController.Instance.QuestService.GetQuestTitle(questId)));
        }
	}

	public bool getIsPreviewing()
	{
		// Returns the isPreviewing field, not the local flags the methods above compute from
		// _currentPreviewItem.
		return this.isPreviewing;
	}

	public IDressupObject LockedItemDressupObject 
	{
		get
		{
			return this._lockedItemDressupObject;
		}
		set
		{
			// The change notice is raised on each set, even when the value is the same.
			this._lockedItemDressupObject = value;
			this.RaisePropertyChanged (() => LockedItemDressupObject);
		}
	}

	public string LockedItemThumbnail
	{
		get
		{
			return _LockedItemThumbnail;
		}
		set
		{
			// The change notice is raised on each set, so bound thumbnails reload.
			_LockedItemThumbnail = value;
			this.RaisePropertyChanged (() => LockedItemThumbnail);
		}
	}
} 
