/*
 * Draws a developer cheat panel with Unity's immediate-mode GUI and runs debug actions against the
 * live game. GameDevTester is called on every GUI pass. Each text field hands back its edited
 * text, which is stored in a field of the view model so input survives between passes. Each
 * button's block runs only on the pass where CreateGUIButton returns true. Most actions call into
 * GameController.Instance, UserDataService or services resolved from the container, and report
 * results through Debug.Log. The helper methods after the panel toggle camera locking and queue
 * popups or dialogs.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen;
using EvdaFen.CustomerService;
using EvdaFen.Data;
using EvdaFen.Efa;
using EvdaFen.IO;
using EvdaFen.Services.Adcolony;
using EvdaFen.Services.Polljoy;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MainMenuViewModel : BaseViewModel {
    /// <summary>
    /// Builds the entire panel in a single pass. Controls appear in source order. A return from
    /// inside any block also skips drawing every control below it for that pass.
    /// </summary>
    [DevGUICallBack("Game Dev\nTester", 500f, 500f, 0f, 0f, false)]
    public void GameDevTester()
    {
        if (this.CreateGUIButton("QuitGame"))
        {
            // Returning right after the quit request stops the rest of the panel from being laid
            // out on this pass.
            Application.Quit();
            return;
        }

        GUILayout.Label("White Dressup Background: " + this.CheatShowWhiteDressupBg, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Change to White Dressup Background"))
        {
            // Flips the flag each time the button is clicked. The label above shows the value from
            // before the click until the next pass redraws it.
            this.CheatShowWhiteDressupBg = !this.CheatShowWhiteDressupBg;
        }

        GUILayout.Label("Clear Boutique Id", new GUILayoutOption[0]);
        this._clearBoutiqueId = GUILayout.TextField(this._clearBoutiqueId, 50, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Clear Boutique"))
        {
            // CommonExtensions.ParseInt is given 0 as its second argument, so text that does not
            // parse is passed as 0 rather than throwing.
            GameController.Instance.ClearBoutique(CommonExtensions.ParseInt(this._clearBoutiqueId, 0));
        }

        GUILayout.Label("contest Id", new GUILayoutOption[0]);
        this._ContestId = GUILayout.TextField(this._ContestId, 50, new GUILayoutOption[0]);
        GUILayout.Label("Total Players", new GUILayoutOption[0]);
        this._TotalPlayers = GUILayout.TextField(this._TotalPlayers, 50, new GUILayoutOption[0]);
        GUILayout.Label("Ranking", new GUILayoutOption[0]);
        this._Rank = GUILayout.TextField(this._Rank, 50, new GUILayoutOption[0]);
        // The score line appears only after one of the contest buttons below has filled _Score, so
        // it stays hidden until the first check.
        if (!string.IsNullOrEmpty(this._Score))
        {
            GUILayout.Label("Score: " + this._Score, new GUILayoutOption[0]);
        }

        if (this.CreateGUIButton("Check contest score"))
        {
            UserContest fakeContest = this.GetFakeContest();
            // int.Parse throws on empty or non-numeric text, so the contest id field must hold a
            // number before this button is used.
            OurMallGame.Models.DB.Contest c = GameController.Instance.ContestService.GetContest(int.Parse(this._ContestId));
            // The score is derived from the ranking and total users supplied by GetFakeContest,
            // plus the BasePercent of the contest looked up by the typed id.
            this._Score = ContestService.GetScore(fakeContest.Ranking, fakeContest.TotalUser, c.BasePercent).ToString();
        }

        if (this.CreateGUIButton("wear meta Items"))
        {
            List<OurMallGame.Models.DB.Item> list = new List<OurMallGame.Models.DB.Item>();
            int maxLevel;
            int time;
            string notFoundListStr;
            // Turns the text in the contest meta field into item records. Only the item list is
            // used here, and the level, time and not-found outputs are ignored.
            GameController.Instance.ContestService.ResolveMetaStrintoItemIdBeta(this._ContestMeta, out list, out maxLevel, out time, out notFoundListStr);
            // Requires a character with CharacterId 1 in CharacterList, because the equipment
            // controller is read straight from the result.
            OmgCharacter c = (from x in GameController.Instance.CharacterService.CharacterList
                                  where x.CharacterId == 1
                                  select x).FirstOrDefault<OmgCharacter>();
            EquipmentController equipmentController = c.EquipmentController;
            // Everything is unequipped first so the resolved list replaces the outfit instead of
            // adding to it. Heel height and cosmetic JSON are refreshed after the new items are in
            // place.
            equipmentController.UnequipAllItems(false);
            equipmentController.EquipAllItems(list, false);
            equipmentController.AdjustHeelHeight();
            equipmentController.ReloadJsonItems(CosmeticPart.All, true);
            // Persists the newly equipped items as the character's worn items, so the outfit is
            // kept in user data.
            base.UserDataService.SaveUserCharacterWornItems(base.UserDataService.GetUserCharacterByCharacterId(c.CharacterId), equipmentController.GetEquippedItems());
        }

        GUILayout.Label("contest Meta", new GUILayoutOption[0]);
        // The length limit is much larger than on the other fields so a full contest meta string
        // fits.
        this._ContestMeta = GUILayout.TextField(this._ContestMeta, 50000, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Fake get contest result"))
        {
            UserContest fakeContest2 = this.GetFakeContest();
            OurMallGame.Models.DB.Contest c2 = GameController.Instance.ContestService.GetContest(int.Parse(this._ContestId));
            int score = ContestService.GetScore(fakeContest2.Ranking, fakeContest2.TotalUser, c2.BasePercent);
            // Reward and top-result handling both get the same contest. The reward call takes the
            // computed score, while the top-result call takes the raw ranking.
            GameController.Instance.QuestService.GetContestReward(c2, score);
            GameController.Instance.QuestService.GetContestTopResult(c2, fakeContest2.Ranking);
            // Hides the dev panel so whatever these calls display is not covered by it.
            DevSingleTon<DevManager>.Instance.visible = false;
        }

        if (this.CreateGUIButton("Check Video Customer value"))
        {
            List<string> list = new List<string>();
            // The strings use Unity rich-text color tags, so false values show red and true values
            // show green in the console.
            list.Add(string.Format("EnableVideoOccasion:{0}", (!GameController.Instance.EableVideoAdByRemote) ? "<color=red>false</color>" : "<color=green>true</color>"));
            list.Add(string.Format("EnableVideoAdFeature:{0}", (!GameController.Instance.EnableVideoAdFeature) ? "<color=red>false</color>" : "<color=green>true</color>"));
            list.Add(string.Format("CanSpawnVideoAdCustomer:{0}", (!GameController.Instance.CanSpawnVideoAdCustomer) ? "<color=red>false</color>" : "<color=green>true</color>"));
            list.Add(string.Format("IsSpawningVideoAdCustomer:{0}", (!GameController.Instance.IsSpawningVideoAdCustomer) ? "<color=red>false</color>" : "<color=green>true</color>"));
            list.Add(string.Format("VideoRequestCountLimit:{0}", GameController.Instance.VideoRequestCountLimit));
            list.Add(string.Format("VideoAdRequestSecondCount:{0}", GameController.Instance.VideoAdRequestSecondCount));
            list.Add(string.Format("VideoRequestLevel:{0}", GameController.Instance.VideoRequestLevel));
            list.Add(string.Format("VideoRequestGemReward:{0}", GameController.Instance.VideoRequestGemReward));
            list.Add(string.Format("GlobalVideoAdCustomerCount:{0}", base.UserDataService.GlobalVideoAdCustomerCount));
            list.Add(string.Format("RewardedVideoAvailable:{0}", (!base.UserDataService.RewardedVideoAvailble) ? "<color=red>false</color>" : "<color=green>true</color>"));
            for (int i = 0; i < list.Count; i++)
            {
                Debug.Log(list[i]);
            }
        }

        if (this.CreateGUIButton("Reset Daily Ads Limit"))
        {
            // Runs the view model's daily reset. The two logs that follow read the limits after
            // the reset, so they show the new values.
            DailyUpdate();
            Debug.Log("Reseted Daily Ads Limit, new limit: " + base.UserDataService.GlobalVideoLimitToday);
            Debug.Log("Reseted Daily Video Ads Customer Limit, new limit: " + base.UserDataService.GlobalVideoAdCustomerCount);
        }

        GUILayout.Label("FakeServerDate (e.g 20180627)", new GUILayoutOption[0]);
        // The field allows ten characters, enough for the eight-digit date format in the label.
        this.fakeServerTime = GUILayout.TextField(this.fakeServerTime, 10, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Update FakeServerDate"))
        {
            GameController.Instance.FakeServerTime = this.fakeServerTime;
            // The bundle tag is built from the typed date. For example, 20180627 requests the
            // bundle tagged daily_item_20180627.
            GameController.Instance.OmgBundleUpdateService.DownloadBundleByTag(string.Format("daily_item_{0}", this.fakeServerTime), null, 0, false, true);

            // Flips dev panel visibility before the daily special is tried, so an open panel is
            // hidden when the popup appears.
            DevSingleTon<DevManager>.Instance.visible = !DevSingleTon<DevManager>.Instance.visible;
            TryShowDailySpecial(false, false, true);
        }

        if (this.CreateGUIButton("Toggle DevManager"))
        {
            DevSingleTon<DevManager>.Instance.visible = !DevSingleTon<DevManager>.Instance.visible;
        }

        if (this.CreateGUIButton("Toggle Cheat Mode"))
        {
            ToggleCheating();
        }

        if (this.CreateGUIButton("Cheat refresh Daily Special"))
        {
            TryShowDailySpecial(true, true, true);
            DevSingleTon<DevManager>.Instance.visible = false;
        }

        GUILayout.Label("CheatQuestId", new GUILayoutOption[0]);
        this.cheatId = GUILayout.TextField(this.cheatId, 5, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Cheat Add Quest"))
        {
            // The parsed id is stored on the controller first, and then CheatUnlockQuest is
            // called. int.Parse throws if the field is empty or not a number.
            GameController.Instance.CheatUnlockQuestId = int.Parse(this.cheatId);
            this.CheatUnlockQuest();
        }

        GUILayout.Label("Search By Name/Tag", new GUILayoutOption[0]);
        this.searchStr = GUILayout.TextField(this.searchStr, 100, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Search Name/Tag in DecorateViewModel (Furniture)"))
        {
            this.DecorateViewModel.OnSearch(this.searchStr);
        }

        GUILayout.Label("cheat target level", new GUILayoutOption[0]);
        this.level = GUILayout.TextField(this.level, 5, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Cheat level"))
        {
            int tempLevel = 0;
            // Unparsable text and a target of 0 both return at once, which also skips the
            // remaining controls for this pass.
            if (int.TryParse(this.level, out tempLevel))
            {
                if (tempLevel == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            int currentLevel = base.UserDataService.UserData.UserLevel;
            int num = 0;
            // Selects every level strictly above the current one up to and including the target.
            // From level 3 with target 5, levels 4 and 5 are matched and their RequireXp values
            // are summed. A target at or below the current level matches nothing, so 0 XP is
            // earned.
            Func<LevelConfig, bool> predicate = (LevelConfig x) => x.UserLevel > currentLevel && x.UserLevel <= tempLevel;
            using (IEnumerator<LevelConfig> enumerator = (from x in base.UserDataService.LevelConfigList
                    where predicate(x)
                    select x).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    LevelConfig current = enumerator.Current;
                    num += current.RequireXp;
                }
            }

            // The summed XP is granted in one call. The loop then requests priority bundle
            // downloads for every level from 1 to the level reached afterwards, not only for the
            // newly gained levels.
            base.UserDataService.EarnXp(num);
            for (int i = 1; i <= base.UserDataService.UserData.UserLevel; i++)
            {
                GameController.Instance.OmgBundleUpdateService.DownloadBundlePriority(i);
            }
        }

        if (this.CreateGUIButton("Show Download progress"))
        {
            // Asks for download progress with true, then logs the calculated progress value.
            GameController.Instance.OmgBundleUpdateService.GetDownloadProgress(true);
            Debug.Log(GameController.Instance.OmgBundleUpdateService.GetCalculatingProgress());
        }

        GUILayout.Label("Fake Result Contest ID", new GUILayoutOption[0]);
        this.contestIdStr = GUILayout.TextField(this.contestIdStr, 5, new GUILayoutOption[0]);
        // Per the label, the ranking is entered as a count out of 10000, not as a position among
        // the total users.
        GUILayout.Label("Fake Result Contest Ranking (N/10000)", new GUILayoutOption[0]);
        this.contestRanking = GUILayout.TextField(this.contestRanking, 5, new GUILayoutOption[0]);
        GUILayout.Label("Fake Result Contest TotalUsers", new GUILayoutOption[0]);
        this.contestTotalUsers = GUILayout.TextField(this.contestTotalUsers, 5, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Cheat Add Contest Fake Result"))
        {
            int num2 = int.Parse(this.contestIdStr);
            int ranking = int.Parse(this.contestRanking);
            int totalUser = int.Parse(this.contestTotalUsers);
            OurMallGame.Models.DB.Contest _contest = GameController.Instance.ContestService.GetContest(num2);
            OurMallGame.Models.DB.UserContest userContest = GameController.Instance.ContestService.GetUserContest(num2);
            // Reuses the user's existing record for this contest when there is one. Otherwise a
            // new record is created with the contest id set before Create.
            if (userContest == null)
            {
                userContest = new OurMallGame.Models.DB.UserContest();
                userContest.ContestId = num2;
                userContest.Create<OurMallGame.Models.DB.UserContest>();
            }

            // Overwrites the result fields with the typed ranking and total users plus fixed
            // placeholder values, marks the result as not yet rewarded, and saves the record.
            userContest.Ranking = ranking;
            userContest.SubmittedPath = "http://images.example/images/galleries/7719/fake01-20141017333705.jpg";
            userContest.Rewarded = 0;
            userContest.ServerRecordId = -1000;
            userContest.UserLastUpdate = 1487844929;
            userContest.TotalUser = totalUser;
            userContest.Save<OurMallGame.Models.DB.UserContest>();

            // The record is put into the service's dictionary only when no entry exists for that
            // contest id, so an existing entry is left in place.
            if (!GameController.Instance.ContestService.UserContestDictionary.ContainsKey(userContest.ContestId))
            {
                GameController.Instance.ContestService.UserContestDictionary[userContest.ContestId] = userContest;
            }

            // Registers the contest as finished so the result popup bound to F3 below can pick up
            // this record.
            GameController.Instance.ContestService.AddFakeinishedContest(userContest.ContestId);
            Debug.Log(string.Concat(new object[]
                        {
                            "Added Fake Contest Result: ",
                            num2,
                            " with rank ",
                            ranking
                        }));
            Debug.Log("Hints: F3 can test result popup");
        }

        GUILayout.Label("Next MysteryBox Time(sec)", new GUILayoutOption[0]);
        this._NextBoxTime = GUILayout.TextField(this._NextBoxTime, 100, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Update Next Mystery Box Time"))
        {
            // The typed value is in seconds. A fractional part is dropped by the int cast, so 90.7
            // becomes 90 seconds. float.Parse throws on text that is not a number.
            float @float = float.Parse(this._NextBoxTime);
            TimeSpan timeSpan = new TimeSpan(0, 0, (int)@float);
            // Converts seconds to hours. For example, 90 seconds gives TimeSpan 00:01:30, and
            // TotalHours gives 0.025, which becomes the mystery box period.
            MysteryService.TimePeriod = (float)timeSpan.TotalHours;
            // Sets the next box date to the game's current server time, which is the start server
            // time plus the seconds since return, plus the new period. With 90 seconds, the box is
            // due 90 seconds from now.
            base.UserDataService.UserData.NextMysteryBoxDate = EvdaFen.GameTime.StartGameServerTime.AddSeconds((double)EvdaFen.GameTime.TimeSinceReturn).AddHours(MysteryService.TimePeriod);
        }
        
        if (this.CreateGUIButton("Count Remove furniture"))
        {
            Debug.Log("Idle Furniture: " + GameController.Instance.FurnitureService.getIdleFurnitureNumber());
        }

        if (this.CreateGUIButton("Remove All furniture"))
        {
            // Both collection views are switched back to normal mode before furniture is removed,
            // so neither is left in a special mode over furniture that no longer exists.
            this.Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            this.Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            GameController.Instance.FurnitureService.RemoveAllFurniture();
        }

        if (this.CreateGUIButton("Toggle UI Show/Hide"))
        {
            GameController.Instance.TogglHeaderUI();
        }

        if (this.CreateGUIButton("Toggle Scene UI Show/Hide"))
        {
            GameController.Instance.ToggleSceneUI();
        }
        if (this.CreateGUIButton("All furniture to Clean up state"))
        {
            // Sets the popover state of every furniture view to CleanUp through its view model,
            // for testing the clean-up display.
            foreach (FurnitureView current2 in GameController.Instance.FurnitureService.FurnitureViewList)
            {
                current2.ViewModel.State = FurnitureViewModel.PopoverState.CleanUp;
            }
        }

        // The label shows successful assists against the cap. The cap comes from the current VIP
        // level and the level config's MaxAssistCap, and it is recomputed on each pass. Clicking
        // sets the count back to 0.
        if (this.CreateGUIButton(string.Format("Reset daily assist count - Now: {0}/{1}", base.UserDataService.UserData.SuccessfulAssistCount, base.UserDataService.getVipAssistCap(base.UserDataService.CurrentVIPLevelConfig.VipLevel, base.UserDataService.CurrentLevelConfig.MaxAssistCap))))
        {
            base.UserDataService.UserData.SuccessfulAssistCount = 0;
        }

        if (this.CreateGUIButton(string.Format("Toggle shopper request assistance: {0}", (!GameController.Instance.CharacterService.CheatAssistEnabled) ? "OFF" : "ON")))
        {
            GameController.Instance.ToggleShopperAssist();
        }

        if (this.CreateGUIButton(string.Format("Toggle check assist icon: {0}", (!GameController.Instance.CharacterService.CheckIconEnabled) ? "OFF" : "ON")))
        {
            GameController.Instance.ToggleIconChange();
        }

        GUILayout.Label("Check OccasionId", new GUILayoutOption[0]);
        this.occasionId = GUILayout.TextField(this.occasionId, 5, new GUILayoutOption[0]);
        // The label reads ON whenever CheatOccasionId is nonzero. Clicking passes the parsed
        // occasion id, and int.Parse throws on empty or non-numeric text.
        if (this.CreateGUIButton(string.Format("Toggle Check Specific Assist Icon: {0}", (GameController.Instance.CheatOccasionId != 0) ? "ON" : "OFF")))
        {
            GameController.Instance.ToggleSpecificIconChange(int.Parse(this.occasionId));
        }
        
        if (this.CreateGUIButton("Check AvailiableSpace in MB"))
        {
            long availableSpaceCachePath = PlatformFileUtilities.Instance.GetAvailableSpaceInBytes(StoragePath.Instance.CachePath);
            long availableSpaceSecureDocumentPath = PlatformFileUtilities.Instance.GetAvailableSpaceInBytes(StoragePath.Instance.SecureDocumentPath);
            long availableSpaceStreamingAssetsPath = PlatformFileUtilities.Instance.GetAvailableSpaceInBytes(StoragePath.Instance.StreamingAssetsPath);
            // Converts bytes to decimal megabytes rounded to two places. For example,
            // 2,500,000,000 bytes becomes 2500 MB, while 1,234,567 bytes becomes 1.23 MB.
            double availableSpaceCachePathMBNeeded = Math.Round((double)availableSpaceCachePath / 1000000.0, 2);
            double availableSpaceSecureDocumentPathMBNeeded = Math.Round((double)availableSpaceSecureDocumentPath / 1000000.0, 2);
            double availableSpaceStreamingAssetsPathMBNeeded = Math.Round((double)availableSpaceStreamingAssetsPath / 1000000.0, 2);
            // Each log line shows the rounded megabyte figure followed by the raw byte count for
            // the same path.
            Debug.Log("availiableSpaceCachePathMBNeeded: " + availableSpaceCachePathMBNeeded + " " + availableSpaceCachePath);
            Debug.Log("availiableSpaceSecureDocumentPathhMBNeeded: " + availableSpaceSecureDocumentPathMBNeeded + " " + availableSpaceSecureDocumentPath);
            Debug.Log("availiableSpaceStreamingAssetsPathMBNeeded: " + availableSpaceStreamingAssetsPathMBNeeded + " " + availableSpaceStreamingAssetsPath);
        }

        if (this.CreateGUIButton("Add Animation Quest:"))
        {
            // Adds both quests by their fixed ids, with the same two flags set to true.
            GameController.Instance.QuestService.AddQuest(4151, true, true);
            GameController.Instance.QuestService.AddQuest(4152, true, true);
        }

        if (this.CreateGUIButton("Show new contest popup"))
        {
            // Opens the contest-started panel with no parameters. The callback runs DoPopup(0f)
            // when the panel reports back, whatever value it passes.
            ShowViewModel<ContestStartedPanelViewModel>(null, null, delegate(object IsGoContest)
                {
                    this.DoPopup(0f);
                });
        }

        if (this.CreateGUIButton("Reset Active Contest"))
        {
            GameController.Instance.ContestRequirementService.RemoveActiveContest();
        }

        if (this.CreateGUIButton("find item by product id in order panel"))
        {
            this.findItemInOrderPanel();
        }

        GUILayout.Label("Product Id", new GUILayoutOption[0]);
        this.productId = GUILayout.TextField(this.productId, 10, new GUILayoutOption[0]);
        if (this.CreateGUIButton("Unlock Product by product id "))
        {
            int num3;
            // Unlocks only when the id parses and exists as a key in ProductList. Any other input
            // does nothing.
            if (int.TryParse(this.productId, out num3) && base.UserDataService.ProductList.ContainsKey(num3))
            {
                base.UserDataService.AddUserUnlockItem(base.UserDataService.ProductList[num3]);
            }
        }

        if (this.CreateGUIButton("Unlock All Product"))
        {
            // Unlocks every product in the dictionary and skips null entries.
            foreach (KeyValuePair<int, OurMallGame.Models.DB.Product> current3 in this.UserDataService.ProductList)
            {
                if (current3.Value != null)
                {
                    base.UserDataService.AddUserUnlockItem(current3.Value);
                }
            }
        }

        if (this.CreateGUIButton("Cheat Buy Deal"))
        {
            this.CheatBuyDeal();
        }

        if (this.CreateGUIButton("Cheat Unlock All Deal"))
        {
            Debug.Log("Please make sure reach package download level");
            // Per the log line above, the deals may need content that is only downloaded once a
            // certain level is reached.
            GameController.Instance.SpecialDealService.CheatUnlockAllDeal(true, null);
        }

        if (this.CreateGUIButton("TenjinService.IsOrganicUser"))
        {
            bool flag = TenjinService.IsOrganicUser();
            Debug.Log("IsOrganicUser:" + flag);
        }

        if (this.CreateGUIButton("Add Voting Key"))
        {
            base.UserDataService.EarnKey(1);
        }

        if (this.CreateGUIButton("Reduce Voting Key"))
        {
            base.UserDataService.SpendKey(1);
        }

        if (this.CreateGUIButton("Reset Gem"))
        {
            // The balance is zeroed and then saved explicitly so the change is persisted to user
            // data.
            base.UserDataService.UserData.UserGem = 0;
            base.UserDataService.UserData.Save<UserData>();
        }

        if (this.CreateGUIButton("Reset Cash"))
        {
            base.UserDataService.UserData.UserCoin = 0;
            base.UserDataService.UserData.Save<UserData>();
        }

        if (this.CreateGUIButton("Reduce SoldOutBoosterRemainTime"))
        {
            // Reduces the remaining booster time by half of its configured period. A period of
            // 3600 would subtract 1800. The timer is then refreshed so the new remaining time
            // takes effect.
            base.UserDataService.AddSoldOutBoosterTime(-GameController.Instance.SellFasterTimePeriodN / 2);
            base.UserDataService.UpdateBoosterTimer();
            Debug.Log("Reduced SoldOutBoosterRemainTime");
        }

        if (this.CreateGUIButton("Reduce TipsBoosterRemainTime"))
        {
            // Same as the sold-out booster: subtracts half the tips period, then refreshes the
            // shared booster timer.
            base.UserDataService.AddTipsBoosterTime(-GameController.Instance.TipsTimePeriodN / 2);
            base.UserDataService.UpdateBoosterTimer();
            Debug.Log("Reduced TipsBoosterRemainTime");
        }

        if (this.CreateGUIButton("AddCustomer"))
        {
            GameController.Instance.AddCustomer();
        }

        // The label shows the lock state from before the click and changes on the next pass.
        if (this.CreateGUIButton("Lock Camera : " + ((!GameController.Instance.IsLockedCamera) ? "OFF" : "ON")))
        {
            this.ToggleCheatLockCamera();
        }

        if (this.CreateGUIButton("F2: Show ContestWinner Popup"))
        {
            // The popup state is queued first. The state switch happens only when the controller
            // allows entering popup state.
            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestWinner);
            if (GameController.Instance.CanGoPopupState())
            {
                StateService.Instance.GoToPopupState();
            }
        }

        if (this.CreateGUIButton("F3: Show ContestResult Popup"))
        {
            this.CheatShowContestResultPopup();
        }

        if (this.CreateGUIButton("F4: Show ContestStarted Popup"))
        {
            this.CheatShowContestStartedPopup();
        }

        if (this.CreateGUIButton("F6: Show Alert Popup"))
        {
            // Uses the no-free-slots alert as a sample to display, with no handlers for its
            // buttons.
            this.HackShowAlert(AlertFactory.CreateNoFreeSlotsAlert(), null, null);
        }

        if (this.CreateGUIButton("F7: Show SalesReport Popup"))
        {
            this.CheatShowSalesReportPopup();
        }

        if (this.CreateGUIButton("Toggle FPS Graph"))
        {
            GameController.Instance.ToggleFPSGraph();
        }

        if (this.CreateGUIButton("Check Memeory"))
        {
            // Resolves the statistics service from the container and logs the memory usage figure
            // it returns.
            float memeoryUsuage = Mvx.Resolve<StatisticsService>().GetMemeoryUsuage();
            Debug.Log("GetMemeoryUsuage: " + memeoryUsuage);
        }

        if (this.CreateGUIButton("AdColony ShowV4VC"))
        {
            IAdColonyService adColonyService = null;
            // TryResolve leaves the button doing nothing when no ad service is registered, instead
            // of throwing.
            if (Mvx.TryResolve<IAdColonyService>(out adColonyService))
            {
                string v4VCGemsZoneId = EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCGemsZoneId;
                // Availability is logged before showing so the log can be compared with the result
                // that ShowV4VC returns.
                Debug.Log("IsV4VCAvailable: " + adColonyService.IsV4VCAvailable(v4VCGemsZoneId));
                bool flag2 = adColonyService.ShowV4VC(true, v4VCGemsZoneId);
                Debug.Log("ShowV4VC success? " + flag2);
            }
        }

        if (this.CreateGUIButton("Polljoy"))
        {
            IPolljoyService poller = Mvx.Resolve<IPolljoyService>();
            // Requests a poll for the app version and the user's real level. The user type is
            // chosen by whether the user has paid, and the service itself is passed as the
            // delegate that receives the callback.
            poller.GetPoll(EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion, this.UserDataService.UserData.UserLevel, Polljoy.Session, PolljoyCore.getTimeSinceInstall(), (!EvdaFen.CustomerService.CustomerService.Instance.HasUserPay()) ? PJUserType.PJNonPayUser : PJUserType.PJPayUser, string.Empty, (PolljoyDelegate)poller);
        }

        if (this.CreateGUIButton("Polljoy Get 1000 Level"))
        {
            IPolljoyService poller2 = Mvx.Resolve<IPolljoyService>();
            // Same request as above, but the level is fixed at 1000 instead of the user's level.
            poller2.GetPoll(EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion, 1000, Polljoy.Session, PolljoyCore.getTimeSinceInstall(), (!EvdaFen.CustomerService.CustomerService.Instance.HasUserPay()) ? PJUserType.PJNonPayUser : PJUserType.PJPayUser, string.Empty, (PolljoyDelegate)poller2);
        }

    }

    public void ToggleCheatLockCamera()
    {
        // The flag is flipped first. Each camera permission is then set to the inverse of the new
        // value, so locking disables panning, zooming and yawing together, and unlocking enables
        // all three.
        GameController.Instance.IsLockedCamera = !GameController.Instance.IsLockedCamera;
        CameraController.Instance.AllowPanning = !GameController.Instance.IsLockedCamera;
        CameraController.Instance.AllowZooming = !GameController.Instance.IsLockedCamera;
        CameraController.Instance.AllowYawing = !GameController.Instance.IsLockedCamera;
    }

    public void CheatShowContestWinnerPopup()
    {
        // Same sequence as the F2 button: queue the winner popup, then switch state only when the
        // controller allows it. When it does not, only the enqueue takes place.
        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestWinner);
        if (GameController.Instance.CanGoPopupState())
        {
            StateService.Instance.GoToPopupState();
        }
    }

    public void CheatShowDialog()
    {
        int num = 4001;
        // Looks up quest 4001. Nothing is shown if that quest does not exist or UserDataService
        // reports its opening dialog cannot be played.
        OmgQuest quest = GameController.Instance.QuestService.GetQuest(num);
        if (quest != null && base.UserDataService.CanPlayDialog(quest.OpenDialogId))
        {
            // Passes the quest's opening dialog as the slide show and sets AutoSwitchStatusBar to
            // false.
            var args = new SingleAvatarDialogViewModel.Parameters
                    {
                        SlideShowId = quest.OpenDialogId,
                        AutoSwitchStatusBar = false
                    };
            this.ShowViewModel<SingleAvatarDialogViewModel>(args, null, null);
        }
    }
}
