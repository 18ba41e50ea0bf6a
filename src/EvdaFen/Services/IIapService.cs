using System;
using System.Collections.Generic;
using System.ComponentModel;
using EvdaFen.Services.Iap;

namespace EvdaFen.Services
{
	/// <summary>
	/// The in-app purchase service as the game reaches it (IapService.Instance): billing start, the
	/// product list, purchases and their consumption, restore, and the order key check.
	/// </summary>
	public interface IIapService : INotifyPropertyChanged
	{
		string keycheck { get; set; }

		bool keycheckEnable { get; set; }

		event EventHandler<IapSucceededEventArgs> PurchaseSucceeded;

		event EventHandler<EventArgs> PurchaseFailed;

		void Init(String apiKey);

		void RegisterProducts(string[] skus);

		void Purchase(String sku);

		void ReStorePurchase();

		bool Inited { get; }

		bool Available { get; }

		List<IapProductInfo> IapInfoList { get; }

		IapPurchaseData IapPurchaseData { get; }
	}
}
