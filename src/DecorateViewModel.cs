using System.Collections.Generic;
using System.Linq;
using OurMallGame.Models.DB;

/// <summary>
/// The decorate panel: furniture by type or manufacturer, name search, the furniture chosen, and the
/// capacity the player's level allows.
/// </summary>
public class DecorateViewModel : BaseViewModel
{
	public DecorateViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
		Furnitures = new List<Furniture>();
	}

	public void Init()
	{
		FurnitureCapacityViewModel = new FurnitureCapacityViewModel(UserDataService);
		InitFurnitureType(0);
	}

	public FurnitureCapacityViewModel FurnitureCapacityViewModel { get; private set; }

	private bool _IsOpen;
	public bool IsOpen
	{
		get { return _IsOpen; }
		private set
		{
			_IsOpen = value;
			RaisePropertyChanged(() => IsOpen);
		}
	}

	private bool _IsSnapShot;
	/// <summary>True while a boutique snapshot is being taken from the decorate panel.</summary>
	public bool IsSnapShot
	{
		get { return _IsSnapShot; }
		set
		{
			_IsSnapShot = value;
			RaisePropertyChanged(() => IsSnapShot);
		}
	}

	public int SelectedFurnitureTypeId { get; private set; }

	public Manufacturer SelectedManufacturer { get; private set; }

	public Furniture SelectedFurniture { get; private set; }

	/// <summary>The furniture listed: the chosen type's, or the last search's.</summary>
	public IList<Furniture> Furnitures { get; private set; }

	public string SearchText { get; private set; }

	/// <summary>Lists the furniture of a type (none for 0), leaving out hidden pieces the player has not unlocked.</summary>
	public void InitFurnitureType(int furnitureTypeId)
	{
		SelectedFurnitureTypeId = furnitureTypeId;
		Furnitures = furnitureTypeId == 0 ? new List<Furniture>()
			: UserDataService.GetFurnitureByType(furnitureTypeId).ToList().Where(IsListed).ToList();
		RaisePropertyChanged(() => SelectedFurnitureTypeId);
		RaisePropertyChanged(() => Furnitures);
	}

	private bool IsListed(Furniture furniture)
	{
		return !furniture.IsHidden || UserDataService.HasUserUnlockItem(furniture);
	}

	public void ResetUIState()
	{
		SearchText = null;
		SelectedManufacturer = null;
		SelectedFurniture = null;
		IsSnapShot = false;
		RaisePropertyChanged(() => SearchText);
		RaisePropertyChanged(() => SelectedManufacturer);
		RaisePropertyChanged(() => SelectedFurniture);
	}

	public void ChooseFurnitureType(int furnitureTypeId, int furnitureId)
	{
		InitFurnitureType(furnitureTypeId);
		SelectedFurniture = UserDataService.GetFurniture(furnitureId);
		RaisePropertyChanged(() => SelectedFurniture);
	}

	public void ChooseManufacturer(int manufacturerId, int furnitureId)
	{
		SelectedManufacturer = UserDataService.GetManufacturer(manufacturerId);
		SelectedFurniture = UserDataService.GetFurniture(furnitureId);
		RaisePropertyChanged(() => SelectedManufacturer);
		RaisePropertyChanged(() => SelectedFurniture);
	}

	/// <summary>Lists the furniture whose name holds the text, in any case.</summary>
	public void OnSearch(string text)
	{
		SearchText = text;
		var lower = (text ?? string.Empty).ToLowerInvariant();
		Furnitures = UserDataService.GetFurnitureTable().ToList()
			.Where(x => IsListed(x) && x.DisplayName != null && x.DisplayName.ToLowerInvariant().Contains(lower)).ToList();
		RaisePropertyChanged(() => SearchText);
		RaisePropertyChanged(() => Furnitures);
	}

	public void OnEnter()
	{
		IsOpen = true;
	}

	public void OnLeave()
	{
		IsOpen = false;
		IsSnapShot = false;
	}

	/// <summary>The contest shortcut for decoration requirements: the piece's type with the piece chosen.</summary>
	public void OnContestRequirementGoCallback(object obj)
	{
		var parameter = (ContestRequirementGoParameter)obj;
		var condition = parameter.ShortcutCondition;
		int value = condition.IntValue <= 0 ? condition.IntValueOr : condition.IntValue;
		if (condition.Label == ContestRequirement.LabelType.Furniture)
		{
			var furniture = UserDataService.GetFurniture(value);
			if (furniture != null)
				ChooseFurnitureType(furniture.FurnitureTypeId, furniture.FurnitureId);
		}
	}
}
