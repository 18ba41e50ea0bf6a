/*
 * Defines the shared IAP surface: event argument types, the abstract IapService base that platform
 * services extend, and plain product and receipt data holders. The base keeps Inited, Available,
 * IapInfoList and IapPurchaseData and announces changes through INotifyPropertyChanged. Subclasses
 * report outcomes through RaisePurchaseSucceeded and RaisePurchaseFailed. A single static
 * instance, always the Android service, is created by Instantiate and read through Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EvdaFen.Services;

namespace EvdaFen.Services.Iap
{
	public class IapSucceededEventArgs : EventArgs
	{
		public string OrderId;

		public string Sku;
	}
	public class IapPendingConsumedEventArgs : EventArgs
	{
		public string[] skus;
	}

	public abstract class IapService : IIapService, INotifyPropertyChanged
	{
		public string _keycheck = "GPA.";
		public bool _keycheckEnable = true;


		public string keycheck
		{
		    get { return _keycheck; }
		    set { _keycheck = value; }
		}

		public bool keycheckEnable
		{
		    get { return _keycheckEnable; }
		    set { _keycheckEnable = value; }
		}
#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		void RaisePropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Events
		public event EventHandler<IapSucceededEventArgs> PurchaseSucceeded;

		public event EventHandler<EventArgs> PurchaseFailed;

		protected void RaisePurchaseSucceeded(String[] orderIds, params String[] skus)
		{
			// One event is raised per order id, paired by index with skus and stopping at the
			// shorter array. With order ids ["a","b"] and skus ["x"], only a/x is reported. Empty
			// or null skus, or no subscribers, report nothing.
			if (skus != null && skus.Length > 0 && PurchaseSucceeded != null)
			{
				for (int i = 0; i < orderIds.Length; i++)
				{
					if (i >= skus.Length) break;
					PurchaseSucceeded(this, new IapSucceededEventArgs { OrderId = orderIds[i], Sku = skus[i] });
				}
			}
		}

		protected void RaisePurchaseFailed()
		{
			if (PurchaseFailed != null)
			{
				PurchaseFailed(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Abstract Methods
		public abstract void Init(String apiKey);

		public abstract void RegisterProducts(string[] skus);

		public abstract void Purchase(String sku);

		public abstract void Consume(String[] orderIds, params String[] skus);

		public abstract void ReStorePurchase();
		#endregion

		#region Properties
		
		private bool _inited;
		
		public bool Inited
		{
		    get { return _inited; }
		    // Inited raises PropertyChanged on every set, even when the value is unchanged, while
		    // Available below raises only on a real change.
		    protected set
		    {
		    	_inited = value;
		    	RaisePropertyChanged("Inited");
		    }
		}

		private bool _available;
		public bool Available
		{
			get { return _available; }
			set
			{
				if (value == _available) return;
				_available = value;
				RaisePropertyChanged("Available");
			}
		}


		private List<IapProductInfo> _iapInfoList = new List<IapProductInfo>();

		public List<IapProductInfo> IapInfoList
		{
			get { return _iapInfoList; }
			set
			{
				_iapInfoList = value;
				RaisePropertyChanged("IapInfoList");
			}
		}

		private IapPurchaseData _iapPurchaseData = new IapPurchaseData();

		public IapPurchaseData IapPurchaseData
		{
			get { return _iapPurchaseData; }
			set
			{
				_iapPurchaseData = value;
				RaisePropertyChanged("IapPurchaseData");
			}
		}

		#endregion

		#region Static
		public static bool ShowLocalCurrency = true;

		private static IIapService _instance;
		public static IIapService Instance
		{
			get
			{
				// Reading Instance before Instantiate throws instead of returning null.
				if (_instance == null) throw new InvalidOperationException("IapService is not instantiated");
				return _instance;
			}
			private set { _instance = value; }
		}

		public static IIapService Instantiate()
		{
			// Each call replaces the instance with a new Android service, whose constructor
			// subscribes it to the plugin events again.
			Instance = new IapAndroidService();
			return Instance;
		}
		#endregion
	}

	public class IapProductInfo
	{
		public string ProductId;
		public string Price;
		public string Country;
	}

	public class IapPurchaseData
	{
		public string TransactionId = string.Empty;
		public string Receipt = string.Empty;
		public string Signature = string.Empty;
	}
}
