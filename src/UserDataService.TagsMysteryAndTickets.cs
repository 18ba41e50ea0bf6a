/*
 * Provides the shop and game-data lookups for tags, unlocks, mystery box picks, hangout tickets,
 * quest events and the daily sale timer. Feature tags and quest events are loaded from the SQLite
 * connection on first use and then served from the cached dictionaries _featureTagDict and
 * _QuestEvent, so later table changes are not seen. CheckAndUpdateNextGachaDate fetches server
 * time, moves UserData.NextMysteryBoxDate onto the next period boundary and calls
 * RefillMysteryPicks, which resets picks to MaxMysteryPick and saves. The cleanup, vote and
 * gem-spend ticket methods each check their own next-date field in UserData, roll a new delay with
 * the shared Random, and save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using Cirrious.CrossCore;
using System.Linq.Expressions;
using SQLite;
using EvdaFen;
using UnityExtensions;
using System.Globalization;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
	#region Color & Feature Tag
	/// <summary>
	/// Reads the whole ColorTag table on every call and keys it by DisplayName; duplicate display
	/// names make ToDictionary throw, and a name with no match returns null.
	/// </summary>
	public ColorTag GetColorTagByName(string name)
	{
		var all = Connection.Table<ColorTag>().ToDictionary(x => x.DisplayName);
		if (all.ContainsKey(name))
		{
			return all[name];
		}
		
		return null;
	}
	
	/// <summary>
	/// Each known tag becomes "#Name " with a trailing space, so tags A and B give "#A #B ".
	/// Unknown ids are skipped, and empty ids give an empty string. Spaces inside names are kept
	/// here, unlike in GenerateFullTagMessage.
	/// </summary>
	public string GetFeatureTagNames(params int[] ids)
	{
		var ret = string.Empty;
		
		var tags = GetFeatureTag(ids);
		foreach (var tag in tags)
		{
			ret += string.Format ("#{0} ", tag.DisplayName);
		}
		
		return ret;
	}
	
	/// <summary>
	/// A separator is added only once ret is non-empty, so tags A and B give "A B" with no leading
	/// or trailing space.
	/// </summary>
	public string GetFeatureTagNamesWithoutSymbol(params int[] ids)
	{
		var ret = string.Empty;
		
		var tags = GetFeatureTag(ids);
		foreach (var tag in tags)
		{
			ret += (string.IsNullOrEmpty(ret) ? string.Empty : " ") + tag.DisplayName;
		}
		
		return ret;
	}

	/// <summary>
	/// The result keeps the order of ids, repeats duplicate ids and drops ids with no tag.
	/// </summary>
	public List<FeatureTag> GetFeatureTag(int[] ids)
	{
		if (_featureTagDict == null)
		{
			_featureTagDict = Connection.Table<FeatureTag>().ToDictionary(x => x.FeatureTagId);
		}

		var result = new List<FeatureTag>();
		foreach (var id in ids)
		{
			if (_featureTagDict.ContainsKey(id))
			{
				result.Add(_featureTagDict[id]);
			}
		}

		return result;
	}
	
	/// <summary>
	/// Returns null for an unknown id, which GenerateFullTagMessage relies on to skip unset slots.
	/// </summary>
	public FeatureTag GetFeatureTag(int id)
	{
		if (_featureTagDict == null)
		{
			_featureTagDict = Connection.Table<FeatureTag>().ToDictionary(x => x.FeatureTagId);
		}

		if (_featureTagDict.ContainsKey(id))
		{
			return _featureTagDict[id];
		}
		
		return null;
	}
	
	/// <summary>
	/// Does a linear scan of the cached tags for an exact DisplayName match and returns null if
	/// none is found.
	/// </summary>
	public FeatureTag GetFeatureByName(string tagName)
	{
		if (_featureTagDict == null)
		{
			_featureTagDict = Connection.Table<FeatureTag>().ToDictionary(x => x.FeatureTagId);
		}
		
		return _featureTagDict.Values.Where(x => x.DisplayName == tagName).FirstOrDefault();
	}

	/// <summary>
	/// Walks the three color slots and then the six feature slots in fixed order, skipping any slot
	/// whose lookup returns null. Spaces become underscores so each tag stays one token, so "Light
	/// Blue" gives "#Light_Blue ". The result ends with a space.
	/// </summary>
	public string GenerateFullTagMessage(IAssetTag asset)
	{
		var tagMessage = string.Empty;
		
		var color = this.GetColorTag(asset.ColorTagId1);
		if (color != null)
		{
			tagMessage += string.Format("#{0} ", color.DisplayName.Replace(' ', '_'));
		}
		
		color = this.GetColorTag(asset.ColorTagId2);
		if (color != null)
		{
			tagMessage += string.Format("#{0} ", color.DisplayName.Replace(' ', '_'));
		}
		
		color = this.GetColorTag(asset.ColorTagId3);
		if (color != null)
		{
			tagMessage += string.Format("#{0} ", color.DisplayName.Replace(' ', '_'));
		}
		
		var tag = this.GetFeatureTag(asset.FeatureTagId1);
		if (tag != null)
		{
			tagMessage += string.Format("#{0} ", tag.DisplayName.Replace(' ', '_'));
		}
		
		tag = this.GetFeatureTag(asset.FeatureTagId2);
		if (tag != null)
		{
			tagMessage += string.Format("#{0} ", tag.DisplayName.Replace(' ', '_'));
		}
		
		tag = this.GetFeatureTag(asset.FeatureTagId3);
		if (tag != null)
		{
			tagMessage += string.Format("#{0} ", tag.DisplayName.Replace(' ', '_'));
		}
		
		tag = this.GetFeatureTag(asset.FeatureTagId4);
		if (tag != null)
		{
			tagMessage += string.Format("#{0} ", tag.DisplayName.Replace(' ', '_'));
		}
		
		tag = this.GetFeatureTag(asset.FeatureTagId5);
		if (tag != null)
		{
			tagMessage += string.Format("#{0} ", tag.DisplayName.Replace(' ', '_'));
		}
		
		tag = this.GetFeatureTag(asset.FeatureTagId6);
		if (tag != null)
		{
			tagMessage += string.Format("#{0} ", tag.DisplayName.Replace(' ', '_'));
		}

		return tagMessage;
	}

	/// <summary>
	/// Turns inline markers into bracket markup. When the text contains "/", every "/" becomes
	/// "[b]" and every backslash becomes "[/b]"; "&lt;&lt;" and "&gt;&gt;" are handled the same
	/// way. For example, "&lt;&lt;Sale&gt;&gt; now" with colorCode "ff0000" gives
	/// "[ff0000][b]Sale[/b] now[-]". A null text throws.
	/// </summary>
	public static string ConvertToBoldText (string text, string colorCode="")
	{
		if (text.Contains("/")) 
		{	text = text.Replace("/", "[b]").Replace("\\", "[/b]");	}

		if (text.Contains("<<")) 
		{	text = text.Replace("<<", "[b]").Replace(">>", "[/b]");	}
		
		if (!string.IsNullOrEmpty(colorCode))
		{
			text = string.Format("[{0}]{1}[-]", colorCode, text);
		}
		
		return text;
	}
	#endregion

	#region Notification
	/// <summary>
	/// Queries the full table on every call, with no caching.
	/// </summary>
	public List<EventNotification> GetEventNotificationList()
	{
		var notifications = Connection.Table<EventNotification>().ToList();
		return notifications;
	}
	#endregion

	/// <summary>
	/// Returns on the first "item" unlock whose item is in catId. With ignoreNuxItem, an item only
	/// counts if it has a product, is not a NUX early item, and has a daily limited date equal to
	/// DateTime.MinValue (compared as strings), meaning no daily limit is set.
	/// </summary>
	public bool HasUnlockedItemInCategory(int catId, bool ignoreNuxItem = false)
	{
		for (var i = 0; i < UserUnlockItemDict.Count; i++)
		{
			var entry = UserUnlockItemDict.ElementAt(i);
			var userUnlockItem = entry.Value;
			if (userUnlockItem.UnlockType == "item")
			{
				var item = GetItem(userUnlockItem.UnlockId);
				if (item != null && item.CategoryId == catId)
				{
					if (!ignoreNuxItem)
					{
						return true;
					}
					else
					{
						var product = GetProductByItemId(item.ItemId);
						if (product != null && !product.IsNUXEarlyItem)
						{
							if (product.GetDailyLimitedDate().ToString().Equals(DateTime.MinValue.ToString()))
							{
								return true;
							}
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Uses the same scan as HasUnlockedItemInCategory, but checks only "furniture" unlocks against
	/// the furniture type id.
	/// </summary>
	public bool HasUnlockedFurnitureInCategory(int furnitureTypeId)
	{
		for (var i = 0; i < UserUnlockItemDict.Count; i++)
		{
			var entry = UserUnlockItemDict.ElementAt(i);
			var userUnlockItem = entry.Value;
			if (userUnlockItem.UnlockType == "furniture")
			{
				var item = GetFurniture(userUnlockItem.UnlockId);
				if (item != null && item.FurnitureTypeId == furnitureTypeId)
				{
					return true;
				}
			}
		}

		return false;
	}


	#region Mystery Box 

	/// <summary>
	/// A negative backing value means the setting is not loaded yet. The config string is parsed
	/// once, and a non-numeric value throws FormatException.
	/// </summary>
	private int _MysteryBoxPickBase
	{
		get
		{
			if (_mysteryBoxPickBase < 0)
				_mysteryBoxPickBase = int.Parse(GetGeneralConfigValue(GeneralConfigType.MysteryBoxPickPerPeriodBase));

			return _mysteryBoxPickBase;
		}
	}

	private int _MysteryBoxExtraForWeek
	{
		get
		{
			if (_mysteryBoxExtraForWeek < 0)
				_mysteryBoxExtraForWeek = int.Parse(GetGeneralConfigValue(GeneralConfigType.MysteryBoxExtraForWeekend));
			return _mysteryBoxExtraForWeek; 
		}
	}

	/// <summary>
	/// The weekday comes from the current game-server time. For example, with base 5, VIP extra 2
	/// and weekend extra 3, Saturday gives 10 and Monday gives 7.
	/// </summary>
	public int MaxMysteryPick
	{
		get
		{
			DayOfWeek todayDay = EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).DayOfWeek;
			
			return _MysteryBoxPickBase 
				+ CurrentVIPLevelConfig.ExtraGachaPick 
					+ ((todayDay == DayOfWeek.Saturday || todayDay == DayOfWeek.Sunday) ? _MysteryBoxExtraForWeek : 0);
		}
	}
	
	/// <summary>
	/// With refreshDate, diffInSec is now minus the old next date, which is negative if the timer
	/// had not run out. The date restarts a full TimePeriod from now and is logged as "speed_up".
	/// In every case the picks are refilled and saved.
	/// </summary>
	public void RefillMysteryPicks(bool refreshDate = false)
	{
		GameController.Instance.Log("RefillMysteryPicks");

		if (refreshDate)
		{
			var diffInSec = (EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn) - UserData.NextMysteryBoxDate).TotalSeconds;
			UserData.NextMysteryBoxDate = EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).AddHours(MysteryService.TimePeriod);
			
			Mvx.Resolve<StatisticsService>().LogMysteryUpdateTime("speed_up", EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn), UserData.NextMysteryBoxDate, (int)diffInSec);
		}
		UserData.MysteryBoxPick = MaxMysteryPick;
		UserData.Save();
	}
	
	/// <summary>
	/// Runs asynchronously once GetServerTime returns. If the mystery service is still
	/// initializing, or no next date has ever been set (MinValue), the box is initialized instead.
	/// callBack receives the server time after either branch.
	/// </summary>
	public void CheckAndUpdateNextGachaDate(Action<DateTime> callBack = null)
	{
		GameController.Instance.Log("CheckAndUpdateNextGachaDate next: " + UserData.NextMysteryBoxDate);

		EvdaFen.GameTime.GetServerTime("CheckAndUpdateMystery", (serverTime) =>
		{
            if (!GameController.Instance.MysteryService.WaitingToInitialize && !DateTime.MinValue.ToString().Equals(UserData.NextMysteryBoxDate.ToString()))
            {
                var diffSecond = serverTime.Subtract(UserData.NextMysteryBoxDate).TotalSeconds;
                GameController.Instance.Log("CheckAndUpdateNextGachaDate finish: " + diffSecond);
                // Continues only once the stored date has passed, using truncated whole seconds.
                if ((int)diffSecond >= 0)
                {
                    int timerInSec = (int)(MysteryService.TimePeriod * 60 * 60);

                    var difference = serverTime - UserData.NextMysteryBoxDate;
                    // Keeps the schedule on the original grid of periods. For example, with
                    // TimePeriod 4 and the date 9.5 hours overdue, 9.5 % 4 = 1.5, so hours = 2.5
                    // and totalSec = 9000.
                    var hours = MysteryService.TimePeriod - difference.TotalHours % MysteryService.TimePeriod;
                    var totalSec = (int)(hours * 60 * 60);
                    
                    GameController.Instance.LogWarning("total hours: " + difference.TotalHours + "\ncalculatedHours: " + hours + "\ntotalSec: " + totalSec + "\npercent: " + (difference.TotalHours % MysteryService.TimePeriod));
                    
                    TimeSpan calculatedDate = new TimeSpan(0, 0, (int)totalSec);
                    GameController.Instance.LogWarning(string.Format("server time: {0}\nNextBoxDate: {1}\n span: {2}\ncalculated: {3}", serverTime, UserData.NextMysteryBoxDate, difference, calculatedDate));

                    if (DateTime.MinValue.ToString().Equals(UserData.NextMysteryBoxDate.ToString()))
                    {
                        GameController.Instance.LogWarning("Initial Gacha Timer");
                        totalSec = timerInSec;
                    }

                    // Clamps the delay to a full period when rounding gives zero or more than one
                    // period.
                    if (totalSec == 0)
                        totalSec = timerInSec;

                    if (totalSec > timerInSec)
                        totalSec = timerInSec;

                    UserData.NextMysteryBoxDate = serverTime.AddSeconds(totalSec + 1);
                    GameController.Instance.LogWarning("set to: " + serverTime.AddSeconds(totalSec) + " sec: " + totalSec);

                    // Passes false because the next date was already set above.
                    RefillMysteryPicks(false);

                    GameController.Instance.MysteryService.RefreshBoxes(9);
					
					DateTime newDate = UserData.NextMysteryBoxDate;
					// Records how many seconds late this update ran compared with the old next
					// date.
					int secondsSpent = (int)diffSecond;
					
					Mvx.Resolve<StatisticsService>().LogMysteryUpdateTime("normal", serverTime, newDate, secondsSpent);
                }
            }
            else
            {
                GameController.Instance.MysteryService.InitializeMysteryBox();
            }

            if (callBack != null) {callBack(serverTime);}
        }, false);
	}
	#endregion
	
	#region Hangout Ticket
	/// <summary>
	/// Created lazily, seeded with the seconds since the start of the current UTC year (about 31.6
	/// million at most, which fits in an int). All the ticket rolls share it.
	/// </summary>
	public Random Random
	{
		get
		{
			if (this._Random == null)
			{
				var now = DateTime.UtcNow;
				var dayBegin = new DateTime(DateTime.UtcNow.Year, 1, 1);
				var diffInSec = now.Subtract(dayBegin).TotalSeconds;
				this._Random = new Random((int)diffInSec);
			}
			return _Random;
		}
	}
	
	/// <summary>
	/// Random.Next has an exclusive upper bound, so the cooldown is 48 to 120 hours and the roll is
	/// always 1. Returns 0 while the cooldown runs or the mystery feature is locked.
	/// </summary>
	public int GetTicketFromCleanup()
	{
		//Return does not grant ticket
		if (GameController.Instance.IsMysteryLocked)
			return 0;
		
		int diceRoll = 0;
		if (UserData.NextCleanupTicketDate < UnbiasedTime.Instance.Now(true).ToUniversalTime())
		{
			UserData.NextCleanupTicketDate = UnbiasedTime.Instance.Now(true).ToUniversalTime().AddHours(Random.Next(48, 121));
			UserData.Save();
			diceRoll = Random.Next(1, 2);
		}
		return diceRoll;
	}
	
	/// <summary>
	/// Unlike the other ticket sources, this method has no date gate of its own; the amount is
	/// whatever assistTicketBonus returns.
	/// </summary>
	public int GetTicketFromAssist(OurMallGame.Services.OmgCharacter c)
	{
		//Return does not grant ticket
		if (GameController.Instance.IsMysteryLocked)
			return 0;
		
		int diceRoll = 0;
			diceRoll = assistTicketBonus(c);
		return diceRoll;
	}
	
	/// <summary>
	/// Same as GetTicketFromCleanup, but uses NextVoteTicketDate.
	/// </summary>
	public int GetTicketFromVote()
	{
		//Return does not grant ticket
		if (GameController.Instance.IsMysteryLocked)
			return 0;
		
		int diceRoll = 0;
		if (UserData.NextVoteTicketDate < UnbiasedTime.Instance.Now(true).ToUniversalTime())
		{
			UserData.NextVoteTicketDate = UnbiasedTime.Instance.Now(true).ToUniversalTime().AddHours(Random.Next(48, 121));
			UserData.Save();
			diceRoll = Random.Next(1, 2);
		}
		return diceRoll;
	}
	
	/// <summary>
	/// Uses a shorter cooldown of 12 to 52 hours and grants 1 or 2 tickets.
	/// </summary>
	public int GetTicketFromSpendGem()
	{
		//Return does not grant ticket
		if (GameController.Instance.IsMysteryLocked)
			return 0;
		

		int diceRoll = 0;
		if (UserData.NextSpendGemTicketDate < UnbiasedTime.Instance.Now(true).ToUniversalTime())
		{
			UserData.NextSpendGemTicketDate = UnbiasedTime.Instance.Now(true).ToUniversalTime().AddHours(Random.Next(12, 53));
			UserData.Save();
			diceRoll = Random.Next(1, 3);
		}
		return diceRoll;
	}
	#endregion

	/// <summary>
	/// Counts an item as mystery if it belongs to a mystery set or is a mystery reward.
	/// </summary>
	public bool IsMysteryItem(UnlockTypeEnum type, int itemId)
	{
		var set = GameController.Instance.MysteryService.GetMysterySet (type, itemId);
		if (set != null) 
		{
			return true;
		}

		return GameController.Instance.MysteryService.IsRewardItem(type, itemId);
	}

	public bool IsSpecialDealOrVIPItem(UnlockTypeEnum type, int itemId)
	{
		var set = GetSpecialDealContent (type, itemId);
		if (set != null) 
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Matches on itemId alone, across every contest whose great reward type is "item"; the type
	/// argument is not used.
	/// </summary>
	public bool IsContestRewarditem(UnlockTypeEnum type, int itemId)
	{
		var contest = GameController.Instance.ContestService.ContestDictionary;
		if (contest.Select(x => x.Value).Where(x => x.RewardGreatValue == itemId && x.RewardGreatType == "item").FirstOrDefault () != null) 
		{
			return true;
		}
		return false;
	}


	#region Quest/Event

	/// <summary>
	/// Built on first access, keyed by QuestEventId; duplicate ids make ToDictionary throw.
	/// </summary>
	public Dictionary<int, QuestEvent> QuestEvent
	{
		get
		{
			if (_QuestEvent == null)
			{
				_QuestEvent = GetQuestEventTable().ToDictionary(x => x.QuestEventId, x => x);
			}
			return _QuestEvent;
		}
	}

	public ITableQuery<QuestEvent> GetQuestEventTable()
	{
		return Connection.Table<QuestEvent>();
	}

	public QuestEvent GetQuestEvent(int id)
	{
		if (QuestEvent.ContainsKey(id))
		{
			return QuestEvent[id];
		}
		
		return null;
	}

	/// <summary>
	/// Queries the quest table on each call and does not use the QuestEvent cache.
	/// </summary>
	public List<Quest> GetQuestsByQuestEvent(int quest_event_id)
	{
		return GetQuestTable().Where(x=>x.QuestEventId == quest_event_id).ToList();
	}
	#endregion

	#region Daily Sale Item Management

	public string DailySpecialDateFormat
	{
		get
		{
			return dailySpecialDateFormat;
		}
	}
	
	/// <summary>
	/// Safe to read before the list exists: null and empty both give false.
	/// </summary>
	public bool IsDailySpecialItemAvailable
	{
		get { return DailySpecialItems != null && DailySpecialItems.Count > 0; }
	}
	
	/// <summary>
	/// Stored through UserConfigService rather than UserData, so the value survives independently
	/// of the user record.
	/// </summary>
	public bool IsWaitingToShowDailyPanelForToday
	{
		get
		{
			return UserConfigService.Instance.GetBool(UserConfigKey.IsWaitingToShowDailyPanelForToday);
		}
		set
		{
			UserConfigService.Instance.SetBool(UserConfigKey.IsWaitingToShowDailyPanelForToday, value);
		}
	}
	
	public bool IsWaitingToShowDailyDressupPanelForToday
	{
		get
		{
			return UserConfigService.Instance.GetBool(UserConfigKey.IsWaitingToShowDailyDressupPanelForToday);
		}
		set
		{
			UserConfigService.Instance.SetBool(UserConfigKey.IsWaitingToShowDailyDressupPanelForToday, value);
		}
	}

	/// <summary>
	/// Parses the stored last sale date with dailySpecialDateFormat and returns one day after it
	/// minus the current game time. A date stored 20 hours ago gives 4 hours, and a date more than
	/// a day old gives a negative span.
	/// </summary>
	public TimeSpan DailySpecialTimeRemaining
	{
		get
		{
			var lastSaleItemStr = UserConfigService.Instance.GetString(UserConfigKey.LastSaleItemDate, string.Empty);
			try
			{
				var lastSaleItemDate = DateTime.ParseExact(lastSaleItemStr, dailySpecialDateFormat, CultureInfo.InvariantCulture);
				var timeRemaining = lastSaleItemDate.AddADay().Subtract(EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn));
				return timeRemaining;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(e.StackTrace);
				return new TimeSpan(0);
			}
		}
	}
	#endregion
}
