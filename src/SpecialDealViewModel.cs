using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Services.Iap;
using OurMallGame.Services;

/// <summary>
/// The special-deal popup over the active deals. Buying one asks the store for the deal's SKU; the
/// IAP delivery service (OmgIapService) hands out its contents once it is paid.
/// </summary>
public class SpecialDealViewModel : BaseViewModel
{
	public IList<OmgSpecialDeal> ActiveDeals
	{
		get { return GameController.Instance.SpecialDealService.ActiveDeals; }
	}

	private ICommand _BuyCommand;
	public ICommand BuyCommand
	{
		get { return _BuyCommand ?? (_BuyCommand = new MvxCommand<OmgSpecialDeal>(deal => IapService.Instance.Purchase(deal.SpecialDealInfo.Sku))); }
	}
}
