/*
 * Picks, caches and prices the daily special items. The DailySpecialItems getter builds the set
 * once per cached value: for the same server date it reloads the item ids saved in user config,
 * otherwise it draws up to four items with a generator seeded from the date, then either stamps
 * more items as today's dailies or adds those already dated today, and saves the date and ids
 * back. The checks below read that set or an item's DailyLimitedDate, and GetDailySpecialCost
 * applies a discount seeded from the saved date and item id.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using EvdaFen;
using EvdaFen.Data;
using OurMallGame.Models.DB;

	/// <summary>
	/// This is an Access Object (http://msdn.microsoft.com/en-us/library/ms973812.aspx) to tap the states of
	/// the game.
	/// </summary>
	public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
	{
		/// <summary>
		/// Cache for the getter; null means not yet built, so setting the property to null makes
		/// the next read rebuild or reload the set.
		/// </summary>
		private Dictionary<int, IDressupObject> _DailySpecialItems;
		public Dictionary<int, IDressupObject> DailySpecialItems 
		{
			get {
				// The locked and no-server-time cases return a fresh empty dictionary without
				// filling the cache, so a later read after unlock or time sync still builds the
				// real set.
				if (GameController.Instance.IsDailySpecialLocked)
					return new Dictionary<int, IDressupObject>();
				if (_DailySpecialItems != null)  										// daily items are calculated already
					return _DailySpecialItems;
				if (!EvdaFen.GameTime.IsStartGameServerTimeReady)
					return new Dictionary<int, IDressupObject>();
				
				// Daily special items have empty now
				_DailySpecialItems = new Dictionary<int, IDressupObject>();
				var currentDate = EvdaFen.GameTime.StartGameServerTime;
				var serverDate = currentDate.ToString(dailySpecialDateFormat);
				var lastSaleItemDate = UserConfigService.Instance.GetString(UserConfigKey.LastSaleItemDate, string.Empty);
				// A stored date equal to today means the set was already chosen today; reloading
				// the saved ids keeps it stable across restarts, without re-applying the level or
				// ownership filters.
				if (serverDate == lastSaleItemDate)
				{
					var lastSaleItemList = UserConfigService.Instance.GetArrayList(UserConfigKey.LastSaleItemList,
																				   new ArrayList());
					if (lastSaleItemList.Count > 0)
					{
						// Doesn't recalculate daily limit items if there exists record for new day
                        foreach (var o in lastSaleItemList)
                        {                                
                            var itemId = int.Parse(o.ToString());
                            if (itemId == 0) continue;

                            // Get the user facing item represented by the the usable element with the matching primary key.
                            IDressupObject item = GetProductByItemId(itemId);
                            
                            // Lookup order is product, then customization, then a contest reward
                            // item wrapped as a worn item; an id none of these resolve is dropped.
                            if (item == null)
                            {
                                item = GetYouCustomizationByItemId(itemId);
                            }
                            
                            if (item == null && IsContestRewarditem(UnlockTypeEnum.Item, itemId))
                            {
                                item = new DressupViewModel.CurrentlyWornItem()
                                {
                                    Item = GetItem(itemId),
                                };
                            }
                            if (item != null && !_DailySpecialItems.ContainsKey(item.GetItemId()))
                                _DailySpecialItems.Add(item.GetItemId(), item);
                        }
						// An empty stored list falls through to a fresh draw.
						return _DailySpecialItems;
					}
				}
			
				// int.Parse needs the dailySpecialDateFormat string to be digits within int range.
				// The same date gives the same seed, so redraws on one day produce the same
				// sequence for the same pool.
				var vRandomInt = int.Parse(serverDate);
				var vRandomGenerator = new System.Random(vRandomInt);

				// Calculate daily limited items
				// filter items to include only the daily items
				var vDailyYCList = 
					from x in ProductList
					where x.Value.DailyLimitedDate.ToString(dailySpecialDateFormat).Equals(serverDate)
					select (x.Value as IDressupObject);
				
				var vDailyItemList = 
					from x in YouCustomizationDict
					where x.Value.DailyLimitedDate.ToString(dailySpecialDateFormat).Equals(serverDate)
					select (x.Value as IDressupObject);
				
				var vAvaliableItems = new List<IDressupObject>();
				
				// The regular pool holds items with an item id, unlocked by level, not yet owned,
				// visible, and not tied to mysteries, quests, events, VIP or special deals; a
				// DailyLimitedDate equal to DateTime.MinValue, compared as text, marks an item
				// never made a dated daily.
				var vAvailableItembyUser =
					(from x in ProductList.Select( x => x.Value)
					 where x.ItemId > 0 
					  && IsMysteryItem(x.UnlockType, x.ItemId) == false
					  && x.UnlockLevel <= UserData.UserLevel 
					  && x.IsHidden == false
					  && HasUserUnlockItem(x) == false 
					  && x.UnlockQuestId == 0 
					  && IsSpecialDealOrVIPItem(UnlockTypeEnum.Item, x.ItemId) == false
					  && x.QuestEventId == 0
					  && x.MinVipLevel == 0
					  && x.DailyLimitedDate.ToString().Equals(System.DateTime.MinValue.ToString())
					 select x as IDressupObject).ToList();
				
				var vAvailableYCbyUser =
					(from x in YouCustomizationDict.Select( x => x.Value)
					 where x.ItemId > 0  
					 && IsMysteryItem(x.UnlockType, x.ItemId) == false
					 && x.UnlockLevel <= UserData.UserLevel 
					 && x.IsHidden == false
					 && HasUserUnlockItem(x) == false 
					 && x.UnlockQuestId == 0 
					 && IsSpecialDealOrVIPItem(UnlockTypeEnum.Item, x.ItemId) == false
					 && x.QuestEventId == 0
					 && x.MinVipLevel == 0
					 && x.DailyLimitedDate.ToString().Equals(System.DateTime.MinValue.ToString())
					 select x as IDressupObject);

				vAvaliableItems.AddRange(vAvailableItembyUser);
				vAvaliableItems.AddRange(vAvailableYCbyUser);
				
				// Draws up to four without replacement: with 10 candidates, positions come from
				// [0,10), then [0,9), and so on. A picked id already in the set is still removed
				// but not added again, so the set can hold fewer than four.
				var finalCount = vAvaliableItems.Count < 4 ? vAvaliableItems.Count : 4; 
				for (var i = 0; i < finalCount; i++) {
					var pos = vRandomGenerator.Next(0, vAvaliableItems.Count);
					if (!_DailySpecialItems.ContainsKey(vAvaliableItems[pos].GetItemId()))
						_DailySpecialItems.Add(vAvaliableItems[pos].GetItemId(), vAvaliableItems[pos]);
					vAvaliableItems.RemoveAt(pos);
				}
				
				// When the flag is set, up to four more pool items are stamped with the current
				// UTC time and saved as dated dailies; otherwise items already dated today are
				// added.
				if (RandomDailyNewItemIfNoItemToday) {
					finalCount = vAvaliableItems.Count < 4 ? vAvaliableItems.Count : 4;
					for (var i = 0; i < finalCount; i++) {
						var pos = vRandomGenerator.Next(0, vAvaliableItems.Count);
						var vDressUpObj = vAvaliableItems[pos];
						var updateSucceed = false;
						if (vDressUpObj is OurMallGame.Models.DB.Product) 
						{
							var vProduct = ProductList.Select(x => x.Value).Where(x => x.ProductId == vDressUpObj.GetProductId()).FirstOrDefault();
							vProduct.DailyLimitedDate = System.DateTime.UtcNow;
							vProduct.Save();
							updateSucceed = true;
						}
						else if (vDressUpObj is OurMallGame.Models.DB.YouCustomization)
						{
							var vYouCustomization = YouCustomizationDict.Select(x => x.Value).Where(x => x.YouCustomizationId == vDressUpObj.SortId).FirstOrDefault();
							vYouCustomization.DailyLimitedDate = System.DateTime.UtcNow;
							vYouCustomization.Save();
							updateSucceed = true;
						}
						if (updateSucceed == true) 
						{
							if (!_DailySpecialItems.ContainsKey(vDressUpObj.GetItemId()))
								_DailySpecialItems.Add(vDressUpObj.GetItemId(), vDressUpObj);
							// Only a Product or YouCustomization is stamped and removed; an item
							// of another type stays in the pool while still using up one draw.
							vAvaliableItems.RemoveAt(pos);
						}
					}
				}
				else {
					foreach (var o in vDailyYCList) {
						if (!_DailySpecialItems.ContainsKey(o.GetItemId()))
							_DailySpecialItems.Add(o.GetItemId(), o);
					}
					foreach (var o in vDailyItemList) {
						if (!_DailySpecialItems.ContainsKey(o.GetItemId()))
							_DailySpecialItems.Add(o.GetItemId(), o);
					}
				}

				// Update daily specials on the server
				IsWaitingToShowDailyPanelForToday = true;
				IsWaitingToShowDailyDressupPanelForToday = true;
				// Saving the date and ids here is what lets the reload branch reuse this set on a
				// later read the same day.
				UserConfigService.Instance.SetString(UserConfigKey.LastSaleItemDate, serverDate);
				UserConfigService.Instance.SetArrayList(UserConfigKey.LastSaleItemList,
					new ArrayList(_DailySpecialItems.Select(x => x.Key).ToList()));
				
				return _DailySpecialItems;
			}
			set {
				_DailySpecialItems = value;
			}
		}
		
		/// <summary>
		/// Reading DailySpecialItems may build the set. True only for an item in the set whose
		/// DailyLimitedDate is still MinValue, that is, one drawn from the regular pool rather than
		/// stamped as a dated daily.
		/// </summary>
		public bool IsDailyOnSaleItem(IDressupObject dressupObject)
		{
			if (DailySpecialItems == null || DailySpecialItems.Count == 0)
				return false;
			
			var serverDateInt = string.Empty;
			var currentDate = EvdaFen.GameTime.StartGameServerTime;
			serverDateInt = currentDate.ToString(dailySpecialDateFormat);
			if (IsDailyItem(dressupObject)) {
				if (dressupObject.GetDailyLimitedDate().Equals(System.DateTime.MinValue)) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Checks run in order: a cheating user never sees an outdated item, an undated item is
		/// never outdated, unknown server time makes any dated item outdated, and otherwise the
		/// item is outdated when its formatted date differs from today's.
		/// </summary>
		public bool IsOutDatedDailyTItem(IDressupObject dressupObject)
		{
			var vDateString = dressupObject.GetDailyLimitedDate().ToString();
			var vMinDateString = DateTime.MinValue.ToString();
			if (UserData.IsCheating)		// Daily item would be set as false to prevent user cheating
				return false;
			if (vDateString.Equals(vMinDateString))
				return false;
			if (!EvdaFen.GameTime.IsStartGameServerTimeReady)
				return true;
			var serverDateInt = EvdaFen.GameTime.StartGameServerTime.ToString(dailySpecialDateFormat);
			if (!dressupObject.GetDailyLimitedDate().ToString(dailySpecialDateFormat).Equals(serverDateInt)) {
				return true;
			}
			return false;
		}
		
		public bool IsDailyItem(IDressupObject dressupObject)
		{
			if (DailySpecialItems == null)
				return false;
			if (DailySpecialItems.ContainsKey(dressupObject.GetItemId())) {
				return true;
			}
			return false;
		}
		
		public bool IsDailyItemForToday(IDressupObject dressupObject)
		{
			if (!EvdaFen.GameTime.IsStartGameServerTimeReady) {
				return false;
			}
			var serverDateInt = string.Empty;
			var currentDate = EvdaFen.GameTime.StartGameServerTime;
			serverDateInt = currentDate.ToString(dailySpecialDateFormat);
			if (dressupObject.GetDailyLimitedDate().ToString(dailySpecialDateFormat) == serverDateInt)
			{
				return true;
			}
			return false;
		}
		
		public float GetDiscountPercent(IDressupObject dressupObject)
		{
			// Seeding with the stored date plus the item id gives one item the same discount for
			// the same stored date and different items different draws; a missing date reads as 0.
			var vDateInt = UserConfigService.Instance.GetInt(UserConfigKey.LastSaleItemDate, 0);
			var vRandomGenerator = new System.Random(vDateInt + dressupObject.GetItemId());
			// Next draws from CurrentMaxVIPLevelCap up to 70 inclusive; the value is rounded to
			// the nearest multiple of 5, e.g. 42 becomes 40 and 43 becomes 45, and returned as a
			// fraction such as 0.40.
			float vNewPrice = vRandomGenerator.Next(CurrentMaxVIPLevelCap, 71);
			vNewPrice = ((int)((Math.Round((vNewPrice / 5), MidpointRounding.AwayFromZero)) * 5));
			return vNewPrice / 100;
		}
		
		public int GetDailySpecialCost(IDressupObject dressupObject, int normalCost) 
		{
			// Items that cost nothing in both currencies stay free: normalCost is replaced by 0
			// before the discount.
			if (dressupObject is OurMallGame.Models.DB.Product) {
				var vProduct = (OurMallGame.Models.DB.Product)dressupObject;
				if (vProduct.GemDesignCost == 0 && vProduct.DesignCost == 0) {
					normalCost = 0; // for default white t-shirt
				}
			}
			else if (dressupObject is OurMallGame.Models.DB.YouCustomization) {
				var vYouCustomization = (OurMallGame.Models.DB.YouCustomization)dressupObject;
				if (vYouCustomization.GemCost == 0 && vYouCustomization.CoinCost == 0) {
					normalCost = 0; // for default black hair
				}
			}
			else if (dressupObject is OurMallGame.Models.DB.Pose) {
				var vPose = (OurMallGame.Models.DB.Pose)dressupObject;
				if (vPose.GemCost == 0 && vPose.CoinCost == 0) {
					normalCost = 0; // for default pose
				}
			}
			else if (dressupObject is OurMallGame.Models.DB.Expression) {
				var vExpression = (OurMallGame.Models.DB.Expression)dressupObject;
				if (vExpression.GemCost == 0 && vExpression.CoinCost == 0) {
					normalCost = 0; // for default expression
				}
			}
			// With normalCost 125 and a 0.45 discount the result is RoundToInt(68.75) = 69.
			return Mathf.RoundToInt(normalCost * (1 - GetDiscountPercent(dressupObject)));
		}

		private static int GetMetaCategoryId(MetaCategory x)
		{
			return x.MetaCategoryId;
		}

		private static int GetCategoryId(Category x)
		{
			return x.CategoryId;
		}
	}
