/*
 * Builds the main menu's bindable state and does its startup and reward wiring. Init rebuilds the
 * list of bought special deals and unlocks one reward deal set for each full group of four bought
 * deals that the user has not yet claimed. On its first run it also audits unlocked deal items,
 * then returns to the normal state and runs DailyUpdate once per UTC calendar day. UpdateXp and
 * UpdateLevel re-raise the XP labels and drive the level-up flow. The poll, AdMob and AdColony
 * setup methods subscribe handlers that credit currencies or items, or track whether a rewarded
 * video is available. The cheat commands grant resources only while IsCheating is set; otherwise
 * the coin and gem commands open the purchase panel.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Prime31;

using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.CrossCore;
using EvdaFen.Threading;

using OurMallGame.Services;
using OurMallGame.Models.DB;
using EvdaFen.Services.Polljoy;
using EvdaFen.Services.Adcolony;
using System.ComponentModel;
using EvdaFen.IO;
using EvdaFen;

public partial class MainMenuViewModel : BaseViewModel
{
	/// <summary>
	/// Each of these setters raises a change notification on every assignment, even when the new
	/// value equals the old one, so bound views refresh each time.
	/// </summary>
	public bool ShowCoinGemContainer
	{
		get { return _showCoinGemContainer; }
		set { _showCoinGemContainer = value; RaisePropertyChanged (() => ShowCoinGemContainer); }
	}
	public bool ShowNagButton
	{
		get { return _showNagButton; }
		set { _showNagButton = value; RaisePropertyChanged (() => ShowNagButton); }
	}
	public bool ShowXpDetailsBox
	{
		get { return _showXpDetailsBox; }
		set { _showXpDetailsBox = value; RaisePropertyChanged (() => ShowXpDetailsBox); }
	}

	public int ReadyContestCount 
	{
		get { return _readyCountestCount; }
		set { _readyCountestCount = value; RaisePropertyChanged (() => ReadyContestCount); }
	}

	public bool EnableBoostToggle
	{
		get { return _EnableBoostToggle; }
		set { _EnableBoostToggle = value; RaisePropertyChanged (() => EnableBoostToggle); }
	}
	/// <summary>
	/// The getter returns the last value assigned. The setter raises no change notification;
	/// instead it logs a "Startup_MainMenu" statistics event whose JSON body is built by
	/// concatenating the value into an "Event" field.
	/// </summary>
	public string message
	{
		get { return _StartMessage; }
		set { 
			_StartMessage = value;
			Mvx.Resolve<StatisticsService>().LogEvent("Startup_MainMenu","{\"Event\":\"" + _StartMessage + "\"}");
		}
	}
	/// <summary>
	/// Runs as an iterator driven by the threading helper, waiting three seconds before it sends.
	/// If the text is not an integer, TryParse leaves int_level at 0, so "5" sends 5 but "abc"
	/// sends 0.
	/// </summary>
	public IEnumerable SendLevel1Statistic(string level)
	{
		yield return new ContinueAfterSeconds (3.0f);
		int int_level = 0;
		int.TryParse (level, out int_level);
		TenjinService.SendEvent ("LevelUp", int_level);
	}
	/// <summary>
	/// Switching music off and straight back on makes the sound service's setter run again. When
	/// music is already off, nothing changes.
	/// </summary>
	public void ResumMuicsHackOnEnterGame(){
		if (GameController.Instance.SoundService.MusicOn) {
			GameController.Instance.SoundService.MusicOn = false;
			GameController.Instance.SoundService.MusicOn = true;
		}
	}
	public void Init()
	{
		ShowTakeBoutiqueSnapShot = false;
		ShowBoutiqueSnapshotPreview = false;

		// A deal counts as bought only if the user owns it and has a record with BoughtQty above
		// 0. Owned deals without a user record are skipped.
		foreach (SpecialDeal sd in UserDataService.GetSpecialDeals()) 
		{
			if (UserDataService.IsUserSpecialDeal (sd.SpecialDealId) == false)
				continue;

			UserSpecialDeal userSPdeal = UserDataService.GetUserSpecialDeal (sd.SpecialDealId);
			if (userSPdeal != null) 
			{
				if (userSPdeal.BoughtQty > 0)
					UserDataService.AddUserBoughtSpecialDeal (sd.SpecialDealId);
			} 
			else
				continue;
		}

		// This snapshot of bought deal ids is used both for reward-set unlocking here and for the
		// deal-item audit below.
		List<int> boughtSpecialDealIdList = UserDataService.GetUserBoughtSpecialDeals ().Select(x => x.SpecialDealId).ToList();
		ShowDealCollectorBtn = boughtSpecialDealIdList.Count > 0;
		if (ShowDealCollectorBtn) 
		{
			// Every four bought deals earn one reward set, taken in list order, and integer
			// division drops the remainder. For example, 9 bought deals give 2 sets. The count is
			// capped at the number of reward sets so that GetRange stays within the list.
			int dealSetCount = boughtSpecialDealIdList.Count / 4;
			int rewardDealSetListCount = UserDataService.RewardDealSetList.Count();
			int userRewardDealSetListCount = UserDataService.UserRewardDealList.Count();
			if (dealSetCount > rewardDealSetListCount) {
				dealSetCount = rewardDealSetListCount;
			}

			// Takes the ids of the first dealSetCount sets and then removes any the user already
			// has. For example, sets [10, 11] with user list [10] leave only 11 to unlock.
			List<int> rewardSetIdList = UserDataService.RewardDealSetList.GetRange(0, dealSetCount).Select(x => x.RewardDealSetId).ToList();
			for (int i = 0; i < userRewardDealSetListCount; i++) {
				if (rewardSetIdList.Contains (UserDataService.UserRewardDealList.ElementAt (i))) 
				{
					rewardSetIdList.Remove (UserDataService.UserRewardDealList.ElementAt (i));
				}
			}
			for (int i = 0; i < rewardSetIdList.Count; i++) 
			{
				// A set id with no matching RewardDealSet is skipped rather than unlocked.
				RewardDealSet rewardDealSet = UserDataService.GetRewardDealSet (rewardSetIdList.ElementAt (i));
				if (rewardDealSet != null) 
				{
					UserDataService.UnlockRewardDealContents (rewardDealSet);
				}
			}
		}

		// The audit runs only while this preference flag is unset. The flag is set and saved at
		// the end of the audit, so later launches skip it.
		bool isRestored = Preferences.Instance.GetBool ("is_checked_user_unlocked_deal_item");
		if (!isRestored)
		{
			List<string> removedKeyList = new List<string> ();

			// An unlock entry is marked when its definition has a DealId above 0 and that deal is
			// not among the bought ones. Entries of type "occasion", unknown types and ids whose
			// definition lookup returns null are never marked.
			foreach (KeyValuePair<string, UserUnlockItem> uuiKvp in UserDataService.UserUnlockItemDict) {
				bool isUnlocked = true;

				switch (uuiKvp.Value.UnlockType) {
				case "expression":
					Expression expr = UserDataService.GetExpression (uuiKvp.Value.UnlockId);
					if (expr != null && expr.DealId > 0 && !boughtSpecialDealIdList.Contains (expr.DealId)) {
						Debug.Log ("Expression " + expr.ExpressionId + ": " + expr.DealId);
						isUnlocked = false;
					}
					break;
				case "floor_tile":
					FloorTile tile = UserDataService.GetFloorTile (uuiKvp.Value.UnlockId);
					if (tile != null && tile.DealId > 0 && !boughtSpecialDealIdList.Contains (tile.DealId)) {
						Debug.Log ("FloorTile " + tile.FloorTileId + ": " + tile.DealId);
						isUnlocked = false;
					}
					break;
				case "furniture":
					Furniture furn = UserDataService.GetFurniture (uuiKvp.Value.UnlockId);
					if (furn != null && furn.DealId > 0 && !boughtSpecialDealIdList.Contains (furn.DealId)) {
						Debug.Log ("Furniture " + furn.FurnitureId + ": " + furn.DealId);
						isUnlocked = false;
					}
					break;
				case "pose":
					Pose pose = UserDataService.GetPose (uuiKvp.Value.UnlockId);
					if (pose != null && pose.DealId > 0 && !boughtSpecialDealIdList.Contains (pose.DealId)) {
						Debug.Log ("Pose " + pose.PoseId + ": " + pose.DealId);
						isUnlocked = false;
					}
					break;
				case "prop":
					Props props = UserDataService.GetProps (uuiKvp.Value.UnlockId);
					if (props != null && props.DealId > 0 && !boughtSpecialDealIdList.Contains (props.DealId)) {
						Debug.Log ("Props " + props.PropsId + ": " + props.DealId);
						isUnlocked = false;
					}
					break;
				case "wallpaper":
					Wallpaper wallpaper = UserDataService.GetWallpaper (uuiKvp.Value.UnlockId);
					if (wallpaper != null && wallpaper.DealId > 0 && !boughtSpecialDealIdList.Contains (wallpaper.DealId)) {
						Debug.Log ("Wallpaper " + wallpaper.WallpaperId + ": " + wallpaper.DealId);
						isUnlocked = false;
					}
					break;
				case "item":
					Item item = UserDataService.GetItem (uuiKvp.Value.UnlockId);
					if (item != null && item.DealId > 0 && !boughtSpecialDealIdList.Contains (item.DealId)) {
						Debug.Log ("Item " + item.ItemId + ": " + item.DealId);
						isUnlocked = false;
					}
					break;
				case "occasion":
					break;
				default:
					break;
				}
				if (!isUnlocked) {
					removedKeyList.Add (uuiKvp.Key);
				}
			}

			// Marked keys were collected first and are handled here, after the dictionary
			// enumeration has finished. Each one is only reported through StatisticsService; the
			// dictionary itself is not changed.
			foreach (string removedKey in removedKeyList) {
				UserUnlockItem uui = UserDataService.UserUnlockItemDict [removedKey];
				if (uui != null) {
					Debug.Log ("StatisticsService.LogRemoveUnlockedDealItem(uui);");
					StatisticsService.LogRemoveUnlockedDealItem (uui);
				}
			}

			Preferences.Instance.SetBool ("is_checked_user_unlocked_deal_item", true);
			Preferences.Instance.Save ();
		}

		// Leaves any other main state before the daily check, so Init always ends in the normal
		// state.
		if (_state != MainState.Normal)
			StateService.Instance.GoToNormalState ();
		
		// The date key is the UTC day from UnbiasedTime, formatted as month_day_year without
		// padding (e.g. 3_7_2021). Any difference from the stored key triggers DailyUpdate,
		// including a date earlier than the stored one.
		string today = UnbiasedTime.Instance.Now().ToUniversalTime().ToString("M_d_yyyy");
		string oldDate = Preferences.Instance.GetString("user_last_login_date");

		if(today != oldDate)
		{
			// The new date is stored before DailyUpdate runs, so the daily work happens once per
			// distinct day.
			Preferences.Instance.SetString("user_last_login_date", today);
			DailyUpdate();
		}
	}

	/// <summary>
	/// Chooses today's global video limit from the payer range or the free range, depending on
	/// whether the user has paid. With int arguments Random.Range includes the minimum and excludes
	/// the maximum, so min 3 and max 6 yield 3, 4 or 5. Also resets the daily count of video-ad
	/// customers to the configured limit.
	/// </summary>
	public void DailyUpdate()
	{
		int globalCount = 0;
		if(EvdaFen.CustomerService.CustomerService.Instance.HasUserPay())
		{
			globalCount = UnityEngine.Random.Range(GameController.Instance.GlobalVideoLimitPayerMin, GameController.Instance.GlobalVideoLimitPayerMax);
		}
		else 
		{
			globalCount = UnityEngine.Random.Range(GameController.Instance.GlobalVideoLimitFreeMin, GameController.Instance.GlobalVideoLimitFreeMax);
		}
		UserDataService.GlobalVideoLimitToday = globalCount;
		UserDataService.GlobalVideoAdCustomerCount = GameController.Instance.VideoRequestCountLimit;
	}

	protected override void Dispose(bool disposing)
	{
		// Releases the header UI message subscription, if one was made, before the base class
		// disposes.
		if(_headerUIMessageToken != null)
		{
			Unsubscribe(_headerUIMessageToken);
		}

		base.Dispose(disposing);
	}

	/// <summary>
	/// The signature matches PropertyChangedEventHandler, so this can be attached to property
	/// events or called with no arguments. Both the XP label and the progress bar are re-raised
	/// because both read UserXp.
	/// </summary>
	void UpdateXp(object sender = null, PropertyChangedEventArgs e = null)
	{
		RaisePropertyChanged(() => XpBarLabelText);
		RaisePropertyChanged(() => XpBarProgress);
	}
		
	/// <summary>
	/// Queues the level-up popup, advances quests for the new level and reloads the slot list.
	/// Decorating UI resets are sent through the main-thread dispatcher, so they need not run
	/// before the lines that follow. The popup state is entered only when not already in it and the
	/// controller allows it.
	/// </summary>
	public void UpdateLevel(object sender = null, PropertyChangedEventArgs e = null)
	{
		Log ("start");
		GameController.Instance.QueuePopupService.EnqueuePopupState(OurMallGame.Services.QueuePopupService.QueuePopupState.Levelup);
		Log ("1");
		GameController.Instance.QuestService.LevelUp();
		Log ("2");
		GameController.Instance.QuestService.ReachLevel(UserDataService.UserData.UserLevel, true);
		Log ("3");
		SlotPanel.ReloadSlotList (false);

		UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
		{
			DecorateViewModel.InitFurnitureType(0);
			DecorateViewModel.ResetUIState();
			DecorateViewModel.FurnitureCapacityViewModel.OnLevelUp();
			GameController.Instance.SpecialDealService.OnStartSession();
			UpdateNagButtonState();
		});

		if (_state != MainState.Popup && GameController.Instance.CanGoPopupState())
			StateService.Instance.GoToPopupState();
		
		Log ("4");

		Log ("5");
		// The disk-full popup counter starts again from zero on each level-up.
		UserDataService.UserStatLogger.TotalDiskFullPopups = 0;
		GameController.Instance.DelayedTriggerLevelBundleDownload();
		Log ("6");
		// The event name combines Platform and the level; at level 12 it ends in "_LevelUp_12".
		Prime31.FacebookCombo.logEvent(string.Format("{0}_LevelUp_{1}", Platform, UserDataService.UserData.UserLevel.ToString()));

		TenjinService.SendEvent("LevelUp",UserDataService.UserData.UserLevel);
	}
	/// <summary>
	/// The body is empty, so the progress calls in UpdateLevel produce no output.
	/// </summary>
	private void Log(string s)
	{
	}
	void UpdateKey(object sender = null, PropertyChangedEventArgs e = null)
	{
		RaisePropertyChanged(() => KeyLabelText);
	}

	public string KeyLabelText
	{
		// Shows current keys over the maximum, e.g. "3/5".
		get { return string.Format ("{0}/{1}", UserDataService.UserData.UserKey, UserDataService.UserData.UserMaxKey); }
	}

	public string XpBarLabelText
	{
		get { return string.Format("{0}/{1}", UserDataService.UserData.UserXp, CurrentLevelConfig.RequireXp); }
	}
		
	public float XpBarProgress
	{
		// Both operands are cast to float, so 150 XP against 300 required gives 0.5 rather than
		// integer 0. A RequireXp of 0 gives infinity or NaN instead of an exception.
		get { return ((float)UserDataService.UserData.UserXp / (float)CurrentLevelConfig.RequireXp); }
	}
		
	public string VipPtBarLabelText
	{
		// The VIP config is looked up again by level on every read. The label and the progress bar
		// use the same requirement.
		get { return string.Format("{0}/{1}", UserDataService.UserData.UserVIP_Pt, UserDataService.GetVIPLevelConfig(CurrentVIP_LevelConfig.VipLevel).RequirePoints); }
	}

	public float VipPtBarProgress
	{
		get { return ((float)UserDataService.UserData.UserVIP_Pt / (float)UserDataService.GetVIPLevelConfig(CurrentVIP_LevelConfig.VipLevel).RequirePoints); }
	}

	public ICommand ToggleCheatCommand
	{
		// The command is created on first access and cached in the backing field; the other
		// command properties below follow the same pattern.
		get { return _ToggleCheatCommand ?? (_ToggleCheatCommand = new MvxCommand (ToggleCheating)); }
	}
	private void ToggleCheating()
	{
		// The counter and the debug toggles below change only when cheating is switched on;
		// switching it off just flips the flag.
		UserDataService.UserData.IsCheating = !UserDataService.UserData.IsCheating;
		if (UserDataService.UserData.IsCheating) {
			UserDataService.UserStatLogger.IsCheatMode = true;
			if (ToggleTime % 1 == 0) {

				var managerObj = GameObject.Find("DevManager(NGUI)");
				if (managerObj != null) {

					var bt = managerObj.GetComponent<DebugConsoleButton> ();
					if (bt != null) {
						bt.enabled = !bt.enabled;
					}
				}
			}
			// ToggleTime counts enables. Every seventh enable toggles the FPS graph, and counts of
			// 19, 39 and so on toggle the header UI; for example, going from 18 to 19 toggles the
			// header.
			ToggleTime++;
			if (ToggleTime % 7 == 0) {
				GameController.Instance.ToggleFPSGraph ();
			}
			if (ToggleTime % 20 == 19) {
				GameController.Instance.TogglHeaderUI ();
			}
		}
		// The mystery set is refreshed in both directions, but only while mystery is unlocked.
		if (!GameController.Instance.IsMysteryLocked)
		{
			GameController.Instance.MysteryService.UpdateAvailableMysterySet(UserDataService.UserData.IsCheating);
		}
	}

	private void PrepareForPollJoyReward()
	{
		IPolljoyService polljoyService = Mvx.Resolve<IPolljoyService>();

		// Each call adds another handler, so calling this method twice would credit every poll
		// reward twice.
		polljoyService.PollDidResponded += (PJPoll poll) =>
		{
			// VirtualAmount is a quantity for vip, coin, gem, key and ticket, but an id for the
			// other types: deal, product, pose, customization, furniture, wallpaper, tile, contest
			// or quest.
			int amount = poll.VirtualAmount;

			// Lower-casing and trimming make " Coin " match "coin". An unrecognized currency
			// grants nothing but is still logged at the end.
			string virtualCurrency = poll.VirtualCurrency.ToLower().Trim();

			if (virtualCurrency == "vip")
			{
				UserDataService.EarnVIP_Pt(amount, TransactionPlace.POLL);
			}
			else if (virtualCurrency == "coin")
			{
				UserDataService.EarnCoin(amount, TransactionPlace.POLL);
				Mvx.Resolve<global::OurMallGame.Services.StatisticsService>().LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.poll, StatisticsService.TransactionSubSubType.none, amount, 0);
				OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("PollReward", UserDataService.UserData.UserLevel, amount);
			}
			else if (virtualCurrency == "gem")
			{
				UserDataService.EarnGem(amount, TransactionPlace.POLL);
				Mvx.Resolve<global::OurMallGame.Services.StatisticsService>().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.poll, StatisticsService.TransactionSubSubType.none, amount, 0);
				OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("PollReward", UserDataService.UserData.UserLevel, amount);
			}
			else if (virtualCurrency == "deal")
			{
				// Unlocking a deal also grants that deal's VIP points when the deal is found.
				UserDataService.UnlockSpecialDealContents(amount);
				SpecialDeal specialDeal = UserDataService.GetSpecialDeal(amount);
				if (specialDeal != null)
				{
					UserDataService.EarnVIP_Pt(specialDeal.VipPoint, TransactionPlace.POLL);
				}
			}
			else if (virtualCurrency == "prod")
			{
				Product product = UserDataService.GetProduct(amount);
				if (product != null)
				{
					UserDataService.AddUserUnlockItem(product);
				}
			}
			else if (virtualCurrency == "pose")
			{
				Pose pose = UserDataService.GetPose(amount);
				if (pose != null)
				{
					UserDataService.AddUserUnlockItem(pose);
				}
			}
			else if (virtualCurrency == "youcus")
			{
				YouCustomization ycust = UserDataService.GetYouCustomization(amount);
				if (ycust != null)
				{
					UserDataService.AddUserUnlockItem(ycust);
				}
			}
			else if (virtualCurrency == "furn")
			{
				Furniture furn = UserDataService.GetFurniture(amount);
				// The unlock record is added only once, but the furniture inventory grows by one
				// on every reward.
				if (furn != null && !UserDataService.HasUserUnlockItem("furniture", furn.FurnitureId))
				{
					UserDataService.AddUserUnlockItem(furn);
				}
				if (furn != null)
				{
					UserDataService.IncrementUserFurnitureInventory(furn.FurnitureId);
				}
			}
			else if (virtualCurrency == "wall")
			{
				Wallpaper wall = UserDataService.GetWallpaper(amount);
				if (wall != null)
				{
					if (!UserDataService.HasUserUnlockItem("wallpaper", wall.WallpaperId))
					{
						UserDataService.AddUserUnlockItem("wallpaper", wall.WallpaperId);
					}
				}

			}
			else if (virtualCurrency == "tile")
			{
				FloorTile tile = UserDataService.GetFloorTile(amount);
				if (tile != null)
				{
					if (!UserDataService.HasUserUnlockItem("floor_tile", tile.FloorTileId))
					{
						UserDataService.AddUserUnlockItem("floor_tile", tile.FloorTileId);
					}
				}
			}
			else if (virtualCurrency == "reward")
			{
				Contest contest = UserDataService.GetContest(amount);
				if (contest != null)
				{
					// The contest's RewardGreatValue is used as the item id to unlock.
					if (!UserDataService.HasUserUnlockItem("item", contest.RewardGreatValue))
					{
						UserDataService.AddUserUnlockItem("item", contest.RewardGreatValue);
					}
				}
			}
			else if (virtualCurrency == "key")
			{
				UserDataService.EarnKey(amount);
			}
			else if (virtualCurrency == "ticket")
			{
				UserDataService.EarnTicket(amount, TransactionPlace.NONE);
			}
			else if (virtualCurrency == "cq")
			{
				// Finishes the quest whose id is the poll amount.
				GameController.Instance.QuestService.ForceFinishQuest(amount, true);
			}
			GameController.Instance.Log (poll.PollText + ":" + poll.VirtualCurrency + ":" + poll.VirtualAmount);
		};
	}


	private void PrepareForAdmobReward()
	{
		// listen for reward video events
		UserDataService.RewardedVideoAvailble = false;
		// The availability flag is true only between a load success and a failure or a reward.
		// Every reward clears it and requests the next ad at once.
		AdMob.rewardBasedAdReceivedEvent += () =>
		{
			UserDataService.RewardedVideoAvailble = true;
		};

		//set false while load rewarded failed
		AdMob.rewardBasedAdFailedEvent += (string error) =>
		{
			UserDataService.RewardedVideoAvailble = false;
		};

		//set false while start after reward event(reward)
		AdMob.rewardBasedAdRewardedUserEvent += (string message, float amount) =>
		{
			UserDataService.RewardedVideoAvailble = false;

			AdMob.requestRewardBasedAd(EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId, EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId);

			// Game rewards are granted only in customer-video mode; otherwise the handler just
			// reloads the ad.
			if (GameController.Instance.CurrentRewardAdsMode == GameController.RewardAdsMode.CustomerVideoAd) 
			{
				// Grants the gem reward, uses up one of today's video-ad customers and records the
				// game time of this spawn.
				Action rewardAction = () =>
				{
					StatisticsService.LogVideoAdBubbleStatus("after_ad");
					GameController.Instance.MainMenuViewModel.TryShowAssistRewardGemViewModel(GameController.Instance.VideoRequestGemReward, 0, 0);
					GameController.Instance.ReduceGlobalVideoAdCustomerCount();
					GameController.Instance.IsSpawningVideoAdCustomer = false;
					GameController.Instance.LastSpawnVideoAdCustomerGameTime = GameTime.Time;
				};
				// This work runs through the main-thread dispatcher because it touches popups and
				// the game state.
				UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
				{
					// When a closing dialog is configured and enabled, the reward waits until
					// after the dialog: it is chained onto AfterPlayVideoAdAction and the dialog
					// popup is queued. Otherwise the reward runs now, followed by
					// AfterPlayVideoAdAction.
					if(GameController.Instance.VideoRequestCloseDialogId > 0 && GameController.Instance.EnableVideoAdDialog)
					{
						GameController.Instance.AfterPlayVideoAdAction += rewardAction;
						UserConfigService.Instance.SetBool(GameController.Instance.VideoAdClosingDialogKey, true);
						GameController.Instance.QueuePopupService.EnqueuePopupState(OurMallGame.Services.QueuePopupService.QueuePopupState.VideoAdClosingDialog);
						if (GameController.Instance.CanGoPopupState())
						{
							StateService.Instance.GoToPopupState();
						}
					}
					else
					{
						rewardAction();
						GameController.Instance.AfterPlayVideoAdAction();
					}
				});
			}
		};

		// load a rewarded video ad
		AdMob.requestRewardBasedAd(EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId, EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId);
	}

	private void PrepareForAdColonyReward()
	{
		IAdColonyService adColonyService;
		// TryResolve leaves the service null when none is registered, in which case no
		// availability tracking is set up.
		Mvx.TryResolve<IAdColonyService>(out adColonyService);

		if (adColonyService != null)
		{
			// Availability starts from the gems zone's current state. Changes reported for other
			// zones are ignored by the handler below.
			UserDataService.RewardedVideoAvailble = adColonyService.IsV4VCAvailable(EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCGemsZoneId);
			adColonyService.AdAvailabilityChanged += (bool available, string zone_id) =>
			{
                if (zone_id == EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCGemsZoneId) 
				{
					if (available)
					{
						Debug.LogWarning("zone_id:" + zone_id + " available");
						UserDataService.RewardedVideoAvailble = true;
					}
					else
					{
						Debug.LogWarning("zone_id:" + zone_id + "not available");
						UserDataService.RewardedVideoAvailble = false;
					}
				}
			};
		}
	}
    /// <summary>
    /// Init sets this from whether any special deal has been bought.
    /// </summary>
    public bool ShowDealCollectorBtn 
    {
        get { return _ShowDealCollectorBtn; }
        set { _ShowDealCollectorBtn = value; RaisePropertyChanged (() => ShowDealCollectorBtn); }
    }

    public ICommand ShowDealCollectorPanelCommand
    {
        get { return _ShowDealCollectorPanelCommand ?? (_ShowDealCollectorPanelCommand = new MvxCommand (ShowDealCollectorPanel)); }
    }
    /// <summary>
    /// Queues the deal collector panel without stamping and enters the popup state unless already
    /// in it. Sends a per-level click event, e.g. "click_deal_collector_icon_lv8".
    /// </summary>
    private void ShowDealCollectorPanel()
    {
        GameController.Instance.QueuePopupService.EnqueuePopupState(OurMallGame.Services.QueuePopupService.QueuePopupState.DealCollectorPanelNoStamping);
        if (_state != MainState.Popup)
		{
			StateService.Instance.GoToPopupState();
		}

		TenjinService.SendEvent("click_deal_collector_icon_lv" + UserDataService.UserData.UserLevel, 1);
    }

	public ICommand GainXpCommand
	{
		get { return _GainXpCommand ?? (_GainXpCommand = new MvxCommand (GainXp)); }
	}
		
	private void GainXp()
	{
		// The details box toggles on every tap; the XP grant below happens only in cheat mode.
		ShowXpDetailsBox = !ShowXpDetailsBox;
		if (!UserDataService.UserData.IsCheating)
		{
			return;
		}

		int requireXp = UserDataService.GetLevelConfig (UserDataService.UserData.UserLevel).RequireXp;

		// With 300 XP required and 120 XP held, XP is reset to 0 and 299 is earned. On the next
		// tap, at 299, only 1 is earned, bringing XP to 300.
		int xpToGo = requireXp - 1;
		if(UserDataService.UserData.UserXp == requireXp - 1)
		{
			xpToGo = 1;
		}
		else
		{
			UserDataService.UserData.UserXp = 0;
			xpToGo = requireXp - 1;
		}
		UserDataService.EarnXp (xpToGo, StatisticsService.TransactionSubType.cheat, StatisticsService.TransactionSubSubType.none, 0);
	}

	public ICommand GainCoinsCommand
	{
		get { return _GainCoinsCommand ?? (_GainCoinsCommand = new MvxCommand (GainCoins)); }
	}

	private void GainCoins()
	{
		// Outside cheat mode, this opens the coin purchase panel instead of granting coins.
		if (!UserDataService.UserData.IsCheating)
		{
			if (GameController.Instance.IsOrderTabOpen) {
				ShowIapPanel (CurrencyType.CURRENCY_COIN, ShopItem.SITEM_NONE, null);
			} else {
				ShowIapPanel (CurrencyType.CURRENCY_COIN, ShopItem.SITEM_NONE, null);
			}
			return;
		}
		// The cheat grant is credited and also logged as a cheat coin transaction.
		int amount = 100000;

        UserDataService.EarnCoin(amount, TransactionPlace.CHEAT);
		Mvx.Resolve<global::OurMallGame.Services.StatisticsService>().LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.cheat, StatisticsService.TransactionSubSubType.none, amount, 0);
	}

	public ICommand GainGemsCommand
	{
		get { return _GainGemsCommand ?? (_GainGemsCommand = new MvxCommand (GainGems)); }
	}

	private void GainGems()
	{
		if (!UserDataService.UserData.IsCheating)
		{
			if (GameController.Instance.IsOrderTabOpen) {
				ShowIapPanel (CurrencyType.CURRENCY_GEM, ShopItem.SITEM_NONE, null);
			} else {
				ShowIapPanel (CurrencyType.CURRENCY_GEM, ShopItem.SITEM_NONE, null);
			}
			return;
		}
		// The cheat gem grant also calls GainKeys.
		int amount = 1000;

        UserDataService.EarnGem(amount, TransactionPlace.CHEAT);
		Mvx.Resolve<global::OurMallGame.Services.StatisticsService>().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.cheat, StatisticsService.TransactionSubSubType.none, amount, 0);
		GainKeys();
	}

	public ICommand ResetGameCommand
	{
		get { return _ResetGameCommand ?? (_ResetGameCommand = new MvxCommand (ResetGame)); }
	}
}
