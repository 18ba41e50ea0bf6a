/*
 * Loads the user's game data from the SQLite connection into lazily built caches and repairs
 * certain saved quest and first-launch state. Init first calls StartThreadedPreInit, which queues
 * work on two thread pools: one pool fills the caches by reading their properties, the other runs
 * the quest repairs once the quest work is done. The handle lists ThreadWork, ThreadWork2 and
 * ThreadWork3 are shared state, and the WaitThreadInit methods block on them. First-launch setup
 * waits for two of these lists before writing new-user rows in one transaction. The rest are
 * lookups over the cached tables, each built on first access and then reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Amib.Threading;

using EvdaFen.Data;

using OurMallGame.Models.DB;

using SQLite;

using UnityEngine;
using System.ComponentModel;
using Debug = UnityEngine.Debug;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{

	/// <summary>
	/// Queues one STP work item per cache and adds each handle to ThreadWork2, so the caches load
	/// on pool threads while the caller goes on. Each lambda only reads a lazy property; the read
	/// itself is what builds and stores the cache. Each using scope ends as soon as its item is
	/// queued, not when the load finishes.
	/// </summary>
	private void PreInitThreadWork2()
	{
		using (new UnityAutoProfiler("DB-E02"))
		{
		using (new UnityAutoProfiler("DB-01"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
			{
				var tmp = ProductListByCategory;
			}));
		}
		using (new UnityAutoProfiler("DB-03"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = YouCustomizationListByCategory;
				}));
		}
		using (new UnityAutoProfiler("DB-05"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = YouCustomizationDict;
				}));
		}
		using (new UnityAutoProfiler("DB-07"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = ProductList;
				}));
		}
		using (new UnityAutoProfiler("DB-08"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = ProductBehaviourList;
				}));
		}
		using (new UnityAutoProfiler("DB-10"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = PropsList;
				}));
		}

		using (new UnityAutoProfiler("DB-11"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = CharacterItemList;
				}));
		}
		using (new UnityAutoProfiler("DB-12"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = UserCharacterList;
				}));
		}
		using (new UnityAutoProfiler("DB-13"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = OccasionDictionary;
				}));
		}
		using (new UnityAutoProfiler("DB-15"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = UserInventoryDictionary;
				}));
		}
		using (new UnityAutoProfiler("DB-16"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = UserSlotList;
				}));
		}
		using (new UnityAutoProfiler("DB-17"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = UserAssetDict;
				}));
		}
		using (new UnityAutoProfiler("DB-18"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = MetaCategoryList;
				}));
		}
		using (new UnityAutoProfiler("DB-19"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = CategoryList;
				}));
		}
		using (new UnityAutoProfiler("DB-20"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = SlideBGList;
				}));
		}
		using (new UnityAutoProfiler("DB-21"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = ExpandBoutiqueList;
				}));
		}
		using (new UnityAutoProfiler("DB-23"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = TaskDictionary;
				}));
		}
		using (new UnityAutoProfiler("DB-24"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = UserVIPRewardItemDict;
				}));
		}
		using (new UnityAutoProfiler("DB-25"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = UserUnlockItemDict;
				}));
		}
		using (new UnityAutoProfiler("DB-26"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = UserUnlockCharacterDict;
				}));
		}
		using (new UnityAutoProfiler("DB-27"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = PoseDict;
				}));
		}
		using (new UnityAutoProfiler("DB-28"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = ExpressionDict;
				}));
		}
		using (new UnityAutoProfiler("DB-29"))
		{
			ThreadWork2.Add(STP.QueueWorkItem(() =>
				{
					var tmp = QuestEvent;
				}));
		}
		}
	}

	private void PreInitThreadWork3()
	{
		using (new UnityAutoProfiler("nothing"))
		{
		}
		using (new UnityAutoProfiler("DB-E03"))
		{
			// The quest repair runs on STP2 with its handle in ThreadWork3, so WaitThreadInit3 is
			// the way to block until it has finished.
			ThreadWork3.Add(STP2.QueueWorkItem(() =>
				{
					HackFixQuestData();
				}));
		}

	}

	/// <summary>
	/// Moves the end time of one quest event's quests forward, at most once per event unless force
	/// is true. A flag in UserConfigService, keyed by the fixed prefix plus the event id, records
	/// the run; for event 8 the key ends in "finish8". Returns false when skipped and true after a
	/// run.
	/// </summary>
	public bool UDS_HackRestartQuestEvent(int questEventId, bool force = false)
	{
		bool restarted = UserConfigService.Instance.GetBool("restarted_quest_event_first_included_finish" + questEventId);
		if (restarted && force == false)
		{
			return false;
		}

		List<Quest> quests = GetQuestsByQuestEvent(questEventId);
		foreach (Quest oq in quests)
		{
			// A quest with no user row is left alone, since there is no saved progress to change.
			UserQuest uq = GetUserQuestTable().FirstOrDefault(x => x.QuestId == oq.QuestId);
			if (uq != null)
			{
				// Finished or rewarded event quests keep their state and only get a later end
				// time. Outdated event quests are also reset to "new_quest". Quests that are not
				// event quests are skipped.
				if (uq.State == "finished" || uq.State == "rewarded")
				{
					if (oq.IsQuestEvent)
					{
						// The new end time is the session start plus the quest's event span, moved
						// on by the game time and the paused time of this session. For example, a
						// 10:00 start, a 2 h span, 300 s of game time and 60 s paused give 12:06.
						uq.EndTime = GameController.Instance.StartGameTimeInUTC.Add(oq.QuestEventTimeSpan)
							.AddSeconds(EvdaFen.GameTime.Time)
							.AddSeconds(EvdaFen.GameTime.TotalPausedGameTimeWithinSession);

						uq.Save();
					}
					else
					{
						continue;
					}
				}
				else if (uq.State == "outdated")
				{
					if (oq.IsQuestEvent)
					{
						uq.EndTime = GameController.Instance.StartGameTimeInUTC.Add(oq.QuestEventTimeSpan)
							.AddSeconds(EvdaFen.GameTime.Time)
							.AddSeconds(EvdaFen.GameTime.TotalPausedGameTimeWithinSession);
						uq.State = "new_quest";
						uq.Save();
						continue;
					}
				}
			}
		}

		// The flag is set even when no quest needed a change, so the next call without force
		// returns false.
		UserConfigService.Instance.SetBool("restarted_quest_event_first_included_finish" + questEventId, true);

		return true;
	}

	/// <summary>
	/// Restarts a single outdated duration quest with the same once-only flag scheme. If the user
	/// has no row for the quest, the flag is not set but true is still returned, so a later call
	/// tries again.
	/// </summary>
	public bool UDS_HackRestartQuestDuration(int questId, bool force = false)
	{
		bool restarted = UserConfigService.Instance.GetBool("restarted_duration_quest_first_" + questId);
		if (restarted && force == false)
		{
			return false;
		}

		Quest oq = GetQuest(questId);
		UserQuest uq = GetUserQuestTable().FirstOrDefault(x => x.QuestId == oq.QuestId);
		if (uq != null)
		{
			try
			{
				// The flag is read a second time inside the try, and the same early return
				// applies.
				restarted = UserConfigService.Instance.GetBool("restarted_duration_quest_first_" + questId);
				if (restarted && force == false)
				{
					return false;
				}

				// Only the "outdated" state is reset. The new end time uses the quest's duration
				// span instead of an event span, built the same way as in
				// UDS_HackRestartQuestEvent.
				if (uq != null && uq.State == "outdated")
				{
					if (oq.IsDurationQuest)
					{
						uq.EndTime = GameController.Instance.StartGameTimeInUTC.Add(oq.DurationTimeSpan)
							.AddSeconds(EvdaFen.GameTime.Time)
							.AddSeconds(EvdaFen.GameTime.TotalPausedGameTimeWithinSession);
						uq.State = "new_quest";
						uq.Save();
					}
				}

				UserConfigService.Instance.SetBool("restarted_duration_quest_first_" + questId, true);
			}
			catch (Exception e)
			{
				// An exception is logged and not thrown again, so the method still returns true.
				Debug.LogException(e);
			}
		}
		return true;
	}

	public void HackFixQuestData()
	{
		// Blocks until all QuestWork items finish, because the repairs read and save user quest
		// rows that this work produces.
		SmartThreadPool.WaitAll(QuestWork.ToArray());
		UDS_HackRestartQuestEvent(23);
		UDS_HackRestartQuestEvent(8);

		UDS_HackRestartQuestDuration(6225);
		UDS_HackRestartQuestDuration(6364);
	}

	/// <summary>
	/// Only queues the work and returns without waiting. Callers use the WaitThreadInit methods
	/// before relying on a cache being fully loaded.
	/// </summary>
	public void StartThreadedPreInit()
	{
		Debug.Log("User data service start pre init");
		using (new UnityAutoProfiler("DB-AllDICTS"))
		{
			PreInitThreadWork1();
			PreInitThreadWork2();
			PreInitThreadWork3();
		}
	}



	/// <summary>
	/// Blocks until every handle in ThreadWork is done, then logs the wait time in milliseconds.
	/// WaitThreadInit2 and WaitThreadInit3 do the same for their own lists.
	/// </summary>
	public void WaitThreadInit()
	{
		var sw = new Stopwatch();
		sw.Start();
		SmartThreadPool.WaitAll(ThreadWork.ToArray());

		sw.Stop();
		Debug.Log("Waited1:" + sw.ElapsedMilliseconds);
	}

	public void WaitThreadInit2()
	{
		var sw = new Stopwatch();
		sw.Start();
		SmartThreadPool.WaitAll(ThreadWork2.ToArray());

		sw.Stop();
		Debug.Log("Waited2:" + sw.ElapsedMilliseconds);
	}

	public void WaitThreadInit3()
	{
		var sw = new Stopwatch();
		sw.Start();
		SmartThreadPool.WaitAll(ThreadWork3.ToArray());

		sw.Stop();
		Debug.Log("Waited3:" + sw.ElapsedMilliseconds);
	}

	/// <summary>
	/// Starts the threaded loads, seeds any missing user rows, runs first-launch setup when needed,
	/// and finally sets IsInited.
	/// </summary>
	public void Init()
	{
		StartThreadedPreInit();

		// Characters are seeded only when the unlocked-character table is empty. A user with at
		// least one unlocked character gets nothing added here.
		if (UserUnlockCharacterDict.Count() == 0)
		{
			// Only customers and unique customers whose SpawnLevel is at or below the user level
			// qualify. At user level 5, a character with SpawnLevel 5 is added and one with
			// SpawnLevel 6 is not.
			foreach (var character in CharacterList.Where(x => (UserData.UserLevel >= x.SpawnLevel &&
				(x.CharacterType == CharacterType.Customer || x.CharacterType == CharacterType.Unique_Customer))
			))
			{
				if (getUserUnlockCharacterByUnlockId(character.CharacterId) == null)
				{
					AddUserUnlockCharacter(character);
					// The starting state follows the character's StartDeactivated flag. The state
					// end date is set to DateTime.MinValue.
					if (character.StartDeactivated)
					{
						UpdateUnlockedCharacterState(character.CharacterId, (int)CharacterUnlockState.Deactivated);
					}
					else
					{
						UpdateUnlockedCharacterState(character.CharacterId, (int)CharacterUnlockState.Active);
					}
					UpdateUnlockedCharacterBoutiqueId(character.CharacterId, character.BoutiqueId);
					UpdateUnlockedCharacterStateEndDate(character.CharacterId, DateTime.MinValue);
				}
			}
		}

		// If no task row has SuccessAssistTaskCount equal to 0, every row is set to 0 and saved.
		// For counts 2, 5 and 1, all three become 0; if any row already holds 0, nothing changes.
		// An empty table passes the test, but the loop then does nothing.
		if (GetUserTaskTable().Where((
			UserTask ut) => ut.SuccessAssistTaskCount == 0).Count() == 0)
		{
			// ToArray takes a snapshot of the rows before they are saved inside the loop.
			foreach (UserTask ut in GetUserTaskTable().ToArray())
			{
				ut.SuccessAssistTaskCount = 0;
				ut.Save();
			}
		}



		if (UserData.IsFirstLaunch)
		{
			TimeIndependentFirstLaunchSetup();
		}

		// The device id is filled in only while it is null or empty, so a stored id is never
		// replaced.
		if (string.IsNullOrEmpty(UserData.DeviceId))
		{
			UserData.DeviceId = EvdaFen.SystemInfo.DeviceUniqueIdentifier;
		}

		IsInited = true;
	}

	private void TimeIndependentFirstLaunchSetup()
	{
		Debug.Log("TimeIndependentFirstLaunchSetup");
		// The new player's starting data is written once the threaded loads are done; the loaded
		// lists it adds rows to are dropped so they load again with them.
		WaitThreadInit();
		WaitThreadInit2();
		// RunInTransaction groups all the new-user inserts into one commit, so a failure inside it
		// rolls them back together.
		Connection.RunInTransaction(() =>
		{
			PrepopulateDataForNewUser();
		});
		_UserCharacterList = null;
		_userInventoryDictionary = null;
		// Stores the running application version as the first-install version.
		UserConfigService.Instance.SetString(UserConfigKey.first_install_version, EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion);
	}

	/// <summary>
	/// Clearing IsFirstLaunch and saving it means the next Init skips
	/// TimeIndependentFirstLaunchSetup.
	/// </summary>
	public void TimeDependentFirstLaunchSetup()
	{
		UserData.IsFirstLaunch = false;
		UserData.Save();
	}

	public void SetupInitialUserSlots()
	{
	}

	/// <summary>
	/// Returns the stored preference string, or a fixed default when that string is null or empty.
	/// </summary>
	public static string TimeLimitedLabel
	{
		get
		{
			string val = EvdaFen.IO.Preferences.Instance.GetString(UserConfigKey.AssetIconLabel);
			if (string.IsNullOrEmpty(val))
			{
				return "Going/nSoon";
			}

			return val;
		}
	}

	/// <summary>
	/// Built from the config table on first access and kept for the life of the service.
	/// </summary>
	IList<GeneralConfig> GeneralConfigList
	{
		get { return _GeneralConfigList ?? (_GeneralConfigList = GetGeneralConfigTable().ToList()); }
	}

	public string GetGeneralConfigValue(GeneralConfigType type)
	{
		// The key is matched against the enum member's name, so GeneralConfigType.X looks for the
		// key "X". When no row matches, an error is logged and an empty string is returned.
		GeneralConfig generalConfig = GeneralConfigList.Where(y => y.Key.Equals(type.ToString())).FirstOrDefault();
		if (generalConfig == null)
		{
			Debug.LogError("Cannot Get Config: " + type.ToString());
			return string.Empty;

		}
		return generalConfig.Value;
	}

	public List<BundleDownloadInfo> BundleDownloadInfoList
	{
		get
		{
			return _BundleDownloadInfoList ?? (_BundleDownloadInfoList = Connection.Table<BundleDownloadInfo>().ToList());
		}
	}

	/// <summary>
	/// Collects the distinct EfaFileName values for placed furniture, filled slots and worn items.
	/// The result comes from a HashSet, so its order is not defined.
	/// </summary>
	public List<string> GetPreloadAssetList()
	{
		HashSet<string> resultHashSet = new HashSet<string>();

		foreach (UserFurniture uf in UserFurnitureList)
		{
			if (uf.Product != null)
			{
				Item i = GetItem(uf.Product.ItemId);
				if (i == null) continue;
				string efaPath = i.EfaFileName;
				if (resultHashSet.Contains(efaPath)) continue;

				resultHashSet.Add(efaPath);

			}

		}

		foreach (UserSlot us in UserSlotList)
		{
			// A ProductId of 0 marks a slot with nothing in it. A product or item id that can't be
			// found is also skipped.
			if (us.ProductId == 0) continue;
			Product p = GetProduct(us.ProductId);
			if (p == null) continue;
			Item i = GetItem(p.ItemId);
			if (i == null) continue;
			string efaPath = i.EfaFileName;

			if (resultHashSet.Contains(efaPath)) continue;

			resultHashSet.Add(efaPath);
		}

		List<UserCharacterWornItem> uwi = GetUserCharacterWornItemTable().ToList();

		foreach (UserCharacterWornItem ucwi in uwi)
		{
			Item i = GetItem(ucwi.ItemId);
			// Worn items count only when their AssetType is "efa" and their CategoryId is not 13.
			if (i == null || i.AssetType != "efa" || i.CategoryId == 13) continue;
			string efaPath = i.EfaFileName;

			if (resultHashSet.Contains(efaPath)) continue;

			resultHashSet.Add(efaPath);

		}

		return resultHashSet.ToList();
	}

	#region Product

	public ITableQuery<YouCustomization> GetYouCustomizationTable()
	{
		return Connection.Table<YouCustomization>();
	}

	/// <summary>
	/// Returns null instead of throwing when the id is not in ProductList.
	/// </summary>
	public Product GetProduct(int productId)
	{
		Product product;
		return ProductList.TryGetValue(productId, out product) ? product : null;
	}

	public ITableQuery<Product> GetProductTable()
	{
		return Connection.Table<Product>();
	}

	/// <summary>
	/// Builds each brand's product list once with three queries and caches it. Later calls return
	/// the same List object, so changes a caller makes to it change the cache as well.
	/// </summary>
	public List<Product> GetProductListByBrand(int brandId)
	{

		if (!_productListByBrand.ContainsKey(brandId))
		{
			var conn = Connection;
			if (conn == null)
			{
				var e = new Exception("NullReferenceException:conn is null GetProductListByBrand(caught)");
				Debug.LogException(e);
			}
			if (_productListByBrand == null)
			{
				var e = new Exception("NullReferenceException:GetProductListByBrand is null GetProductListByBrand(caught)");
				Debug.LogException(e);
			}
			// Selects products whose item has this brand_id. The IN test ignores the repeated ids
			// that the join with brand produces.
			_productListByBrand.Add(brandId, conn.Query<Product>($"SELECT * FROM product WHERE item_id IN (SELECT item.item_id FROM item, brand WHERE item.brand_id = {brandId});"));
			// Adds products in category 70 that carry this brand_id directly.
			_productListByBrand[brandId].AddRange(conn.Query<Product>(
				 $"SELECT * FROM product WHERE category_id = 70 AND brand_id = {brandId};"));

			// Uses the lowest and highest BEAUTY category ids as a range. With BEAUTY categories
			// 40 and 42, category 41 is also matched. The query runs only when at least one BEAUTY
			// category exists.
			List<int> categories = CategoryList.Where(
				 x => x.Value.UITabGroupEnum == CategoryUITabGroupEnum.BEAUTY).Select(
					  x => x.Key).ToList();
			if (categories.Count > 0)
			{
				_productListByBrand[brandId].AddRange(conn.Query<Product>(
					 $"SELECT * FROM product WHERE category_id BETWEEN {categories.Min()} AND {categories.Max()} AND brand_id = {brandId};"));
			}
		}

		return _productListByBrand[brandId];
	}

	/// <summary>
	/// Only creates an empty dictionary, so the pre-init read does no database work for this one.
	/// </summary>
	IDictionary<int, List<Product>> ProductListByCategory
	{
		get { return _productListByCategory ?? (_productListByCategory = new Dictionary<int, List<Product>>()); }
	}

	/// <summary>
	/// Built once from ProductList, keeping products whose minimum VIP level is above 0. Entries
	/// are keyed by item id, so two such products with the same item id would make Add throw.
	/// </summary>
	public IDictionary<int, Product> VipShopProductList
	{
		get
		{
			if (_vipShopProductList == null)
			{
				_vipShopProductList = new Dictionary<int, Product>();
				foreach (var item in ProductList)
				{
					if (item.Value.GetMinVipLevel() > 0)
					{
						_vipShopProductList.Add(item.Value.GetItemId(), item.Value);
					}
				}
			}
			return _vipShopProductList;
		}
	}

	/// <summary>
	/// Filters ProductList on every call and keeps no cache.
	/// </summary>
	public IEnumerable<Product> GetProductListByCategory(int categoryId)
	{
		return ProductList.Values.Where(x => x.CategoryId == categoryId);
	}
	#endregion

	#region YouCustomization
	IDictionary<int, List<YouCustomization>> YouCustomizationListByCategory
	{
		get { return _youCustomtizationListByCategory ?? (_youCustomtizationListByCategory = new Dictionary<int, List<YouCustomization>>()); }
	}

	/// <summary>
	/// Built once from YouCustomizationDict, using the same VIP rule and item-id key as
	/// VipShopProductList.
	/// </summary>
	public IDictionary<int, YouCustomization> VipShopYouCustomizationList
	{
		get
		{
			if (_vipShopYouCustomizationList == null)
			{
				_vipShopYouCustomizationList = new Dictionary<int, YouCustomization>();
				foreach (var item in YouCustomizationDict)
				{
					if (item.Value.GetMinVipLevel() > 0)
					{
						_vipShopYouCustomizationList.Add(item.Value.GetItemId(), item.Value);
					}
				}
			}
			return _vipShopYouCustomizationList;
		}
	}


	public IEnumerable<YouCustomization> GetYouCustomizationListByCategory(int categoryId)
	{
		if (!YouCustomizationListByCategory.ContainsKey(categoryId))
		{
			// Each category is queried only on its first request and then served from the
			// dictionary.
			YouCustomizationListByCategory.Add(categoryId, Connection.Query<YouCustomization>($"SELECT * FROM you_customization WHERE item_id IN (SELECT item.item_id FROM item, category WHERE item.category_id = {categoryId} );"));
		}
		return YouCustomizationListByCategory[categoryId];
	}

	public Product GetProductByItemId(int itemId)
	{
		if (ProductListByItemKey == null)
		{
			GameController.Instance.StartProfile("ProductListByItemKey");
			// The item-id index is built on first use and includes only products with ItemId above
			// 0, so an id of 0 or below always returns null. ToDictionary throws if two products
			// share an item id.
			ProductListByItemKey = ProductList.Values.Where(x => x.ItemId > 0).ToDictionary(x => x.ItemId);
			GameController.Instance.EndProfile("ProductListByItemKey");
		}

		// Any exception during the lookup gives null instead.
		try
		{
			if (ProductListByItemKey.ContainsKey(itemId))
			{
				return ProductListByItemKey[itemId];
			}

			return null;
		}
		catch (Exception)
		{
			return null;
		}
	}

	public YouCustomization GetYouCustomizationByItemId(int itemId)
	{
		if (YouCustomizationByIdDict.ContainsKey(itemId))
		{
			return YouCustomizationByIdDict[itemId];
		}

		return null;
	}

	/// <summary>
	/// Returns null for an unknown id.
	/// </summary>
	public YouCustomization GetYouCustomization(int youCustId)
	{
		if (!YouCustomizationDict.ContainsKey(youCustId))
		{
			return null;
		}

		return YouCustomizationDict[youCustId];
	}

	public IDictionary<int, YouCustomization> YouCustomizationDict
	{
		get
		{
			// The profiler scope wraps only the first build, which loads the whole table keyed by
			// YouCustomizationId.
			if (_youCustomizationDict == null)
				using (new UnityAutoProfiler("DB-YouCustomization"))
					_youCustomizationDict = GetYouCustomizationTable().ToDictionary(x => x.YouCustomizationId);
			return _youCustomizationDict;
		}
	}

	#endregion




}
