using System;
using EvdaFen.CustomerService;
using EvdaFen.Services.Iap;

namespace OurMallGame.Services
{
	/// <summary>
	/// Delivers the game's purchases: a purchase of a deal's SKU unlocks the deal's contents and
	/// earns its VIP points, and the player counts as paying. While the database is closed (the app
	/// paused) a delivery waits in the user data's IAP queue, which runs when it reconnects.
	/// </summary>
	public class OmgIapService
	{
		private UserDataService _userDataService;

		/// <summary>Starts delivering the store's purchases into the user data.</summary>
		public void PrepareForIap(UserDataService userDataService)
		{
			if (_userDataService == null)
				IapService.Instance.PurchaseSucceeded += OnPurchaseSucceeded;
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
		}
	}
}
