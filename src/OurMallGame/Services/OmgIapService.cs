using System;
using System.Linq;
using EvdaFen.CustomerService;
using EvdaFen.Services.Iap;

namespace OurMallGame.Services
{
	/// <summary>
	/// Delivers the game's purchases: a purchase of a deal's SKU unlocks the deal's contents and
	/// earns its VIP points, the player counts as paying and the deal leaves the active ones. While
	/// the database is closed (the app paused) a delivery waits in the user data's IAP queue, which
	/// runs when it reconnects.
	/// </summary>
	public class OmgIapService
	{
		private UserDataService _userDataService;

		/// <summary>
		/// Starts delivering the store's purchases into the user data, and once starts billing (no
		/// store licence key is held here) with the SKUs of the catalogue's deals.
		/// </summary>
		public void PrepareForIap(UserDataService userDataService)
		{
			if (_userDataService == null)
			{
				IapService.Instance.PurchaseSucceeded += OnPurchaseSucceeded;
				var skus = userDataService.GetSpecialDeals().Select(x => x.Sku).ToArray();
				IapService.Instance.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "Inited" && IapService.Instance.Inited)
						IapService.Instance.RegisterProducts(skus);
				};
				IapService.Instance.Init(string.Empty);
			}
			_userDataService = userDataService;
		}

		private void OnPurchaseSucceeded(object sender, IapSucceededEventArgs e)
		{
			Action deliver = () => Deliver(e.Sku);
			if (_userDataService.Connection != null)
				deliver();
			else
				_userDataService.IapQueue.Enqueue(deliver);
		}

		private void Deliver(string sku)
		{
			var deal = _userDataService.GetSpecialDeal(sku);
			if (deal == null)
				return;
			_userDataService.UnlockSpecialDealContents(deal);
			_userDataService.EarnVIP_Pt(deal.VipPoint);
			CustomerService.Instance.RecordPurchase();
			GameController.Instance.SpecialDealService.UpdateActiveDeals();
		}
	}
}
