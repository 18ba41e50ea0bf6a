/*
 * Decides which popups and reward panels to show when the player returns to the game or the main
 * menu changes state, and runs the enter and leave steps for the Normal, Order, Decorate, DressUp
 * and Popup states. Most TryShow methods check their conditions, add an entry to QueuePopupService
 * and then call GoToPopupState when CanGoPopupState allows it. Entering the popup state calls
 * DoPopup. The reward methods credit tickets or gems first, then open CollectCurrencyViewModel and
 * keep IsCollectCurrencyPanelShowing true until it closes. The Order and Decorate enter handlers
 * save the slot bar's visibility in _slotBarIsActive, and their leave handlers restore it, so each
 * leave must follow its own enter.
 */
using System;
using System.Collections;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 109

public partial class MainMenuViewModel : BaseViewModel
{
	// Mystery Box
	private IEnumerator CheckAndShowMysteryPanel(bool canShowPanel = true)
	{
		// Waits until the end of the frame so the checks read the state after the current frame's
		// updates. OnEnterNormalState starts this coroutine through UIThreadDispatcher.
		yield return new WaitForEndOfFrame();

		if(!GameController.Instance.IsMysteryLocked){
			if (canShowPanel && !GameController.Instance.IsMysteryPanelShowing) {
				// A mystery box is queued only when the feature is unlocked, the caller allows it,
				// no mystery panel is open, server time is ready and at least one pick is left.
				if (EvdaFen.GameTime.IsStartGameServerTimeReady && UserDataService.UserData.MysteryBoxPick > 0) {
					// Clearing the flag stops OnEnterNormalState from starting this coroutine
					// again. The else-if below re-arms the flag only while the count is still 0.
					// Example: a first call with 2 picks sets the count to 1 and the flag to
					// false; a later call with 0 picks finds a count of 1 and leaves the flag
					// false.
					GameController.Instance.CanAutoShowMysteryPenal = false;
					GameController.Instance.AutoShowMysteryPenalCount += 1;
					GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.MysteryBox);
					if (GameController.Instance.CanGoPopupState())
						StateService.Instance.GoToPopupState();
					TenjinService.SendEvent("mystery_box_auto_popup", 1);
				} else if (GameController.Instance.AutoShowMysteryPenalCount == 0) {
					GameController.Instance.CanAutoShowMysteryPenal = true;
				}
			} else {
				// Reached when the caller passes false or a mystery panel is already open; the
				// next gacha date is refreshed instead of queuing.
				UserDataService.CheckAndUpdateNextGachaDate();
			}
		}
	}

	private IEnumerator ShowReturnPopups(int totalCoinsGained, int totalOfflineSeconds, bool isStartGame = true)
	{
		// wait one frame for all callbacks registered
		yield return new WaitForEndOfFrame();
		// Set after the frame wait, so IsInitialized turns true only once the return popups start
		// being queued.
		IsInitialized = true;
		GameController.Instance.Log("ShowReturnPopups: " + EvdaFen.GameTime.Time);
		// Queue order is sales report, special deal, contest popups and then daily special. Each
		// TryShow may already have entered the popup state.
		this.TryShowSaleReport(totalCoinsGained, totalOfflineSeconds);
		this.TryShowSpecialDeal(totalOfflineSeconds);
		// Contest popups are skipped entirely for players flagged by IsConfirmedCheat.
		if (!GameController.Instance.IsConfirmedCheat)
		{
			// While CanJoinContest is false, only the winner popup is considered. Otherwise the
			// result and started popups are tried.
			if (!GameController.Instance.ContestService.CanJoinContest)
			{
				TryShowContestWinner();
			}
			else
			{
				TryShowContestResult();
				TryShowContestStartedPopup();
			}
		}
		this.TryShowDailySpecial();


		// One more attempt to enter the popup state once every candidate has been queued.
		if (GameController.Instance.CanGoPopupState())
			StateService.Instance.GoToPopupState();
	}

	public void TryShowVoteRewardTicketViewModel()
	{
		// Tickets are credited before the panel opens, so the reward is kept however the panel
		// closes. Unlike the cleanup and assist versions, this method changes no main state.
		int ticketAmount = UserDataService.GetTicketFromVote();
		if (ticketAmount > 0)
		{
			UserDataService.EarnTicket(ticketAmount, TransactionPlace.CONTEST_VOTE);
			GameController.Instance.IsCollectCurrencyPanelShowing = true;

			var p = new CollectCurrencyViewModel.Params
			{
				CurrencyType = CurrencyType.CURRENCY_TICKET.ToString(),
				Amount = ticketAmount
			};

			ShowViewModel<CollectCurrencyViewModel>(p, null, character =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
			});
		}
	}


	public void TryShowCleanupRewardTicketViewModel()
	{
		int ticketAmount = UserDataService.GetTicketFromCleanup();
		if (ticketAmount > 0)
		{
			UserDataService.EarnTicket(ticketAmount, TransactionPlace.CLEAN_UP);
			GameController.Instance.IsCollectCurrencyPanelShowing = true;
			// Switches to Normal so the collect panel shows over the main view, then returns to
			// the popup state when it closes.
			StateService.Instance.GoToNormalState();
			var p = new CollectCurrencyViewModel.Params
			{
				CurrencyType = CurrencyType.CURRENCY_TICKET.ToString(),
				Amount = ticketAmount
			};

			ShowViewModel<CollectCurrencyViewModel>(p, null, character =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
				StateService.Instance.GoToPopupState();
			});
		}
	}

	public void TryShowAssistRewardTicketViewModel(OmgCharacter shopper)
	{
		// Runs the same credit, show and return-to-popup sequence as the cleanup reward, then
		// sends an analytics event.
		int ticketAmount = UserDataService.GetTicketFromAssist(shopper);
		if (ticketAmount > 0)
		{
			UserDataService.EarnTicket(ticketAmount, TransactionPlace.ASSIST);
			GameController.Instance.IsCollectCurrencyPanelShowing = true;
			StateService.Instance.GoToNormalState();
			var p = new CollectCurrencyViewModel.Params
			{
				CurrencyType = CurrencyType.CURRENCY_TICKET.ToString(),
				Amount = ticketAmount
			};
            
            ShowViewModel<CollectCurrencyViewModel>(p, null, character =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
				StateService.Instance.GoToPopupState();
			});
		    
			// The event is sent only when both the assist staff and the shopper exist. The ticket
			// is credited and the panel shown either way. Example: staff 3, shopper 12, occasion 5
			// and level 20 give "assist_shopper_reward_ticket_staff3_shopper12_occasion5_", then
			// the boutique short name and "_lv20", with ticketAmount as the value.
			if (GameController.Instance.CharacterService.AssistStaff != null && shopper != null)
			{
				TenjinService.SendEvent(String.Format("assist_shopper_reward_{0}_staff{1}_shopper{2}_occasion{3}_{4}_lv{5}",
	                "ticket",
	                GameController.Instance.CharacterService.AssistStaff.CharacterId,
	                shopper.CharacterId,
	                shopper.AssistMode.OccasionId,
	                GameController.Instance.CurrentBoutique.BoutiqueNameShort,
	                UserDataService.UserData.UserLevel), ticketAmount);
			}
			else
			{
				Debug.LogWarning("AssistStaff or Shopper are null");
			}
		}
	}

	public void TryShowAssistRewardGemViewModel(int gemAmount, int characterId, int occasionId)
	{
		// The gem amount comes from the caller, not from UserDataService. A value of 0 or less
		// does nothing at all.
		int amount = gemAmount;
		if (amount > 0)
		{

			UserDataService.EarnGem(amount, TransactionPlace.ASSIST);
			// Gem income is also recorded in the statistics log and in Google Analytics, which the
			// ticket rewards do not do.
			StatisticsService.LogTransaction(
				transactionType: StatisticsService.TransactionType.gems_in,
				transactionSubType: StatisticsService.TransactionSubType.assist_shopper,
				transactionSubSubType: StatisticsService.TransactionSubSubType.customer,
				transactionAmount: gemAmount,
				transactionFee: 0,
				transactionDetails: string.Empty,
				itemQty: 0,
				iapTransactionId: string.Empty);

			OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("AssistShopper", UserDataService.UserData.UserLevel, gemAmount);

			GameController.Instance.IsCollectCurrencyPanelShowing = true;
			StateService.Instance.GoToNormalState();
			var p = new CollectCurrencyViewModel.Params
			{
				CurrencyType = CurrencyType.CURRENCY_GEM.ToString(),
				Amount = amount
			};
			
			ShowViewModel<CollectCurrencyViewModel>(p, null, character =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
				StateService.Instance.GoToPopupState();
			});

			// A characterId above zero stands in for the shopper null check of the ticket version.
			if (GameController.Instance.CharacterService.AssistStaff != null && characterId > 0)
			{
				TenjinService.SendEvent(String.Format("assist_shopper_reward_{0}_staff{1}_shopper{2}_occasion{3}_{4}_lv{5}",
					"gem",
					GameController.Instance.CharacterService.AssistStaff.CharacterId,
					characterId,
					occasionId,
					GameController.Instance.CurrentBoutique.BoutiqueNameShort,
					UserDataService.UserData.UserLevel), amount);
			}
			else
			{
				Debug.LogWarning("AssistStaff or Shopper are null");
			}
		}
	}

	/// <summary>
	/// Returns true only when a collect panel was opened. While the daily special panel is showing,
	/// it returns false before GetTicketFromSpendGem is called.
	/// </summary>
	public bool TryShowSpendGemRewardTicketViewModel()
	{
		if (DailySpecialPanelViewModel.IsShowing)
			return false;
		int ticketAmount = UserDataService.GetTicketFromSpendGem();
		if (ticketAmount > 0)
		{
			UserDataService.EarnTicket(ticketAmount, TransactionPlace.SPEND_GEM);
			GameController.Instance.IsCollectCurrencyPanelShowing = true;
			var p = new CollectCurrencyViewModel.Params
			{
				CurrencyType = CurrencyType.CURRENCY_TICKET.ToString(),
				Amount = ticketAmount
			};

			ShowViewModel<CollectCurrencyViewModel>(p, null, character =>
			{
				GameController.Instance.IsCollectCurrencyPanelShowing = false;
				// Enters the popup state on close only when the main menu is in Normal.
				if (CurrentState == MainState.Normal)
					StateService.Instance.GoToPopupState();
			});
			return true;
		}
		return false;
	}

	IEnumerator ShowReutrnGameAds()
	{
		yield return new WaitForEndOfFrame();

		// Both flags are false between OnLeaveNormalState and the next OnEnterNormalState. In that
		// case the ad is deferred through ShowAdsAfterGoNormalState instead of showing over
		// another state.
		if (!GameController.Instance.FurnitureService.CanDoNormalAction && !GameController.Instance.CharacterService.CanDoNormalAction)
		{
			ShowAdsAfterGoNormalState = true;
		}
		else
		{
			GameController.Instance.TryWaitAndShowInterstitalAds();
		}
	}

	/// <summary>
	/// forceShow and cheatAddRandomItems reset stored settings before the date check, and
	/// refreshNewItems clears the cached items. All three are ignored when daily special is locked
	/// or server time is not ready.
	/// </summary>
	public void TryShowDailySpecial(bool forceShow = false, bool cheatAddRandomItems = false, bool refreshNewItems = false)
	{
		if (GameController.Instance.IsDailySpecialLocked)
			return;
		if (!EvdaFen.GameTime.IsStartGameServerTimeReady)
		{
			return;
		}
		if (refreshNewItems)
		{
			//reset data in daily special service
			UserDataService.DailySpecialItems = null;
		}
		if (cheatAddRandomItems)
		{
			//reset last sale item list to empty
			UserConfigService.Instance.SetArrayList(UserConfigKey.LastSaleItemList, new System.Collections.ArrayList());
			//set flag to random item
			UserDataService.RandomDailyNewItemIfNoItemToday = true;
		}
		if (forceShow)
		{
			//reset last popup date
			UserConfigService.Instance.SetString(UserConfigKey.LastSaleItemAutoPopupDate, DateTime.MinValue.ToString(UserDataService.DailySpecialDateFormat));
		}
		EvdaFen.GameTime.GetServerTime("DailySpecial", (date) =>
		{
			var currentDate = date.ToString(UserDataService.DailySpecialDateFormat);
			var autoPopupDate = UserConfigService.Instance.GetString(UserConfigKey.LastSaleItemAutoPopupDate, string.Empty);
			var dallySpecialItems = UserDataService.DailySpecialItems.Select(x => x.Value).ToList();
			// An equal date means the panel was already shown today. ShowDailySpecial writes this
			// date, not this method.
			if (currentDate == autoPopupDate)
			{
				return;
			}
			if (!UserDataService.IsWaitingToShowDailyPanelForToday)
			{
				return;
			}
			// The popup is queued only when today's list has at least one item.
			if ((dallySpecialItems != null) && (dallySpecialItems.Count > 0))
			{
				GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.DailySpecial);

				if (GameController.Instance.CanGoPopupState())
					StateService.Instance.GoToPopupState();
			}
		});
	}

	void ShowDailySpecial(Action closeCallback = null)
	{
		// ShowDailySpecial keeps the caller's callback and runs it when the panel closes without a
		// dress-up.
		var tempCallback = closeCallback;
		EvdaFen.GameTime.GetServerTime("DailySpecial", delegate (DateTime date)
		{
			var currentDate = date.ToString(UserDataService.DailySpecialDateFormat);

			ShowViewModel<DailySpecialPanelViewModel>(null, null, p =>
			{

				// The panel's close result is cast to bool. True means the player went into
				// dress-up, and none of the follow-up steps below run.
				bool hasDressup = (bool)p;
				GameController.Instance.Log("dressup: " + hasDressup);
				if (!hasDressup)
				{
					if (tempCallback != null)
					{
						tempCallback();
					}
					else if (GameController.Instance.CanGoPopupState())
						StateService.Instance.GoToPopupState();
					else
					{
						if (CurrentState != MainState.Normal)
							StateService.Instance.GoToNormalState();
						GameController.Instance.CharacterService.ShowCharacters();
					}
				}
			});
			// The date is saved as soon as the panel is requested, not when it closes. This stops
			// TryShowDailySpecial from queuing it again the same day.
			UserConfigService.Instance.SetString(UserConfigKey.LastSaleItemAutoPopupDate, currentDate);
		});
	}

	private void TryShowSaleReport(int totalCoinsGained, int totalOfflineSeconds)
	{
		// A negative coin total skips both the report and the auto-collect.
		if (totalCoinsGained >= 0)
		{
			// 1800 seconds is 30 minutes. Example: 1200 seconds offline collects all boutique
			// coins with no popup. 3600 seconds with one boutique holding 500 coins queues the
			// returning sales report.
			if (totalOfflineSeconds >= 1800)
			{
				// Get total sold coins
				var boutiqueCoins = GameController.Instance.FurnitureService.OfflineSellBoutiqueCoins;

				if (boutiqueCoins != null)
				{
					// Counts boutiques with positive offline sales; the report is queued only when
					// at least one has a positive value.
					var totalSoldCount = boutiqueCoins.Where(x => x.Value > 0).Count();
					if (totalSoldCount > 0)
					{
						GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ReturningSalesReport);

						if (GameController.Instance.CanGoPopupState())
							StateService.Instance.GoToPopupState();
					}
				}
			}
			else
			{
				// Auto collect if offline time is too short for a sales report
				GameController.Instance.FurnitureService.CollectAllOfflineSellBoutiqueCoins();
			}
		}
	}

	private void TryShowSpecialDeal(int totalOfflineSeconds)
	{
		// Uses the same 30-minute threshold as the sales report, and also needs at least one
		// active deal.
		if (totalOfflineSeconds >= 1800)
		{
			if (GameController.Instance.SpecialDealService.ActiveDealCount > 0)
			{
				GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SpecialDeal);

				if (GameController.Instance.CanGoPopupState())
					StateService.Instance.GoToPopupState();
			}
		}
	}

	private void TryShowContestWinner()
	{
		// The flag is set only when something is queued. While the queue is empty, later calls
		// keep checking.
		if (!ContestWinnerShown)
		{
			if (GameController.Instance.ContestService.ContestWinneropupDataQueue.Count > 0)
			{
				GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestWinner);
				ContestWinnerShown = true;
				if (GameController.Instance.CanGoPopupState())
					StateService.Instance.GoToPopupState();
			}
		}
	}

	private void TryShowContestResult()
	{
		// Same once-only rule as the winner popup, driven by the result data queue.
		if (!ContestResultShown)
		{
			if (GameController.Instance.ContestService.ContestResultPopupDataQueue.Count > 0)
			{
				GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestResult);
				ContestResultShown = true;
				if (GameController.Instance.CanGoPopupState())
					StateService.Instance.GoToPopupState();
			}
		}
	}

	private void TryShowContestStartedPopup()
	{
		if (!ContestStartedShown)
		{
			// The flag is set before the maintenance check and the asynchronous update. The
			// started popup is attempted only once, even if maintenance blocks it or the update
			// fails.
			ContestStartedShown = true;

			if (!GameController.Instance.IsChallengeMaintain)
			{
				GameController.Instance.ContestService.InitUpdate((bool success, int errorCode) =>
				{
					// A failed update does nothing.
					if (success)
					{
						// The callback may run off the main thread. In that case the same queueing
						// is sent to the main thread, and only the main-thread path leaves a
						// crash-report breadcrumb.
						if (EvdaFen.Threading.ThreadService.IsMainThread)
						{
							var newContestInfo = GameController.Instance.ContestService.NewestEnterableContest;
							if (newContestInfo != null)
							{
								EvdaFen.Diagnostics.EvdaFenCrashReporter.StaticLogBreadCrumbs("MainMenuViewModel::TryShowContestStartedPopup::InitUpdate callback::ShowNewestEnterableContest");
								GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestStarted);
								if (GameController.Instance.CanGoPopupState())
									StateService.Instance.GoToPopupState();
							}
						}
						else
						{
							EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
							{
								var newContestInfo = GameController.Instance.ContestService.NewestEnterableContest;
								if (newContestInfo != null)
								{
									GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestStarted);
									if (GameController.Instance.CanGoPopupState())
										StateService.Instance.GoToPopupState();
								}
							});
						}
					}
				});
			}
		}
	}

	public string TextureQuestCharacterIconName
	{
		get
		{
			return _textureQuestCharacterIconName;
		}
		set
		{
			// Change notification is raised only when the name actually differs.
			if (_textureQuestCharacterIconName != value)
			{
				_textureQuestCharacterIconName = value;
				RaisePropertyChanged(() => TextureQuestCharacterIconName);
			}
		}
	}

	public OurMallGame.Services.OmgCrossPromoService CrossPromoService
	{
		get
		{
			// Resolved lazily through the MvvmCross container. While the service is not
			// registered, the getter returns null and tries again on the next read.
			if (_crossPromoService == null && Cirrious.CrossCore.Mvx.CanResolve<OurMallGame.Services.OmgCrossPromoService>())
				_crossPromoService = Cirrious.CrossCore.Mvx.Resolve<OurMallGame.Services.OmgCrossPromoService>();
			return _crossPromoService;
		}
	}

	private void OnEnterNormalState(ChangeStateBaseParameter param)
	{
		// Turns back on the actions that OnLeaveNormalState turned off.
		GameController.Instance.FurnitureService.CanDoNormalAction = true;
		GameController.Instance.CharacterService.CanDoNormalAction = true;

		GameController.Instance.ResetIdleTimer();
		TextureQuestCharacterIconName = GameController.Instance.QuestService.GetAvailCharacterThumbnail();
		GameController.Instance.QuestService.RefreshNewQuestIndicator();

		if (!GameController.Instance.CharacterService.CanSelectCharacter)
		{
			GameController.Instance.CharacterService.ShowCharacters();
		}
		MultiBoutiquesPanelViewModel.CheckForReadyOrders();
		SlotPanel.UpdateSlotsTime();

		RefreshReadyContestCount();

		// These checks repeat the coroutine's own checks. When they pass, the level-up, quest and
		// contest popup checks in the else branch are skipped for this entry.
		if (!GameController.Instance.IsMysteryLocked && GameController.Instance.MysteryService.IsUnlockFirstItem &&
			GameController.Instance.CanAutoShowMysteryPenal &&
			EvdaFen.GameTime.IsStartGameServerTimeReady && UserDataService.UserData.MysteryBoxPick > 0)
			EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(CheckAndShowMysteryPanel());
		else
		{
			// Coming back from Contest with a finished quest goes straight to the popup state.
			if (_preState == MainState.Contest && GameController.Instance.QuestService.HaveFinishedQuest)
			{
				StateService.Instance.GoToPopupState();
			}
			else
			{

				if (GameController.Instance.QueuePopupService.QueueCount == 0)
				{
					//GA
					OmgGoogleAnalyticsService.Instance.LogScreen("MainMenu");
				}
				// Pending level-up or quest auto-start popups are opened at once.
				if (GameController.Instance.QueuePopupService.HaveLevelUpPopupInQueue() || GameController.Instance.QueuePopupService.HavQuestAutoStartPopupInQueue())
				{
					StateService.Instance.GoToPopupState();
				}

				// Contest popups are not triggered on the first launch.
				if (!isFirstLaunch)
				{
					_triggerContestPopups();
				}
			}
		}

		StatusBar.ContestIndicatorViewModel.Refresh();
	}

	private void _triggerContestPopups()
	{
		// Only after returning from Order or Decorate, with an empty popup queue and no finished
		// quest, so contest popups don't compete with pending ones. The started popup is never
		// triggered from here.
		if (_preState == MainState.Order || _preState == MainState.Decorate)
		{
			if (GameController.Instance.QueuePopupService.QueueCount == 0 && !GameController.Instance.QuestService.HaveFinishedQuest)
			{
				if (!GameController.Instance.ContestService.CanJoinContest)
				{
					TryShowContestWinner();
				}
				else
				{
					TryShowContestResult();
				}
			}
		}
	}

	/// <summary>
	/// The signature matches PropertyChangedEventHandler, so this method can be subscribed to
	/// property changes. Both arguments are ignored.
	/// </summary>
	public void RefreshReadyContestCount(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
	{
		ReadyContestCount = UserDataService.UserData.UserContestCount;
	}

	private void OnLeaveNormalState()
	{
		GameController.Instance.FurnitureService.CanDoNormalAction = false;
		GameController.Instance.CharacterService.CanDoNormalAction = false;
	}

	private void OnEnterOrderState(ChangeStateBaseParameter param)
	{
		GameController.Instance.IsOrderTabOpen = true;
		Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		// The parameter must be a ChangeToOrderStateParameter, or the cast throws
		// InvalidCastException.
		var orderStateParam = (ChangeToOrderStateParameter)param;

		SelectedIndex = 0;


		// The current visibility is saved for OnLeaveOrderState. The bar is then forced visible,
		// not hideable and shortened.
		_slotBarIsActive = SlotPanel.IsShow;
		SlotPanel.IsShow = true;
		SlotPanel.CanHide = false;
		SlotPanel.ShortenList = true;
		RaisePropertyChanged(() => OrderViewModel);

		if (orderStateParam.ProductId > 0 ||
			orderStateParam.CategoryId > 0 ||
			orderStateParam.BrandId > 0)
		{
			// A product id takes precedence; its tab is Brand if a brand id is set, else Category,
			// else None. Without a product, a brand beats a category. Example: ProductId 7,
			// BrandId 0 and CategoryId 4 give ChooseProduct(7, Catogory).
			if (orderStateParam.ProductId > 0)
			{
				if (orderStateParam.BrandId > 0)
				{
					OrderViewModel.ChooseProduct(orderStateParam.ProductId, OrderViewModel.OrderTab.Brand);
				}
				else if (orderStateParam.CategoryId > 0)
				{
					OrderViewModel.ChooseProduct(orderStateParam.ProductId, OrderViewModel.OrderTab.Catogory);
				}
				else
				{
					OrderViewModel.ChooseProduct(orderStateParam.ProductId, OrderViewModel.OrderTab.None);
				}
			}
			else if (orderStateParam.BrandId > 0)
			{
				OrderViewModel.ChooseBrand(orderStateParam.BrandId);
			}
			else if (orderStateParam.CategoryId > 0)
			{
				OrderViewModel.ChooseCategory(orderStateParam.CategoryId);
			}
		}


		// Runs after any shortcut selection, so the order view opens on the chosen item.
		OrderViewModel.OnEnter();

		//GA
		OmgGoogleAnalyticsService.Instance.LogScreen("Order");
	}

	private void OnLeaveOrderState()
	{
		GameController.Instance.IsOrderTabOpen = false;

		// Restores the visibility saved when the Order state was entered.
		SlotPanel.IsShow = _slotBarIsActive;
		UpdateHeaderUI(new HeaderUIMessage(this)
		{
			ShowCoinGems = true,
			ShowXP = true,
			CanExpandSlotBar = true
		});

		OrderViewModel.OnLeave();
	}

	private void OnEnterDecorateState(ChangeStateBaseParameter param)
	{
		Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
		SelectedIndex = 1;
		// Saved for OnLeaveDecorateState. The slot bar is then hidden while decorating.
		_slotBarIsActive = SlotPanel.IsShow;
		SlotPanel.IsShow = false;
		SlotPanel.CanHide = false;

		GameController.Instance.CharacterService.HideCharacters();

		GameController.Instance.IsDecorateTabOpen = true;

		// Kept in a field because the ShowDecorateShortCut coroutine and the delayed callbacks
		// read it later. Entering again replaces it.
		_decorateStateParam = (ChangeToDecorateStateParameter)param;

		EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(ShowDecorateShortCut());

		var activeContest = UserDataService.GetContest(StatusBar.ContestIndicatorViewModel.ActiveContestId);

		// The tip needs an active contest. It lasts 3 and, after it closes, may open the contest
		// details. Without a tip, the details alone open after the 10-frame delay.
		if (_decorateStateParam.ShowContestTip && activeContest != null)
		{
			GameController.Instance.DelayFrame(10, () =>
			{
				ShowViewModel<ContestTipViewModel>(
					new ContestTipViewModel.Parameters
					{
						Title = activeContest.Title,
						TipImagePath = activeContest.TipImagePath,
						Duration = 3
					}, null, a => {
						if (_decorateStateParam.ShowContestIndicator)
						{
							EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
							{
								StatusBar.ContestIndicatorViewModel.ShowContestDetailsCommand.Execute();
							});
						}
					});
			});
		}
		else if (_decorateStateParam.ShowContestIndicator)
		{
			GameController.Instance.DelayFrame(10, () =>
			{
				StatusBar.ContestIndicatorViewModel.ShowContestDetailsCommand.Execute();
			});
		}
	}

	private IEnumerator ShowDecorateShortCut()
	{
		yield return new WaitForEndOfFrame();

		// Choice order is manufacturer id above zero, then any non-zero type id (negative ones
		// included), then a furniture id resolved to its type.
		if (_decorateStateParam.ManuId > 0)
		{
			DecorateViewModel.ChooseManufacturer(_decorateStateParam.ManuId, _decorateStateParam.FurnitureId);
		}
		else if (_decorateStateParam.TypeId > 0 || _decorateStateParam.TypeId < 0)
		{
			DecorateViewModel.ChooseFurnitureType(_decorateStateParam.TypeId, _decorateStateParam.FurnitureId);
		}
		else if (_decorateStateParam.FurnitureId > 0)
		{
			// The deco filter is reset before the furniture lookup, even when the lookup then
			// fails and only logs.
			UserDataService.DecoFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DECO);
			var furniture = UserDataService.GetFurniture(_decorateStateParam.FurnitureId);
			if (furniture != null)
			{
				DecorateViewModel.ChooseFurnitureType(furniture.FurnitureTypeId, furniture.FurnitureId);
			}
			else
			{
				Debug.Log("Attempt ShowDecorateShortCut but invalid params");
			}
		}

		// Runs at the end of the frame whether or not a shortcut matched.
		DecorateViewModel.OnEnter();

		//GA
		OmgGoogleAnalyticsService.Instance.LogScreen("Decorate");
	}

	private void OnLeaveDecorateState()
	{
		SlotPanel.IsShow = _slotBarIsActive;
		UpdateHeaderUI(new HeaderUIMessage(this)
		{
			ShowCoinGems = true,
			ShowXP = true,
			CanExpandSlotBar = true
		});

		DecorateViewModel.OnLeave();

		// Re-enables click-to-close and shows the characters hidden when the Decorate state was
		// entered.
		GameController.Instance.CanClickToClose = true;
		GameController.Instance.CharacterService.ShowCharacters();
		GameController.Instance.IsDecorateTabOpen = false;
	}

	private void OnEnterDressUpStaffState(ChangeStateBaseParameter param)
	{
		GameController.Instance.IsDressupTabOpen = true;
		SelectedIndex = 2;

		var dressupParam = (ChangeToDressUpStateParameter)param;


		// OnEnter runs before the sub-state view. An unknown sub-state gets only OnEnter.
		DressupViewModel.OnEnter();
		switch (dressupParam.SubState)
		{
			case ChangeToDressUpStateParameter.DressupSubState.Staff:
				DressupViewModel.ShowStaff(dressupParam);
				break;
			case ChangeToDressUpStateParameter.DressupSubState.Mannequin:
				DressupViewModel.ShowMannequin(dressupParam);
				break;
			case ChangeToDressUpStateParameter.DressupSubState.Contest:
				var activeContest = UserDataService.GetContest(StatusBar.ContestIndicatorViewModel.ActiveContestId);
				DressupViewModel.ShowContestWithStaff(
					dressupParam.Character,
					contestId: dressupParam.ContestId,
					showContestTip: dressupParam.ShowContestTip);
				break;
		}

		// Hides coins, XP and the slot bar while dressing up. OnLeaveDressUpStaffState restores
		// them.
		UpdateHeaderUI(new HeaderUIMessage(this)
		{
			ShowCoinGems = false,
			ShowXP = false,
			CanExpandSlotBar = false,
			ForceHideSlotBar = true
		});
	}

	private void OnLeaveDressUpStaffState()
	{
		GameController.Instance.IsDressupTabOpen = false;
		UpdateHeaderUI(new HeaderUIMessage(this)
		{
			ShowCoinGems = true,
			ShowXP = true,
			CanExpandSlotBar = true
		});

		DressupViewModel.OnLeave();
	}

	private void OnEnterPopupState(ChangeStateBaseParameter param)
	{
		DoPopup();
	}

	public void Show()
	{
		// Opens both sales report panels. Closing either one calls DoPopup, so the popup chain
		// carries on.
		ShowViewModel<ReturningSalesReportPanelViewModel>(null, null, t =>
		{
			DoPopup();
		});

		ShowViewModel<SalesReportPanelViewModel>(null, null, t =>
		{
			DoPopup();
		});
	}

	public void DoPopup(float delay = 0)
	{
		// Zero or a negative delay calls the string overload at once without hiding characters. A
		// positive delay hides the characters first, then calls it when the delay ends.
		if (delay <= 0)
		{
			DoPopup(string.Empty);
		}
		else
		{
			GameController.Instance.Delay(delay, () =>
			{
				GameController.Instance.CharacterService.HideCharacters();
				DoPopup(string.Empty);
			});
		}
	}
}
