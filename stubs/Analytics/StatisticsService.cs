// Stand-in for the game's analytics service (the events it sends to the analytics backend): each
// Log call records its event, with its data, through the collector to the log.
using System;
using System.Collections.Generic;
using OurMallGame.Models.DB;

namespace OurMallGame.Services
{
	public class StatisticsService : StatisticsCollector
	{
		public enum TransactionType { coins_in, coins_out, gems_in, gems_out, xp_in }

		public enum TransactionSubType { assist_shopper, cheat, deal, design, level_up, look_item, poll }

		public enum TransactionSubSubType { none, customer, seasonal_deal, special_deal, fashion, beauty, accessory }

		public enum PlayerActionTargetType { product, you_customization, pose, contest_reward_item }

		/// <summary>The look category an item's category falls in, for transaction logs.</summary>
		public static TransactionSubSubType GetTransactionSubSubTypeByCategory(int categoryId)
		{
			UserDataService userDataService = GameController.Instance != null ? GameController.Instance.UserDataService : null;
			if (userDataService == null)
				return TransactionSubSubType.none;
			if (userDataService.IsAccessory(categoryId))
				return TransactionSubSubType.accessory;
			Category category = userDataService.GetCategory(categoryId);
			if (category != null && category.UITabGroupEnum == CategoryUITabGroupEnum.BEAUTY)
				return TransactionSubSubType.beauty;
			return TransactionSubSubType.fashion;
		}

		public void LogTransaction(TransactionType transactionType, TransactionSubType transactionSubType, TransactionSubSubType transactionSubSubType,
			int transactionAmount, int transactionFee = 0, string transactionDetails = "", int itemQty = 0, string iapTransactionId = "")
		{
			LogEvent("transaction", new Dictionary<string, object>
			{
				{ "type", transactionType }, { "sub_type", transactionSubType }, { "sub_sub_type", transactionSubSubType },
				{ "amount", transactionAmount }, { "fee", transactionFee }, { "details", transactionDetails }, { "qty", itemQty },
				{ "iap_transaction_id", iapTransactionId }
			});
		}

		public void LogABTestGroup(string testName, string groupName)
		{
			LogEvent("ab_test_group", new Dictionary<string, object> { { "test", testName }, { "group", groupName } });
		}

		public void LogEnterGame() { LogEvent("enter_game"); }
		public void LogUpgradedUserEnterGame() { LogEvent("upgraded_user_enter_game"); }
		public void LogFacebookIssue() { LogEvent("facebook_issue"); }
		public void LogOfflineTime() { LogEvent("offline_time"); }
		public void LogLevelUp() { LogEvent("level_up"); }
		public void LogLoadingStart() { LogEvent("loading_start"); }
		public void LogNewDayFirstSession() { LogEvent("new_day_first_session"); }
		public void LogBundleDownloadStart() { LogEvent("bundle_download_start"); }
		public void LogBundleDownloadLevel() { LogEvent("bundle_download_level"); }

		public void LogBundleDownloadFinished(int seconds)
		{
			LogEvent("bundle_download_finished", new Dictionary<string, object> { { "seconds", seconds } });
		}

		public void LogLoadingFinished(int seconds)
		{
			LogEvent("loading_finished", new Dictionary<string, object> { { "seconds", seconds } });
		}

		public void LogNewQuestOpened(int questId)
		{
			LogEvent("new_quest_opened", new Dictionary<string, object> { { "quest_id", questId } });
		}

		public void LogNUXStillAlive(int minutes)
		{
			LogEvent("nux_still_alive", new Dictionary<string, object> { { "minutes", minutes } });
		}

		public void LogVideoAdBubbleStatus(string status)
		{
			LogEvent("video_ad_bubble", new Dictionary<string, object> { { "status", status } });
		}

		public void LogTransferPlayerPreferences(string place)
		{
			LogEvent("transfer_player_preferences", new Dictionary<string, object> { { "place", place } });
		}

		public void LogUpdateGameTime(Dictionary<string, object> data)
		{
			LogEvent("update_game_time", data);
		}

		public void LogRemoveUnlockedDealItem(UserUnlockItem item)
		{
			LogEvent("remove_unlocked_deal_item", new Dictionary<string, object> { { "type", item.UnlockType }, { "id", item.UnlockId } });
		}

		public void LogMysteryUpdateTime(string kind, DateTime serverTime, DateTime nextDate, int seconds)
		{
			LogEvent("mystery_update_time", new Dictionary<string, object>
			{
				{ "kind", kind }, { "server_time", serverTime }, { "next_date", nextDate }, { "seconds", seconds }
			});
		}

		public void LogStartDownloadBundle(string bundleName, string size)
		{
			LogEvent("start_download_bundle", new Dictionary<string, object> { { "bundle", bundleName }, { "size", size } });
		}

		public void LogDownloadBundleComplete(string bundleName, string size)
		{
			LogEvent("download_bundle_complete", new Dictionary<string, object> { { "bundle", bundleName }, { "size", size } });
		}

		/// <summary>Megabytes the process uses.</summary>
		public float GetMemeoryUsuage()
		{
			return GC.GetTotalMemory(false) / (1024f * 1024f);
		}
	}
}
