/*
 * Sells locked dressup items and product designs for coins or gems, and backs the dressup list,
 * category tabs and contest screen with bindable properties. UnlockOrBuy works out the price,
 * applies any daily sale price and checks the player can afford it. It then calls
 * GameController.SpendCurrency with a lambda that stores the unlock, sends analytics, calls the
 * caller's callback and ends in _onUnlockOrBuyFinish, which refreshes the list element and shows
 * the unlock popup. Design takes the same path through _onDesignSuccess and _sendDesignLog. Most
 * of the other members raise change notifications for the view, map recycled list slots to data
 * indices, or work out scroll start rows.
 */
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Data;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using System;
using System.Linq;
using System.Windows.Input;
using UnityEngine;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
    //------------------------------------
    // unlock sequencing
    //------------------------------------

    public void UnlockOrBuy(IDressupObject dressupObject, Action<bool> callback = null, TransactionPlace tp = TransactionPlace.DRESSUP)
    {

        // GetUnlockItemCost fills this through its out parameter, and it alone decides whether the
        // gem branch or the coin branch below runs.
        bool isGemItem;
        Action<bool> tempCallback = callback;
        // Forwarded to _unlockOrBuy on the level-locked gem path and always false from this
        // method.
        const bool isFromPostUnlock = false;
        
        // cost may be replaced below by the daily sale price. baseCost keeps the undiscounted
        // value because _commitBuyGemLookItem applies the daily discount again to whatever cost it
        // receives, so passing the discounted value would discount it twice.
        int cost = UserDataService.GetUnlockItemCost(dressupObject, out isGemItem);
        int baseCost = cost;
        // The item row can be null. The brand tag then becomes "brand_0", and analytics fall
        // through to the Pose and Expression unlock-type checks.
        OurMallGame.Models.DB.Item item = UserDataService.GetItem(dressupObject.GetItemId());

        // place only tags the currency transaction. The caller's tp is still what the coin path
        // passes to SendUIUnlockStatistics outside contests.
        TransactionPlace place = tp;
        // A daily sale outranks the daily new item: an object that is both is priced with
        // GetDailySpecialCost and tagged DAILY_DISCOUNT, and only non-sale daily items get
        // DAILY_NEW_ITEM.
        if( UserDataService.IsDailyOnSaleItem(dressupObject) ){
            cost = UserDataService.GetDailySpecialCost(dressupObject, cost);
            place = TransactionPlace.DAILY_DISCOUNT;
        }else if( UserDataService.IsDailyItemForToday(dressupObject) ){
            place = TransactionPlace.DAILY_NEW_ITEM;
        }

        if (isGemItem)
        {
            // Affordability is checked against the possibly discounted cost, while the purchase
            // calls below receive baseCost.
            if (UserDataService.CanSpendGem(cost))
            {
                // When the object's unlock level is above the player's level, the purchase goes
                // through _unlockOrBuy instead of being committed directly. Coin items get no such
                // level check.
                if (dressupObject.GetUnlockLevel() > UserDataService.UserData.UserLevel)
                {
                    _unlockOrBuy(dressupObject, item, baseCost, isGemItem, isFromPostUnlock, tempCallback);
                }
                else
                {
                    // tp is not forwarded here, so _commitBuyGemLookItem uses its default DRESSUP
                    // for its UI statistics.
                    _commitBuyGemLookItem(dressupObject, isGemItem, baseCost, item, tempCallback);
                }
            }
            else
            {
				// While a quest completion is pending, a purchase the player cannot afford returns
				// quietly: no IAP panel opens and the callback is never invoked.
				if( _dressupManager != null && _dressupManager.PendingQuestComplete ) {
					return;
				}
                // Opens the purchase panel for the missing gems, passing the needed cost. The
                // caller's callback is not called on this path.
                GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_GEM, cost, null);
            }
        }
        else
        {
            // Coin purchases go straight to spending once the balance covers the possibly
            // discounted cost.
            if (UserDataService.CanSpendCoin(cost))
            {
                // All post-purchase work runs inside this result lambda. The trailing arguments
                // are the transaction place, false, and a brand tag built as "brand_" plus
                // BrandId, or "brand_0" when there is no item row.
                GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, cost,
                    success =>
                    {
                        if (success)
                        {
                            // The unlock is stored only when spending succeeded. The cast throws
                            // InvalidCastException if the object does not implement
                            // IUnlockableElement.
                            UserDataService.AddUserUnlockItem((IUnlockableElement)dressupObject);

                            if (item != null)
                            {
                                // The coin transaction is logged with the same possibly discounted
                                // cost that was spent, under the look_item subtype and a
                                // sub-subtype derived from the item's category.
                                StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_out, StatisticsService.TransactionSubType.look_item, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), cost, item.ItemId, item.ItemName, 0, string.Empty);

                                OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Buy_Look", UserDataService.UserData.UserLevel);
                                OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("BuyLookItem", UserDataService.UserData.UserLevel, cost);
                                OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "BuyLook", dressupObject.GetName(), 1);

                                
                                // Contest reward items and ordinary looks send the same Google
                                // Analytics events on the coin path. They differ only in the
                                // Tenjin event prefix and in taking the id from GetItemId()
                                // instead of item.ItemId.
                                if (dressupObject is ContestRewardItem)
                                {
                                    // The category display name is turned into an event suffix by
                                    // trimming it and removing all whitespace, so a name " Hand
                                    // Bags " becomes "HandBags" and the event
                                    // "Buy_ContestItem_cash_HandBags".
                                    string cat = UserDataService.GetCategory(item.CategoryId).DisplayName;
                                    cat = cat.Trim();
                                    cat = cat.RemoveWhitespace();

                                    TenjinService.SendEvent("Buy_ContestItem_cash_"+cat, dressupObject.GetItemId());
                                    // In a contest the UI statistics are tagged CHALLENGE whatever
                                    // tp was, and contest-specific statistics are added only when
                                    // _contest is set. The false argument marks a coin spend.
                                    if (IsContest)
                                    {
                                        GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE, cat, false);
                                        if (_contest != null)
                                        {
                                            var contestId = _contest.ContestId;
                                            var contestType = _contest.ContestType;
                                            GameController.Instance.SendContestUnlockStatistics(contestType, contestId, cat, false);
                                        }

                                    }
                                    else
                                    {
                                        // Outside contests the caller's tp is used here, not the
                                        // daily place computed above.
                                        GameController.Instance.SendUIUnlockStatistics(tp, cat, false);
                                    }
                                }
                                else
                                {
                                    string cat = UserDataService.GetCategory(item.CategoryId).DisplayName;
                                    cat = cat.Trim();
                                    cat = cat.RemoveWhitespace();
                                    TenjinService.SendEvent("Buy_Look_cash_" + cat, item.ItemId);
                                    if (IsContest)
                                    {
                                        GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE, cat, false);
                                        if (_contest != null)
                                        {
                                            var contestId = _contest.ContestId;
                                            var contestType = _contest.ContestType;
                                            GameController.Instance.SendContestUnlockStatistics(contestType, contestId, cat, false);
                                        }

                                    }
                                    else
                                    {
                                        GameController.Instance.SendUIUnlockStatistics(tp,cat,false);
                                    }
                                }
                            }
                            else if(dressupObject.UnlockType == OurMallGame.Models.DB.UnlockTypeEnum.Pose)
                            {
                                TenjinService.SendEvent("Buy_Look_cash_poses", dressupObject.UnlockId);
                                if (IsContest)
                                {
                                    GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE, "poses", false);
                                    if (_contest != null)
                                    {
                                        var contestId = _contest.ContestId;
                                        var contestType = _contest.ContestType;
                                        GameController.Instance.SendContestUnlockStatistics(contestType, contestId, "poses", false);
                                    }

                                }
                                else
                                {
                                    GameController.Instance.SendUIUnlockStatistics(tp, "poses", false);
                                }
                            }
                            else if(dressupObject.UnlockType == OurMallGame.Models.DB.UnlockTypeEnum.Expression)
                            {
                                TenjinService.SendEvent("Buy_Look_cash_expression", dressupObject.UnlockId);
                                if (IsContest)
                                {
                                    GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE, "expression", false);
                                    if (_contest != null)
                                    {
                                        var contestId = _contest.ContestId;
                                        var contestType = _contest.ContestType;
                                        GameController.Instance.SendContestUnlockStatistics(contestType, contestId, "expression", false);
                                    }

                                }
                                else
                                {
                                    GameController.Instance.SendUIUnlockStatistics(tp, "expression", false);
                                }
                            }
                        }

                        // The caller's callback runs on both success and failure, always before
                        // the finish handler.
                        if (tempCallback != null)
                        {
                            tempCallback(success);
                        }

                        // On failure the finish handler only clears ShowItemLockedPopup, so the
                        // popup flags and selection stay as they were.
                        _onUnlockOrBuyFinish(dressupObject, success, isGemItem, cost);
                    }, place, false, "brand_"+((item == null)?"0":item.BrandId.ToString()));
            }
            else
            {
				// Same pending-quest guard as the gem branch: it returns quietly without a coin
				// purchase panel or a callback.
				if( _dressupManager != null && _dressupManager.PendingQuestComplete ) {
					return;
				}
                GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_COIN, cost, null);
            }
        }

    }

    /// <summary>
    /// Expects the undiscounted cost and applies the daily sale price itself, then spends gems and
    /// sends the gem-side analytics. The tp default of DRESSUP is what UnlockOrBuy ends up using,
    /// since it does not pass its own tp.
    /// </summary>
    private void _commitBuyGemLookItem(IDressupObject dressupObject, bool isGemItem, int cost, OurMallGame.Models.DB.Item item, Action<bool> callback=null, TransactionPlace tp = TransactionPlace.DRESSUP)
    {
        TransactionPlace place = tp;
        if( UserDataService.IsDailyOnSaleItem(dressupObject) ){
            cost = UserDataService.GetDailySpecialCost(dressupObject, cost);
            place = TransactionPlace.DAILY_DISCOUNT;
        }else if( UserDataService.IsDailyItemForToday(dressupObject) ){
            place = TransactionPlace.DAILY_NEW_ITEM;
        }

        // Gems are spent using the cost after the daily discount, and that same value goes to the
        // logs and to _onUnlockOrBuyFinish.
        GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, cost,
            success =>
            {
                if (success)
                {
                    UserDataService.AddUserUnlockItem((IUnlockableElement)dressupObject);

                    if (item != null)
                    {
                        StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out, StatisticsService.TransactionSubType.look_item, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), cost, item.ItemId, item.ItemName, 0, string.Empty);

                        // Unlike the coin path, gem purchases of contest reward items send their
                        // own Google Analytics events, "Buy_Contest_Item" and "BuyContestItem",
                        // instead of the look events.
                        if (dressupObject is ContestRewardItem)
                        {
                            OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Buy_Contest_Item", UserDataService.UserData.UserLevel);
                            OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BuyContestItem", UserDataService.UserData.UserLevel, cost);
                            OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "BuyContestItem", dressupObject.GetName(), 1);

                            string cat = UserDataService.GetCategory(item.CategoryId).DisplayName;
                            cat = cat.Trim();
                            cat = cat.RemoveWhitespace();
                            TenjinService.SendEvent("Buy_ContestItem_gem_"+cat, dressupObject.GetItemId());
                            if (IsContest)
                            {
                                // true marks a gem spend in both the UI and the contest
                                // statistics.
                                GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE, cat, true);
                                if (_contest != null)
                                {
                                    var contestId = _contest.ContestId;
                                    var contestType = _contest.ContestType;
                                    GameController.Instance.SendContestUnlockStatistics(contestType, contestId, cat, true);
                                }

                            }
                            else
                            {
                                GameController.Instance.SendUIUnlockStatistics(tp, cat, true);
                            }
                        }
                        else
                        {
                            OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Buy_Look", UserDataService.UserData.UserLevel);
                            OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BuyLookItem", UserDataService.UserData.UserLevel, cost);
                            OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "BuyLook", dressupObject.GetName(), 1);
                            string cat = UserDataService.GetCategory(item.CategoryId).DisplayName;
                            cat = cat.Trim();
                            cat = cat.RemoveWhitespace();
                            TenjinService.SendEvent("Buy_Look_gem_" + cat, item.ItemId);
                            if (IsContest)
                            {
                                GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE, cat, true);
                                if (_contest != null)
                                {
                                    var contestId = _contest.ContestId;
                                    var contestType = _contest.ContestType;
                                    GameController.Instance.SendContestUnlockStatistics(contestType, contestId, cat, true);
                                }

                            }
                            else
                            {
                                GameController.Instance.SendUIUnlockStatistics(tp, cat, true);
                            }
                        }
                    }
                    else if (dressupObject.UnlockType == OurMallGame.Models.DB.UnlockTypeEnum.Pose)
                    {
                        // Reached only when there is no item row, so poses and expressions are
                        // reported by UnlockId under fixed names.
                        TenjinService.SendEvent("Buy_Look_gem_poses", dressupObject.UnlockId);
                        if (IsContest)
                        {
                            GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE, "poses", true);
                            if (_contest != null)
                            {
                                var contestId = _contest.ContestId;
                                var contestType = _contest.ContestType;
                                GameController.Instance.SendContestUnlockStatistics(contestType, contestId, "poses", true);
                            }

                        }
                        else
                        {
                            GameController.Instance.SendUIUnlockStatistics(tp, "poses", true);
                        }
                    }
                    else if (dressupObject.UnlockType == OurMallGame.Models.DB.UnlockTypeEnum.Expression)
                    {
                        TenjinService.SendEvent("Buy_Look_gem_expression", dressupObject.UnlockId);
                        if (IsContest)
                        {
                            GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE, "expression", true);
                            if (_contest != null)
                            {
                                var contestId = _contest.ContestId;
                                var contestType = _contest.ContestType;
                                GameController.Instance.SendContestUnlockStatistics(contestType, contestId, "expression", true);
                            }

                        }
                        else
                        {
                            GameController.Instance.SendUIUnlockStatistics(tp, "expression", true);
                        }
                    }
                }

                // The callback runs whatever the outcome, and before the finish handler, as in the
                // coin path.
                if (callback != null)
                {
                    callback(success);
                }

                _onUnlockOrBuyFinish(dressupObject, success, isGemItem, cost);
            }, place, false, "brand_"+((item == null)?"0":item.BrandId.ToString()));
    }

    /// <summary>
    /// Always clears ShowItemLockedPopup. On success, unless a quest completion is pending, it
    /// refreshes the list element, clears the locked-item object, shows the unlock popup and
    /// cancels the current preview. The work that runs after the popup closes is deferred to the
    /// popup's close callback.
    /// </summary>
    private void _onUnlockOrBuyFinish(IDressupObject dressupObject, bool success, bool isGemItem, int cost)
    {
        ShowItemLockedPopup = false;

        if (success)
        {
            // A pending quest completion suppresses the refresh, the popup and the preview cancel,
            // so the quest flow keeps control of the screen.
            if (_dressupManager != null && _dressupManager.PendingQuestComplete)
            {
                return;
            }

            _refreshAfterBuyOrUnlocked(dressupObject);

            if (LockedItemDressupObject != null)
            {
                LockedItemDressupObject = null;
            }

            // Stays true while the unlock popup is open and is reset first thing in its close
            // callback.
            ShowingUnlockDressupItemPopup = true;

            GameController.Instance.ShowUnlockDressupItemPopup(dressupObject, () =>
            {
                ShowingUnlockDressupItemPopup = false;
                bool shownSpendGemRewardTicketViewModel = false;

                // Follow-up popups are skipped only on first launch while
                // itemNotselectedAlertShown is false. OnSelected below still runs in that case.
                if (!(GameController.Instance.MainMenuViewModel.isFirstLaunch && !itemNotselectedAlertShown))
                {
                    if (isGemItem)
                    {
                        // Only gem purchases try the reward-ticket view. If it is shown, queued
                        // popups are not triggered this time.
                        shownSpendGemRewardTicketViewModel = 
                            GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();
                    }

                    // Otherwise any queued popups are handed to the popup state.
                    if (!shownSpendGemRewardTicketViewModel && GameController.Instance.QueuePopupService.QueueCount > 0)
                    {
                        Debug.Log("queue count > 0 ");
                        StateService.Instance.GoToPopupState();
                    }
                }
                // Selects the bought object only after the unlock popup is dismissed.
                OnSelected(dressupObject);
            });
            // Runs right after the popup is requested, not when it closes.
            _cancelCurrentPreview(true);
        }
    }

    /// <summary>
    /// Hides the gem unlock button, then finds the list element by reference equality on
    /// DressupObject. If the object is not in DressupObjectList, nothing else changes.
    /// </summary>
    private void _refreshAfterBuyOrUnlocked(IDressupObject dressupObject)
    {
        _hideUnlockWithGemsButton();
        var element = DressupObjectList.Where(x => x.DressupObject == dressupObject).FirstOrDefault();
        if (element != null)
        {
            element.ShowUnlockButton=false;
            // Refreshes after a 0.01 delay with the unlock button hidden, then runs the element's
            // select command with a null parameter.
            element.Refresh(.01f);
            element.SelectProductCommand.Execute(null);
        }
    }

    /// <summary>
    /// Sends the design-purchase analytics: a transaction log, Google Analytics events and a Tenjin
    /// event, plus UI and contest statistics. Nothing is sent when the product has no item row. The
    /// category suffix is normalized the same way as for purchases.
    /// </summary>
    public void _sendDesignLog(OurMallGame.Models.DB.Product product, int cost, bool IsGem,TransactionPlace tp=TransactionPlace.DRESSUP)
    {
        OurMallGame.Models.DB.Item item = UserDataService.GetItem(product.GetItemId());
        if (item != null)
        {
            string cat = UserDataService.GetCategory(item.CategoryId).DisplayName;
            cat = cat.Trim();
            cat = cat.RemoveWhitespace();

            if (IsGem) // spend gems to design
            {
                StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out, StatisticsService.TransactionSubType.design, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), cost, product.ProductId, product.Name, 0, "dressup");

                OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Design", UserDataService.UserData.UserLevel);
                OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("Design", UserDataService.UserData.UserLevel, cost);
                OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "DesignProduct", product.Name, 1);

                TenjinService.SendEvent("Buy_Product_gem_" + cat, product.ProductId);
            }
            else // spend coins to design
            {
                StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_out, StatisticsService.TransactionSubType.design, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), cost, product.ProductId, product.Name, 0, "dressup");

                OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Design", UserDataService.UserData.UserLevel);
                OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("Design", UserDataService.UserData.UserLevel, cost);
                OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "DesignProduct", product.Name, 1);

                TenjinService.SendEvent("Buy_Product_cash_" + cat, product.ProductId);

            }


            // As with purchases, a contest forces the CHALLENGE place and adds contest statistics
            // when _contest is set. IsGem passes through as the gem or coin flag.
            if (IsContest)
            {
                GameController.Instance.SendUIUnlockStatistics(TransactionPlace.CHALLENGE, cat, IsGem);

                if (_contest != null)
                {
                    var contestId = _contest.ContestId;
                    var contestType = _contest.ContestType;
                    GameController.Instance.SendContestUnlockStatistics(contestType, contestId, cat, IsGem);
                }

            }
            else
            {
                GameController.Instance.SendUIUnlockStatistics(tp, cat, IsGem);
            }
        }
    }

    /// <summary>
    /// A product is a gem design whenever GemDesignCost &gt; 0, otherwise a coin design. Either
    /// base price is adjusted by getDesignCost for the current VIP level, so with GemDesignCost 0
    /// and DesignCost 500 the coin path spends getDesignCost(vipLevel, 500).
    /// </summary>
    public void Design(OurMallGame.Models.DB.Product product, Action<bool> callBack = null, TransactionPlace tp = TransactionPlace.DRESSUP)
    {
        bool isGemCost = product.GemDesignCost > 0;
        int cost = !isGemCost ?
            UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, product.DesignCost) :
            UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, product.GemDesignCost);


        // Same daily rule as purchases: a sale price and DAILY_DISCOUNT outrank DAILY_NEW_ITEM.
        // place tags the spend, while tp goes to the design log.
        TransactionPlace place = tp;
        if( UserDataService.IsDailyOnSaleItem(product) ){
            cost = UserDataService.GetDailySpecialCost(product, cost);
            place = TransactionPlace.DAILY_DISCOUNT;
        }else if( UserDataService.IsDailyItemForToday(product) ){
            place = TransactionPlace.DAILY_NEW_ITEM;
        }

        // Cleared before spending, so the locked-item popup flag is off even if the spend fails.
        ShowItemLockedPopup = false;
        if(isGemCost)
        {
            GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, cost,
                success =>
                {
                    if (success)
                    {
                        // The design is recorded before logging. The log receives the cost after
                        // the daily discount.
                        _onDesignSuccess( product );
                        _sendDesignLog(product, cost, isGemCost,tp);

                    }

                    // Called on success and on failure, after any success handling.
                    if(callBack != null)
                    {
                        callBack(success);
                    }

                }, place, false, "brand_"+((product == null)?"0":product.BrandId.ToString()));
        }
        else
        {
            GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, cost,
                success =>
                {
                    if (success)
                    {
                        _onDesignSuccess( product );
                        _sendDesignLog(product, cost, isGemCost,tp);
                    }

                    if(callBack != null)
                    {
                        callBack(success);
                    }

                }, place, false, "brand_"+((product == null)?"0":product.BrandId.ToString()));
        }

    }

    /// <summary>
    /// Stores the design and notifies the quest service before the pending-quest check, so both
    /// happen even when the UI update is skipped. Otherwise it refreshes the list element and shows
    /// the unlock popup.
    /// </summary>
    private void _onDesignSuccess( OurMallGame.Models.DB.Product product )
    {
        UserDataService.DesignProduct(product);

        GameController.Instance.QuestService.DesignProduct(product, false);

        var item = UserDataService.GetItem(product.ItemId);

        if (_dressupManager != null && _dressupManager.PendingQuestComplete)
        {
            return;
        }

        // Unlike _refreshAfterBuyOrUnlocked, this neither hides the gem unlock button nor runs the
        // select command. Selection happens through OnSelected when the popup closes.
        var element = DressupObjectList.Where(x => x.DressupObject == product).FirstOrDefault();
        if (element != null)
        {
            element.ShowUnlockButton=false;
            element.Refresh(.01f);
        }

        if(LockedItemDressupObject != null)
        {
            LockedItemDressupObject = null;
        }

        ShowingUnlockDressupItemPopup = true;
        GameController.Instance.ShowUnlockDressupItemPopup(product, () =>
        {
            ShowingUnlockDressupItemPopup = false;
            // Same first-launch exception as for purchases: follow-up popups are skipped but the
            // product is still selected.
            if (!(GameController.Instance.MainMenuViewModel.isFirstLaunch && !itemNotselectedAlertShown))
            {
                bool shownSpendGemRewardTicketViewModel = false;
                // Gem designs are recognised again from GemDesignCost > 0, matching the rule
                // Design used to pick the currency.
                if (product.GemDesignCost > 0)
                {
                    if (GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel())
                    {
                        shownSpendGemRewardTicketViewModel = true;
                    }
                }
                if (!shownSpendGemRewardTicketViewModel && GameController.Instance.QueuePopupService.QueueCount > 0)
                {
                    StateService.Instance.GoToPopupState();
                }
            }
            OnSelected(product);
        });
    }

    /// <summary>
    /// Returns the target type for the first type that matches, in the order pose,
    /// you_customization, contest_reward_item. Anything else counts as a product.
    /// </summary>
    private StatisticsService.PlayerActionTargetType _getPlayerActionTargetType(IDressupObject dressupObject)
    {
        if (dressupObject is OurMallGame.Models.DB.Pose)
        {
            return StatisticsService.PlayerActionTargetType.pose;
        }
        else if (dressupObject is OurMallGame.Models.DB.YouCustomization)
        {
            return StatisticsService.PlayerActionTargetType.you_customization;
        }
        else if (dressupObject is ContestRewardItem)
        {
            return StatisticsService.PlayerActionTargetType.contest_reward_item;
        }

        return StatisticsService.PlayerActionTargetType.product;
    }

    public int SetContentIndex
    {
        // Bound scroll position. jumpTo writes it right after StartIndex so both carry the same
        // row-aligned value.
        get { return _SetContentIndex; }
        set
        {
            _SetContentIndex = value;
            RaisePropertyChanged(() => SetContentIndex);
        }
    }
    public int StartIndex
    {
        get { return _startIndex; }
        set
        {
            _startIndex = value;
            RaisePropertyChanged(() => StartIndex);
        }
    }
    public int ContentLength
    {
        get
        {
            return _ContentLength;
        }
        set
        {
            _ContentLength = value;
            RaisePropertyChanged(() => ContentLength);
        }
    }

    /// <summary>
    /// wrapIndex picks one of the recycled element view models and realIndex the data object it
    /// should show. Both must be in range for their lists, and only a null DressupObjects is
    /// guarded.
    /// </summary>
    public void OnInitItem(int wrapIndex, int realIndex, float delay)
    {
        if (DressupObjects != null)
        {
            DressupElementViewModel item = DressupObjectList[wrapIndex];

            IDressupObject data = DressupObjects[realIndex];
            item.UpdateElement(data, delay);
        }
    }

    /// <summary>
    /// Maps slot i to data item i with a staggered delay of 0.5 + 0.015·i seconds, so slot 10
    /// starts at 0.65 s. It assumes DressupObjects has at least as many entries as
    /// DressupObjectList.
    /// </summary>
    public void ReInitAllItems()
    {
        for (int i = 0; i < DressupObjectList.Count; i++)
        {
            OnInitItem(i, i, 0.5f + i * 0.015f);
        }
        ContentLength = DressupObjects.Count;
    }

    /// <summary>
    /// Clamps the requested index, then rounds it down to the start of a four-item row. With 50
    /// objects and 20 slots the limit is 40, so index 45 becomes 40 and index 13 becomes 12.
    /// </summary>
    public void jumpTo(int index)
    {
        ContentLength = DressupObjects.Count;
        int numElementsPerRow = 4;
        // The backing field is cleared without a notification. The setter call below then assigns
        // the value and raises one.
        _startIndex = 0;

        // The limit leaves at least half of the recycled slots' worth of items after the start
        // index.
        int MAX_STARTINDEX = ContentLength - (DressupObjectList.Count / 2);

        if( index > MAX_STARTINDEX ){
            index = MAX_STARTINDEX;
        }

        // For non-negative indices both branches give the same result, since integer division
        // already rounds down to a multiple of four.
        if( index % numElementsPerRow == 0 ){
            StartIndex = index;
        }else{
            StartIndex = index / numElementsPerRow * numElementsPerRow;
        }
        SetContentIndex = StartIndex;
    }

    /// <summary>
    /// Notifies the two computed label properties so the view reads their current values again.
    /// </summary>
    private void _refreshMiscUI()
    {
        RaisePropertyChanged(() => ShowNoExtraAssetWornLabel);
        RaisePropertyChanged(() => NoItemsOnScreenText);
    }

    /// <summary>
    /// Locks every category tab the player may not use yet. The requirement dictionary is loaded
    /// once and then updated in place from each category row. Tab index 0 is never locked.
    /// </summary>
    private void _updateCategoryLock()
    {
        if (_productCategoryLevelReqDict == null)
        {
            _productCategoryLevelReqDict = UserDataService.GetProductCategoryMinLevelRequirementDict();
        }

        foreach(ElementViewModel e in CategoryList)
        {
            int catId = e.Index;
            if ( catId == 0 )
            {
                e.IsLocked = false;
                continue;
            }

            OurMallGame.Models.DB.Category category = UserDataService.GetCategory(catId);
            if(category != null)
            {
                // Uses DressupUnlockLevel when it is positive and otherwise UnlockLevel, so a
                // category with 0 and 12 needs level 12. The value is written into the cached
                // dictionary.
                _productCategoryLevelReqDict[catId] = (category.DressupUnlockLevel <= 0) ? category.UnlockLevel : category.DressupUnlockLevel;
            }

            // Categories with no requirement entry fall back to level 80.
            int reqLevel = 80;
            if (_productCategoryLevelReqDict.ContainsKey(catId))
            {
                reqLevel = _productCategoryLevelReqDict[catId];
            }

            // Reaching the level unlocks a tab, and so does owning any unlocked item in it. For
            // example, at level 10 with a requirement of 12 and no owned items, the tab shows "Lv.
            // 12".
            if (UserDataService.UserData.UserLevel >= reqLevel )
            {
                e.IsLocked = false;
            }
            else if (UserDataService.HasUnlockedItemInCategory(e.Index, false))
            {
                e.IsLocked = false;
            }
            else
            {
                e.IsLocked = true;
                e.LockText = string.Format("Lv. {0}", reqLevel);
            }
        }
    }

    /// <summary>
    /// Scrolls to the first brand element whose Index equals brandId. An unknown id only writes an
    /// error to the Unity log.
    /// </summary>
    public void jumpToBrand(int brandId)
    {
        ElementViewModel elementVM = null;
        foreach( var b in BrandList )
        {
            if( b.Index == brandId )
            {
                elementVM = b;
                break;
            }
        }

        if(elementVM != null)
        {
            elementVM.Scroll();
        }
        else
        {
            Debug.LogError("brandId for Scroll not found :" + brandId);
        }

    }

    /// <summary>
    /// Scrolls to the first category element whose Index matches. A null list or an unknown id
    /// returns without scrolling or logging.
    /// </summary>
    public void jumpToCategory(int categoryId)
    {
        ElementViewModel elementVM = null;
        if(CategoryList == null)
        {
            return;
        }
        foreach (var c in CategoryList)
        {
            if (c.Index == categoryId )
            {
                elementVM = c;
                break;
            }
        }

        if (elementVM != null)
        {
            elementVM.Scroll();
        }
    }

    public int MinSwipeValue
    {
        // Bound swipe threshold. Its setter raises a notification on every assignment, even when
        // the value does not change.
        get { return _minSwipeValue; }
        set
        {
            _minSwipeValue = value;
            RaisePropertyChanged(() => MinSwipeValue);
        }
    }

    //-----------------------------
    // Contest Book
    //-----------------------------
    public string ContestBgTexture
    {
        // Contest book bindings. Each setter stores the value and always raises a change
        // notification.
        get { return _contestBgTexture; }
        set
        {
            _contestBgTexture = value;
            RaisePropertyChanged(() => ContestBgTexture);
        }
    }

    public string SnapshotBgTexture
    {
        get { return _snapshotBgTexture; }
        set
        {
            _snapshotBgTexture = value;
            RaisePropertyChanged(() => SnapshotBgTexture);
        }
    }

    public Texture2D SnapshotTex
    {
        // The cheat submit command encodes this texture to PNG, so it must be set before that
        // command runs.
        get { return _snapshotTex; }
        set
        {
            _snapshotTex = value;
            RaisePropertyChanged(() => SnapshotTex);
        }
    }

    public bool ForShareClub
    {
        get { return _forShareClub; }
        set
        {
            _forShareClub = value;
            RaisePropertyChanged(() => ForShareClub);
        }
    }

    public int ContestSubmissionCost
    {
        // Bound submission cost, with the same store-and-notify setter as the other contest
        // properties.
        get { return _contestSubmissionCost; }
        set
        {
            _contestSubmissionCost = value;
            RaisePropertyChanged(() => ContestSubmissionCost);
        }
    }

    //-------------------------------
    // Loading
    //-------------------------------
    public bool ShowLoading
    {
        // Set true while the cheat submission is in flight and set false in its result callback.
        get { return _showLoading; }
        set
        {
            _showLoading = value;
            RaisePropertyChanged(() => ShowLoading);
        }
    }

    //-------------------------------
    // commands to debug
    //-------------------------------
    public ICommand ContestCheatSubmitCommand
    {
        get
        {
            // The command is created on the first get and reused afterwards. Running it shows the
            // loading state, submits the PNG snapshot for _contest and, when the call returns,
            // hides loading and shows either the submitted alert or a network-problem alert.
            _contestCheatSubmitCommand = _contestCheatSubmitCommand ?? new MvxCommand(() => 
            {
                ShowLoading = true;
                GameController.Instance.ContestService.CheatSubmitSnapshot(_contest, SnapshotTex.EncodeToPNG(),
                    (success, errorCode) =>
                    {
                        ShowLoading = false;                        
                        if (success)
                        {
                            // The submitted alert shows the contest's remaining entry time and its
                            // voting hours, both taken from the contest service for _contest.
                            ShowAlert(AlertFactory.CreateContestSubmitedAlert(GameController.Instance.ContestService.GetContestEnterRemainingTime(_contest), GameController.Instance.ContestService.GetContestVotingHours(_contest)));
                        }
                        else
                        {
                            // The failure alert is given an empty message and a close action that
                            // does nothing.
                            ShowAlert(AlertFactory.CreateNetworkProblemAlert(string.Empty), () =>
                            {
                            });
                        }
                    });
            });
            return _contestCheatSubmitCommand;
        }
    }
}
