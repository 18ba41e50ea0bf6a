/*
 * Holds the order panel's state as bindable properties whose setters raise a property-changed
 * notice. Choosing a brand or category switches the tab and clears the chosen product, so
 * ChooseProduct picks the tab first and sets the product last. The contest shortcut turns a
 * requirement into one of these choices and, if the panel is closed, opens the order state with
 * the resulting product, category and brand. OnEnter and OnLeave track whether the panel is open.
 */
using OurMallGame.Models.DB;

/// <summary>
/// The order panel: the product, brand or category chosen for ordering into the slots, and the
/// close-up of the chosen product.
/// </summary>
public class OrderViewModel : BaseViewModel
{
	public enum OrderTab
	{
		None,
		Catogory,
		Brand,
	}

	public OrderViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}

	public void Init()
	{
		SelectedTab = OrderTab.Catogory;
		CloseUpAssetVisible = true;
	}

	public SlotPanelViewModel SlotPanel { get; set; }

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

	private OrderTab _SelectedTab;
	public OrderTab SelectedTab
	{
		get { return _SelectedTab; }
		private set
		{
			_SelectedTab = value;
			RaisePropertyChanged(() => SelectedTab);
		}
	}

	private Product _SelectedProduct;
	public Product SelectedProduct
	{
		get { return _SelectedProduct; }
		private set
		{
			_SelectedProduct = value;
			RaisePropertyChanged(() => SelectedProduct);
		}
	}

	private int _SelectedBrandId;
	public int SelectedBrandId
	{
		get { return _SelectedBrandId; }
		private set
		{
			_SelectedBrandId = value;
			RaisePropertyChanged(() => SelectedBrandId);
		}
	}

	private int _SelectedCategoryId;
	public int SelectedCategoryId
	{
		get { return _SelectedCategoryId; }
		private set
		{
			_SelectedCategoryId = value;
			RaisePropertyChanged(() => SelectedCategoryId);
		}
	}

	private bool _CloseUpAssetVisible;
	/// <summary>Whether the close-up of the chosen product shows; panels opened over the order panel hide it.</summary>
	public bool CloseUpAssetVisible
	{
		get { return _CloseUpAssetVisible; }
		private set
		{
			_CloseUpAssetVisible = value;
			RaisePropertyChanged(() => CloseUpAssetVisible);
		}
	}

	public void OnEnter()
	{
		IsOpen = true;
	}

	public void OnLeave()
	{
		IsOpen = false;
		// The tab, brand and category stay as they were; only the product is cleared, so a
		// reopened panel has no product chosen.
		SelectedProduct = null;
	}

	public void HideCloseUpAsset()
	{
		CloseUpAssetVisible = false;
	}

	public void ShowCloseUpAsset()
	{
		CloseUpAssetVisible = true;
	}

	/// <summary>Chooses the product, opening the tab asked for on the product's brand or category.</summary>
	public void ChooseProduct(int productId, OrderTab tab)
	{
		var product = UserDataService.GetProduct(productId);
		if (product == null)
			return;
		switch (tab)
		{
			case OrderTab.Brand:
				ChooseBrand(product.BrandId);
				break;
			case OrderTab.Catogory:
				ChooseCategory(product.CategoryId);
				break;
		}
		// Set after the switch because ChooseBrand and ChooseCategory reset SelectedProduct to
		// null. With OrderTab.None neither runs, so the tab and ids are left unchanged.
		SelectedProduct = product;
	}

	public void ChooseBrand(int brandId)
	{
		SelectedTab = OrderTab.Brand;
		SelectedBrandId = brandId;
		SelectedProduct = null;
	}

	public void ChooseCategory(int categoryId)
	{
		SelectedTab = OrderTab.Catogory;
		SelectedCategoryId = categoryId;
		SelectedProduct = null;
	}

	/// <summary>The contest shortcut for stock requirements: the item's product, the brand or the type.</summary>
	public void OnContestRequirementGoCallback(object obj)
	{
		var parameter = (ContestRequirementGoParameter)obj;
		var condition = parameter.ShortcutCondition;
		// A value of 0 or less falls back to IntValueOr; for example, IntValue 0 and IntValueOr 7
		// give 7.
		int value = condition.IntValue <= 0 ? condition.IntValueOr : condition.IntValue;
		switch (condition.Label)
		{
			case ContestRequirement.LabelType.SpecificItem:
				var product = UserDataService.GetProductByItemId(value);
				if (product != null)
					ChooseProduct(product.ProductId, OrderTab.Catogory);
				break;
			case ContestRequirement.LabelType.Brand:
				ChooseBrand(value);
				break;
			case ContestRequirement.LabelType.Type:
				ChooseCategory(value);
				break;
		}
		// When the panel is already open, the choices above update it in place. When it is closed,
		// 0 is passed as the product id if no product is chosen.
		if (!IsOpen)
			OurMallGame.Services.StateService.Instance.GoToOrderState(SelectedProduct == null ? 0 : SelectedProduct.ProductId, SelectedCategoryId, SelectedBrandId);
	}
}
