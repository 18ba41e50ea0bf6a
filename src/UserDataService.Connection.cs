using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Amib.Threading;

using EvdaFen.Data;

using OurMallGame.Models.DB;

using SQLite;

/// <summary>
/// The service's state: the connection, the start-up thread pools and work lists, constants, the
/// game clock's spawn state and the lazily filled caches the other pieces read.
/// </summary>
public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
	/// <summary>
	/// Levels ahead of the player at which hidden assets are shown; also the base gem price of
	/// unlocking a dress-up object early.
	/// </summary>
	public const int HideAssetLevel = 15;
	public const int CurrentMaxLevelCap = 100;
	public const int ContestUnlockLevel = 8;
	public const int CurrentMaxVIPLevelCap = 10;
	public const int NUXLevel = 5;
	public const int BASE_MAX_KEY = 5;
	public const int INIT_KEY = 5;
	/// <summary>
	/// Digits only: the formatted date is parsed as an int (random seed, stored sale date).
	/// </summary>
	public const string dailySpecialDateFormat = "yyyyMMdd";

	/// <summary>
	/// The service created last; StartViewModel creates one per launch.
	/// </summary>
	public static UserDataService Instance { get; private set; }

	public UserDataService()
	{
		Instance = this;
	}

	#region Connection
	private ISQLiteConnection _Connection;
	private ProfilerConnection _ProfilerConnection;
	private ProfilerConnection _LoggedConnection;

	/// <summary>
	/// The database connection, set when the database manager connects and cleared when it
	/// disconnects. While StartLog is on, table accesses go through the profiler.
	/// </summary>
	public ISQLiteConnection Connection
	{
		get
		{
			if (_Connection != null && _ProfilerConnection != null)
			{
				return _ProfilerConnection;
			}
			return _Connection;
		}
		set
		{
			_Connection = value;
			if (_ProfilerConnection != null && value != null)
			{
				StartLog();
			}
		}
	}

	/// <summary>
	/// Records each table access with its callers until StopLog.
	/// </summary>
	public void StartLog()
	{
		_ProfilerConnection = new ProfilerConnection(_Connection);
		_ProfilerConnection.StartLog();
	}

	public void StopLog()
	{
		if (_ProfilerConnection != null)
		{
			_ProfilerConnection.StopLog();
			_LoggedConnection = _ProfilerConnection;
			_ProfilerConnection = null;
			// The profiler only queues the transactions asked of it; they run now, in order.
			var queued = _LoggedConnection.CallBackList.ToArray();
			_LoggedConnection.CallBackList.Clear();
			if (queued.Length > 0 && _Connection != null)
			{
				_Connection.RunInTransaction(() =>
				{
					foreach (var callBack in queued)
					{
						callBack();
					}
				});
			}
		}
	}

	/// <summary>
	/// Writes the accesses recorded between StartLog and StopLog to TableAccess.txt.
	/// </summary>
	public void ListAccess()
	{
		if (_LoggedConnection != null)
		{
			_LoggedConnection.ListAccess();
		}
	}
	#endregion

	#region Threaded pre-init
	private readonly SmartThreadPool STP = new SmartThreadPool();
	private readonly SmartThreadPool STP2 = new SmartThreadPool();
	private readonly List<IWorkItemResult> ThreadWork = new List<IWorkItemResult>();
	private readonly List<IWorkItemResult> ThreadWork2 = new List<IWorkItemResult>();
	private readonly List<IWorkItemResult> ThreadWork3 = new List<IWorkItemResult>();
	private readonly List<IWorkItemResult> QuestWork = new List<IWorkItemResult>();

	public bool IsInited { get; private set; }

	private void PreInitThreadWork1()
	{
		using (new UnityAutoProfiler("DB-E01"))
		{
			// The player's row and the tables the other stages look up come first.
			ThreadWork.Add(STP.QueueWorkItem(() =>
			{
				var tmp = UserData;
			}));
			ThreadWork.Add(STP.QueueWorkItem(() =>
			{
				var tmp = ItemList;
			}));
			ThreadWork.Add(STP.QueueWorkItem(() =>
			{
				var tmp = CharacterList;
			}));
			ThreadWork.Add(STP.QueueWorkItem(() =>
			{
				var tmp = LevelConfigList;
				var tmp2 = VIPLevelConfigList;
			}));
			ThreadWork.Add(STP.QueueWorkItem(() =>
			{
				var tmp = FurnitureList;
			}));
			// The quest repair of the third stage waits for these.
			QuestWork.Add(STP.QueueWorkItem(() =>
			{
				var tmp = QuestDictionary;
			}));
			QuestWork.Add(STP.QueueWorkItem(() =>
			{
				var tmp = UserTaskDictionary;
			}));
			ThreadWork.AddRange(QuestWork);
		}
	}
	#endregion

	#region Notifications
	public void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
	{
		var member = (System.Linq.Expressions.MemberExpression)property.Body;
		RaisePropertyChanged(member.Member.Name, PropertyChanged);
	}

	public void RaisePropertyChanged(string propertyName, PropertyChangedEventHandler handler)
	{
		if (handler != null)
		{
			handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
	#endregion

	/// <summary>
	/// Called with the new level after each level reached.
	/// </summary>
	public Action<int> OnLevelUpAction;

	/// <summary>
	/// When set, the daily special pick also stamps up to four more items with today's date.
	/// </summary>
	public bool RandomDailyNewItemIfNoItemToday;

	/// <summary>
	/// Purchase work waiting for the database; each connect runs one.
	/// </summary>
	public Queue<Action> IapQueue = new Queue<Action>();

	#region Game clock state
	private bool IsSpawningCustomer;
	private float? LastCustomerSpawnTime;
	private float? LastOnlineSellTime;
	private float? LastNUXStatSendTime;
	private bool firstOrderDone;
	private Random _Random;
	#endregion

	#region Caches
	private Dictionary<int, Product> ProductListByItemKey;
	private IDictionary<int, YouCustomization> _youCustomizationByIdDict;
	private IDictionary<int, YouCustomization> _youCustomizationDict;
	private IDictionary<int, List<YouCustomization>> _youCustomtizationListByCategory;
	private IDictionary<int, YouCustomization> _vipShopYouCustomizationList;
	private IDictionary<int, Product> _ProductList;
	private IDictionary<int, List<Product>> _productListByCategory;
	private Dictionary<int, List<Product>> _productListByBrand = new Dictionary<int, List<Product>>();
	private IDictionary<int, Product> _vipShopProductList;
	private IDictionary<int, ProductBehaviour> _ProductBehaviourList;
	private IDictionary<int, Item> _ItemList;
	private IDictionary<int, Props> _PropsList;
	private IList<AppLibrary3DLayerConflict> _AppLibrary3DLayerConflictList;
	private IDictionary<int, IList<Item>> _CharacterItemList;
	private IList<OurMallGame.Models.DB.Animation> _animationList;
	private IList<Character> _CharacterList;
	private ObservableCollection<UserCharacter> _UserCharacterList;
	private IList<CustomerName> _CustomerNameList;
	private AssetTagListGenerator _AssetTagListGenerator;
	private Dictionary<int, Occasions> _occasionDictionary;
	private IList<Occasions> _OccasionList;
	private IList<Furniture> _FurnitureList;
	private IDictionary<int, Furniture> _FurnitureDict;
	private List<UserFurniture> _UserFurnitureList;
	private Dictionary<int, UserFurnitureInventory> _userInventoryDictionary;
	private IList<FurnitureColor> _FurnitureColorList;
	private IList<FurnitureType> _furnitureTypeList;
	private IList<FurnitureLevelLimit> _FurnitureLevelLimitList;
	private IList<Wallpaper> _WallpaperList;
	private IList<FloorTile> _floorTileList;
	private IList<UserFloorTileInventory> _userFloorTileInventoryList;
	private IList<Boutique> _BoutiqueList;
	private IList<UserBoutique> _UserBoutiqueList;
	private IDictionary<int, ExpandBoutique> _ExpandBoutiqueList;
	private IList<Slot> _SlotList;
	private ObservableCollection<UserSlot> _UserSlotList;
	private IDictionary<int, UserProduct> _UserAssetDict;
	private UserData _UserData;
	private UserStatLogger _userStatLogger;
	private IList<LevelConfig> _LevelConfigList;
	private IList<VIPLevelConfig> _VIP_LevelConfigList;
	private IDictionary<int, MetaCategory> _MetaCategoryList;
	private IDictionary<int, Category> _CategoryList;
	private IList<Brand> _BrandList;
	private IList<Manufacturer> _manufacturerList;
	private IDictionary<int, SlideBG> _SlideBGList;
	private Dictionary<int, List<Slide>> _slideShowDictionary = new Dictionary<int, List<Slide>>();
	private IList<RushSlot> _rushSlotList;
	private IList<QuickSell> _QuickSellList;
	private Dictionary<int, Quest> _questDictionary;
	private Dictionary<int, QuestEvent> _QuestEvent;
	private Dictionary<int, Task> _taskDictionary;
	private Dictionary<int, UserTask> _userTaskDictionary;
	private IDictionary<string, UserVIPRewardItem> _UserVIPRewardItemDict;
	private IDictionary<string, UserUnlockItem> _userUnlockItemDict;
	private IDictionary<int, UserUnlockCharacter> _userUnlockCharacterDict;
	private Dictionary<int, Pose> _poseDict;
	private Dictionary<int, Expression> _expressionDict;
	private List<SpecialDealContent> _SpecialDealContentList;
	private IList<SpecialDeal> _SpecialDeals;
	private Dictionary<int, UserSpecialDeal> _userSpecialDealDict;
	private Dictionary<int, SpecialDeal> _userBoughtSpecialDealDict;
	private Dictionary<RewardDealSet, List<RewardDealSetContent>> _FullRewardDealSetDict;
	private List<RewardDealSet> _RewardDealSetList;
	private List<int> _userRewardDealList;
	private Dictionary<int, ColorTag> _colorTagDict;
	private Dictionary<int, FeatureTag> _featureTagDict;
	private IList<GeneralConfig> _GeneralConfigList;
	private List<BundleDownloadInfo> _BundleDownloadInfoList;
	private SortParm _SortingParm;
	private FilterParm _DressupFilterParm;
	private FilterParm _OrderFilterParm;
	private FilterParm _DecoFilterParm;
	private readonly object _UnlockBuildLock = new object();
	private bool _RewardedVideoAvailble;
	private int _SoldOutBoosterRemainTime;
	private int _TipsBoosterRemainTime;
	// -1 (below 0 for the mystery box) marks a value not yet read from its store.
	private int _GlobalVideoLimitToday = -1;
	private int _GlobalVideoAdCustomerCount = -1;
	private float _TipsBoosterTime = -1f;
	private float _SoldOutBoosterTime = -1f;
	private float _UnuseSoldOutBoosterTime = -1f;
	private int _mysteryBoxPickBase = -1;
	private int _mysteryBoxExtraForWeek = -1;
	#endregion
}
