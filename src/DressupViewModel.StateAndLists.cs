using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore.WeakSubscription;
using DG.Tweening;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
	/// <summary>The face animation played while a dressed character idles.</summary>
	public const int DressupIdleFaceAnimationAssetId = 633;

	/// <summary>Frames the contest tip waits after the contest dress-up is shown.</summary>
	private const int DressupPlaySwipeRightAnimationId = 1;

	/// <summary>Cells the grid keeps and reuses while it scrolls.</summary>
	private const int ElementPoolSize = 16;

	#region backing fields and state

	private DressupModeEnum _dressupMode;
	private DressupTabTypeEnum _dressupTabType;
	private AssetSortOrder _assetSortOrder = AssetSortOrder.LevelAscending;
	private AssetSortOrder _lastAssetSortOrder = AssetSortOrder.LevelAscending;
	private bool _filterEnabled;
	private bool _ShowFilter;
	private bool _ShowRemoveAll;
	private IList<IDressupObject> _dressupObjects = new List<IDressupObject>();
	private DressupElementViewModel _selectedGemUnlock;
	private ElementViewModel _selectedElementViewModel;
	private DressupTabEnum _selectedTab = DressupTabEnum.None;
	private bool _ShowShareButton;
	private bool _displayMannequin;
	private bool _refreshMannequin;
	private int _userFurnitureId;
	private bool _showItemLockedPopup;
	private bool _canDressup;
	private bool _canContestSnapshot;
	private string _contestIcon;
	private string _DailySpecialBackgroundTextureName;
	private string _OnSaleBackgroundTextureName;
	private string _DressupBg;
	private string _ContestFullfillForQuestDisplay;
	private IDressupObject _lockedItemDressupObject;
	private string _LockedItemThumbnail;
	private int _SetContentIndex;
	private int _startIndex;
	private int _ContentLength;
	private int _minSwipeValue;
	private string _contestBgTexture;
	private string _snapshotBgTexture;
	private Texture2D _snapshotTex;
	private bool _forShareClub;
	private int _contestSubmissionCost;
	private bool _showLoading;

	private DressupManager _dressupManager;
	private IDressupObject _currentPreviewItem;
	private Contest _contest;
	private FurnitureView _FurnitureView;
	private List<Category> _whiteList = new List<Category>();
	private Dictionary<int, int> _productCategoryLevelReqDict;
	private List<IDressupObject> _FashionCatAllList;
	private bool _isEntered;
	private bool _didChange;
	private bool isPreviewing;
	private bool itemNotselectedAlertShown;
	private int _lastItemId;
	private string _lastPoseName = string.Empty;
	private string _lastExpressionName = string.Empty;
	private DressupTabEnum _LastSelectedCat = DressupTabEnum.None;

	private ICommand _shareSnapshotCommand;
	private ICommand _onTabSelected;
	private ICommand _doneCommand;
	private ICommand _ChangeLightModeCommand;
	private ICommand _contestCheatSubmitCommand;

	/// <summary>The running turn of the character, replaced by each new swipe.</summary>
	public Tweener rotateTween;

	#endregion

	public DressupViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
		DressupObjectList = new ObservableCollection<DressupElementViewModel>();
		TodaySpecialDressupObjectList = new ObservableCollection<DailySpecialElementViewModel>();
		OnSaleDressupObjectList = new ObservableCollection<DailySpecialElementViewModel>();
		CategoryList = new List<ElementViewModel>();
		BrandList = new List<ElementViewModel>();
		// The dress-up room's contest indicator: its shortcuts jump within the room.
		ContestIndicatorViewModel = new ContestIndicatorViewModel(userDataService) { Callback = OnContestRequirementGoCallback };
		// A filter chosen on the filter panel is applied to the list on show.
		AddDisposable(UserDataService.WeakSubscribe(() => UserDataService.DressupFilterParm, OnDressupFilterParmChanged));
	}

	#region properties

	/// <summary>The grid's cells, reused as the list scrolls.</summary>
	public ObservableCollection<DressupElementViewModel> DressupObjectList { get; private set; }

	private ObservableCollection<DailySpecialElementViewModel> _TodaySpecialDressupObjectList;
	public ObservableCollection<DailySpecialElementViewModel> TodaySpecialDressupObjectList
	{
		get { return _TodaySpecialDressupObjectList; }
		set
		{
			_TodaySpecialDressupObjectList = value;
			RaisePropertyChanged(() => TodaySpecialDressupObjectList);
		}
	}

	private ObservableCollection<DailySpecialElementViewModel> _OnSaleDressupObjectList;
	public ObservableCollection<DailySpecialElementViewModel> OnSaleDressupObjectList
	{
		get { return _OnSaleDressupObjectList; }
		set
		{
			_OnSaleDressupObjectList = value;
			RaisePropertyChanged(() => OnSaleDressupObjectList);
		}
	}

	private IList<ElementViewModel> _CategoryList;
	/// <summary>The tab's categories; index 0 is "all".</summary>
	public IList<ElementViewModel> CategoryList
	{
		get { return _CategoryList; }
		private set
		{
			_CategoryList = value;
			RaisePropertyChanged(() => CategoryList);
		}
	}

	private IList<ElementViewModel> _BrandList;
	/// <summary>The brand tab's brands; index 0 is "all".</summary>
	public IList<ElementViewModel> BrandList
	{
		get { return _BrandList; }
		private set
		{
			_BrandList = value;
			RaisePropertyChanged(() => BrandList);
		}
	}

	public AskForAdviceViewModel AskForAdvice { get; private set; }

	private bool _ShowVipShopDressupBg;
	public bool ShowVipShopDressupBg
	{
		get { return _ShowVipShopDressupBg; }
		set
		{
			_ShowVipShopDressupBg = value;
			RaisePropertyChanged(() => ShowVipShopDressupBg);
		}
	}

	private bool _ShowDailyDressupBg;
	public bool ShowDailyDressupBg
	{
		get { return _ShowDailyDressupBg; }
		set
		{
			_ShowDailyDressupBg = value;
			RaisePropertyChanged(() => ShowDailyDressupBg);
		}
	}

	private bool _ShowWhiteDressupBg;
	public bool ShowWhiteDressupBg
	{
		get { return _ShowWhiteDressupBg; }
		set
		{
			_ShowWhiteDressupBg = value;
			RaisePropertyChanged(() => ShowWhiteDressupBg);
		}
	}

	private bool _ChangeIconsInVipShop;
	/// <summary>Flipped to make the tab icons refresh.</summary>
	public bool ChangeIconsInVipShop
	{
		get { return _ChangeIconsInVipShop; }
		set
		{
			_ChangeIconsInVipShop = value;
			RaisePropertyChanged(() => ChangeIconsInVipShop);
		}
	}

	private bool _UpdateSortButtons;
	/// <summary>Flipped to make the sort buttons refresh.</summary>
	public bool UpdateSortButtons
	{
		get { return _UpdateSortButtons; }
		set
		{
			_UpdateSortButtons = value;
			RaisePropertyChanged(() => UpdateSortButtons);
		}
	}

	private bool _ShowDownloadPanel;
	public bool ShowDownloadPanel
	{
		get { return _ShowDownloadPanel; }
		set
		{
			_ShowDownloadPanel = value;
			RaisePropertyChanged(() => ShowDownloadPanel);
		}
	}

	private bool _ShowZoomButton;
	public bool ShowZoomButton
	{
		get { return _ShowZoomButton; }
		set
		{
			_ShowZoomButton = value;
			RaisePropertyChanged(() => ShowZoomButton);
		}
	}

	private bool _IsContest;
	public bool IsContest
	{
		get { return _IsContest; }
		set
		{
			_IsContest = value;
			RaisePropertyChanged(() => IsContest);
		}
	}

	private bool _ShowSubmitYesNoPanel;
	public bool ShowSubmitYesNoPanel
	{
		get { return _ShowSubmitYesNoPanel; }
		set
		{
			_ShowSubmitYesNoPanel = value;
			RaisePropertyChanged(() => ShowSubmitYesNoPanel);
		}
	}

	private bool _DownloadAsTransparent;
	public bool DownloadAsTransparent
	{
		get { return _DownloadAsTransparent; }
		set
		{
			_DownloadAsTransparent = value;
			RaisePropertyChanged(() => DownloadAsTransparent);
		}
	}

	private int _LightMode;
	public int LightMode
	{
		get { return _LightMode; }
		set
		{
			_LightMode = value;
			RaisePropertyChanged(() => LightMode);
		}
	}

	/// <summary>Set when a dress-up quest finished; the screen then closes by itself.</summary>
	public bool TriggerAutoClose { get; set; }

	/// <summary>0 shows the whole character, 1 the face.</summary>
	public int ZoomLevel { get; set; }

	public int PanLevel { get; set; }

	/// <summary>True while the unlocked-item popup opened from this screen is showing.</summary>
	public bool ShowingUnlockDressupItemPopup { get; set; }

	/// <summary>True on the worn tab when nothing beyond the defaults is worn.</summary>
	public bool ShowNoExtraAssetWornLabel
	{
		get { return SelectedTab == DressupTabEnum.Worn && _dressupObjects.Count == 0; }
	}

	public string NoItemsOnScreenText
	{
		get { return _dressupObjects.Count == 0 && SelectedTab != DressupTabEnum.Worn ? "No items here yet." : string.Empty; }
	}

	#endregion

	#region helpers for the cells

	internal bool IsWearingObject(IDressupObject dressupObject)
	{
		return _dressupManager != null && _dressupManager.IsWearing(dressupObject);
	}

	/// <summary>
	/// Owned objects can be worn: those unlocked, and those needing no purchase here that are not
	/// products and are within the player's level. Products are designed or bought first.
	/// </summary>
	internal bool IsObjectUnlocked(IDressupObject dressupObject)
	{
		if (UserDataService.HasUserUnlockItem(dressupObject))
			return true;
		return !dressupObject.IsProduct() && !dressupObject.RequiresPurchaseInDressup
			&& dressupObject.GetUnlockLevel() <= UserDataService.UserData.UserLevel;
	}

	/// <summary>Shows the unlock button on a cell whose object is locked (hiding it on the cell before).</summary>
	internal void OfferUnlock(DressupElementViewModel element)
	{
		_hideUnlockWithGemsButton();
		_selectedGemUnlock = element;
		element.ShowUnlockButton = true;
		RaisePropertyChanged(() => SelectedGemUnlock);
		LockedItemDressupObject = element.DressupObject;
		LockedItemThumbnail = element.DressupObject.GetThumbnail();
		ShowItemLockedPopup = true;
	}

	#endregion

	#region lists

	private ElementViewModel _newElement(int index, string name, Action<int> onSelected)
	{
		return new ElementViewModel(index, name, e => onSelected(e.Index));
	}

	/// <summary>
	/// Fills the selected tab's category or brand entries (the first, index 0, stands for all) and,
	/// unless told not to, selects "all". Tabs without entries load their objects directly.
	/// </summary>
	private void _loadSubcategoryElements(bool selectDefault = true)
	{
		_selectedElementViewModel = null;
		_dressupObjects = new List<IDressupObject>();
		var categories = UserDataService.CategoryList.Values;
		switch (SelectedTab)
		{
			case DressupTabEnum.Fashion:
				DressupTabType = DressupTabTypeEnum.Category;
				CategoryList = new[] { _newElement(0, "All", _onCategorySelected) }
					.Concat(categories.Where(x => x.CanDressup && !x.OnlyForYou && !UserDataService.IsAccessory(x.CategoryId))
						.Select(x => _newElement(x.CategoryId, x.DisplayName, _onCategorySelected))).ToList();
				if (selectDefault)
					_onCategorySelected(0);
				break;
			case DressupTabEnum.Look:
			case DressupTabEnum.Accessory:
			case DressupTabEnum.Beauty:
				DressupTabType = DressupTabTypeEnum.Category;
				bool accessoriesOnly = SelectedTab == DressupTabEnum.Accessory;
				var entries = new List<ElementViewModel> { _newElement(0, "All", _onYouCustomizationSelected) };
				foreach (var category in categories.Where(x => x.CanDressup && (x.OnlyForYou || UserDataService.IsAccessory(x.CategoryId))))
				{
					if (accessoriesOnly && !UserDataService.IsAccessory(category.CategoryId))
						continue;
					// Accessory products are listed here too, by product category.
					entries.Add(category.OnlyForYou || category.CategoryId == (int)CategoryId.Pose || category.CategoryId == (int)CategoryId.Expression
						? _newElement(category.CategoryId, category.DisplayName, _onYouCustomizationSelected)
						: _newElement(category.CategoryId, category.DisplayName, _onCategorySelected));
				}
				if (!accessoriesOnly && !entries.Any(x => x.Index == (int)CategoryId.Pose))
					entries.Add(_newElement((int)CategoryId.Pose, "Poses", _onYouCustomizationSelected));
				if (!accessoriesOnly && !entries.Any(x => x.Index == (int)CategoryId.Expression))
					entries.Add(_newElement((int)CategoryId.Expression, "Expressions", _onYouCustomizationSelected));
				CategoryList = entries;
				if (selectDefault)
					_onYouCustomizationSelected(0);
				break;
			case DressupTabEnum.Brand:
				DressupTabType = DressupTabTypeEnum.Brand;
				BrandList = new[] { _newElement(0, "All", _onBrandSelected) }
					.Concat(UserDataService.BrandList.Select(x => _newElement(x.BrandId, x.DisplayName, _onBrandSelected))).ToList();
				if (selectDefault)
					_onBrandSelected(0);
				break;
			case DressupTabEnum.Worn:
				DressupTabType = DressupTabTypeEnum.Hidden;
				_loadCurrentWornItems();
				break;
			case DressupTabEnum.Contest:
				// Award items: the great reward items of the finished contests.
				DressupTabType = DressupTabTypeEnum.Hidden;
				_dressupObjects = GameController.Instance.ContestService.AllFinishContestList
					.Where(x => x.RewardGreatType == "item")
					.Select(x => (IDressupObject)new ContestRewardItem(x.ContestId, x.RewardGreatValue, x.RewardItemName)).ToList();
				SetDefaultDressupObjects(false, false, false);
				Filter(UserDataService.DressupFilterParm);
				break;
			case DressupTabEnum.VipShop:
				DressupTabType = DressupTabTypeEnum.Hidden;
				_dressupObjects = UserDataService.ProductList.Values.Where(x => x.GetMinVipLevel() > 0).Cast<IDressupObject>().ToList();
				SetDefaultDressupObjects(false, true, false);
				Filter(UserDataService.DressupFilterParm);
				break;
			case DressupTabEnum.DailySpecial:
				DressupTabType = DressupTabTypeEnum.Hidden;
				_dressupObjects = UserDataService.DailySpecialItems.Values.ToList();
				Filter(null);
				break;
		}
		_refreshMiscUI();
	}

	/// <summary>A mannequin lists only the categories its white list allows.</summary>
	private void _loadMannequinSubcategoryElements(List<Category> whiteList, bool selectDefault)
	{
		_selectedElementViewModel = null;
		_dressupObjects = new List<IDressupObject>();
		DressupTabType = DressupTabTypeEnum.Category;
		if (SelectedTab == DressupTabEnum.Brand)
		{
			BrandList = new[] { _newElement(0, "All", _onBrandSelected) }
				.Concat(UserDataService.BrandList.Select(x => _newElement(x.BrandId, x.DisplayName, _onBrandSelected))).ToList();
			if (selectDefault)
				_onBrandSelected(0);
		}
		else
		{
			CategoryList = new[] { _newElement(0, "All", _onYouCustomizationSelected) }
				.Concat(whiteList.Select(x => _newElement(x.CategoryId, x.DisplayName, _onCategorySelected))).ToList();
			if (selectDefault)
				_onYouCustomizationSelected(0);
		}
		_refreshMiscUI();
	}

	/// <summary>The worn tab lists what the character or mannequin wears now.</summary>
	private void _loadCurrentWornItems()
	{
		_dressupObjects = _dressupManager == null ? new List<IDressupObject>() : _dressupManager.GetCurrentWornList();
		_rebuildElements();
		_refreshMiscUI();
	}

	/// <summary>
	/// Readies the loaded objects: hidden objects the player has not unlocked go (unless cheating),
	/// objects past the fashion hide level go when asked, and the rest are sorted by AssetSortOrder
	/// unless their order is to be kept.
	/// </summary>
	private void SetDefaultDressupObjects(bool applyHideLevel, bool dropHidden, bool keepOrder)
	{
		IEnumerable<IDressupObject> objects = _dressupObjects ?? new List<IDressupObject>();
		if (dropHidden && !UserDataService.UserData.IsCheating)
			objects = objects.Where(x => !x.IsHidden || UserDataService.HasUserUnlockItem(x));
		if (applyHideLevel)
		{
			int hideLevel = UserDataService.GetFashionHideLevel();
			objects = objects.Where(x => x.GetUnlockLevel() <= hideLevel);
		}
		if (!keepOrder)
		{
			switch (AssetSortOrder)
			{
				case AssetSortOrder.VipLevelAscending:
					objects = objects.OrderBy(x => x.GetMinVipLevel()).ThenBy(x => x.GetUnlockLevel());
					break;
				case AssetSortOrder.VipLevelDescending:
					objects = objects.OrderByDescending(x => x.GetMinVipLevel()).ThenBy(x => x.GetUnlockLevel());
					break;
				default:
					objects = objects.OrderBy(x => x.GetUnlockLevel()).ThenBy(x => x.SortId);
					break;
			}
		}
		_dressupObjects = objects.ToList();
	}

	/// <summary>
	/// Keeps the objects that have one of the filter's colour tags (when any is chosen) and one of
	/// its feature tags (when any is chosen), then fills the grid.
	/// </summary>
	private void Filter(FilterParm filterParm)
	{
		bool byColor = filterParm != null && filterParm.ColorTagIds.Count > 0;
		bool byFeature = filterParm != null && filterParm.FeatureTagIds.Count > 0;
		if (byColor)
			_dressupObjects = _dressupObjects.Where(x => filterParm.ColorTagIds.Contains(x.ColorTagId1)
				|| filterParm.ColorTagIds.Contains(x.ColorTagId2) || filterParm.ColorTagIds.Contains(x.ColorTagId3)).ToList();
		if (byFeature)
			_dressupObjects = _dressupObjects.Where(x => new[] { x.FeatureTagId1, x.FeatureTagId2, x.FeatureTagId3,
				x.FeatureTagId4, x.FeatureTagId5, x.FeatureTagId6 }.Any(filterParm.FeatureTagIds.Contains)).ToList();
		FilterEnabled = byColor || byFeature;
		_rebuildElements();
		_refreshMiscUI();
	}

	private void OnDressupFilterParmChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (!_isEntered)
			return;
		// The list is loaded again from the selected entry, so the new filter replaces the old one.
		if (_selectedElementViewModel != null)
			_selectedElementViewModel.SelectCommand.Execute(null);
		else if (DressupMode == DressupModeEnum.Mannequin)
			_loadMannequinSubcategoryElements(_whiteList, true);
		else
			_loadSubcategoryElements(true);
	}

	/// <summary>Sizes the grid's cells to the objects (at most the pool) and fills them from the top.</summary>
	private void _rebuildElements()
	{
		int count = Math.Min(ElementPoolSize, _dressupObjects.Count);
		while (DressupObjectList.Count > count)
			DressupObjectList.RemoveAt(DressupObjectList.Count - 1);
		while (DressupObjectList.Count < count)
			DressupObjectList.Add(new DressupElementViewModel(this, _previewItem, OnAssetSelectedEquipUnequipItem, DressupObjectList.Count));
		_startIndex = 0;
		ReInitAllItems();
		StartIndex = 0;
	}

	private void _hideUnlockWithGemsButton()
	{
		if (_selectedGemUnlock != null)
		{
			_selectedGemUnlock.ShowUnlockButton = false;
			_selectedGemUnlock = null;
			RaisePropertyChanged(() => SelectedGemUnlock);
		}
	}

	/// <summary>
	/// Selects an object as a tap on its cell would, but only puts on what is not worn yet: an owned
	/// object is put on, a locked one previewed with the unlock button offered.
	/// </summary>
	private void OnSelected(IDressupObject dressupObject)
	{
		var element = DressupObjectList.FirstOrDefault(x => x.DressupObject == dressupObject)
			?? DressupObjectList.FirstOrDefault(x => x.DressupObject != null && x.DressupObject.UnlockType == dressupObject.UnlockType
				&& x.DressupObject.UnlockId == dressupObject.UnlockId);
		if (element == null || _dressupManager == null)
			return;
		if (IsObjectUnlocked(element.DressupObject))
		{
			// A preview still on (of the object before it was unlocked) goes first, so it is put on for good.
			_cancelCurrentPreview(true);
			if (!_dressupManager.IsWearing(element.DressupObject))
				OnAssetSelectedEquipUnequipItem(element);
		}
		else
		{
			_previewItem(element);
			OfferUnlock(element);
		}
	}

	#endregion

	#region buying, contest, snapshot and camera

	/// <summary>An unlock ahead of the level requirement: the object is bought with gems at once.</summary>
	private void _unlockOrBuy(IDressupObject dressupObject, Item item, int cost, bool isGemItem, bool isFromPostUnlock, Action<bool> callback)
	{
		_commitBuyGemLookItem(dressupObject, isGemItem, cost, item, callback);
	}

	/// <summary>
	/// A contest entry can be sent once the look meets the requirements, when the contest dressed
	/// for is the one the requirements are counted for.
	/// </summary>
	private void UpdateCanSnapshot()
	{
		var requirements = GameController.Instance.ContestRequirementService;
		CanContestSnapshot = IsContest && (_contest == null || requirements.ActiveContestId != _contest.ContestId || requirements.IsAllRequirementsMet);
	}

	private void _onContestDressupShown(Contest contest, bool showContestTip)
	{
		if (showContestTip && contest != null)
		{
			ShowViewModel<ContestTipViewModel>(new ContestTipViewModel.Parameters
			{
				Title = contest.Title,
				TipImagePath = contest.TipImagePath,
				Duration = 3,
			});
		}
	}

	/// <summary>Sends the player's own avatar outfit to the player's profile.</summary>
	private void UpdateUserWearingProfile()
	{
		DynamoDBService.UpdateUserWearing(GameController.Instance.ContestService.GetCurrentDressingMeta());
	}

	public void ZoomToFace()
	{
		var character = _dressupManager as CharacterDressupManager;
		if (character != null)
			character.DressupCameraImpl.AvatarZoomToFace();
		// A zoom forced by a contest (no zoom button) stays as it is.
		if (ShowZoomButton)
		{
			ZoomLevel = 1;
			RaisePropertyChanged(() => ZoomLevel);
		}
	}

	public void ResetZoom()
	{
		var character = _dressupManager as CharacterDressupManager;
		if (character != null)
			character.DressupCameraImpl.AvatarResetZoom();
		if (ShowZoomButton)
		{
			ZoomLevel = 0;
			RaisePropertyChanged(() => ZoomLevel);
		}
	}

	/// <summary>Lays the character out for a snapshot; RestoreAfterSnapshot undoes it.</summary>
	private void PrepareSnapshot()
	{
		var mannequin = _dressupManager as MannequinDressupManager;
		if (mannequin != null)
			mannequin.PrepareSnapshot();
		else if (_dressupManager != null)
			_dressupManager.DressupCameraImpl.PrepareSnapshot();
	}

	private void RestoreAfterSnapshot()
	{
		var mannequin = _dressupManager as MannequinDressupManager;
		if (mannequin != null)
			mannequin.RestoreAfterSnapshot();
		else if (_dressupManager != null)
			_dressupManager.DressupCameraImpl.RestoreAfterSnapshot();
	}

	private void RemoveSnapshotTex()
	{
		if (SnapshotTex != null)
		{
			UnityEngine.Object.Destroy(SnapshotTex);
			SnapshotTex = null;
		}
	}

	#endregion
}
