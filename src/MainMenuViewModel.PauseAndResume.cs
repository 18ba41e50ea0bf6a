/*
 * Handles what the main menu does when the app pauses and resumes, and holds a set of menu
 * commands, debug prompts and device helpers. On pause it saves game time, logs a time snapshot,
 * schedules notifications, stops the game tick and session stopwatch, and disconnects the
 * database. On resume it restarts the stopwatch, recomputes offline game time, applies offline
 * results, logs the same snapshot, and queues return popups and ads on the main thread. Commands
 * are created on first access and cached in backing fields. The contest "go" callback sends a
 * requirement to a hidden-item or VIP popup, or else hands it to the order or decorate view model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Data;
using EvdaFen.Services.Chartboost;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;
using Prime31;
using EvdaFen;
using EvdaFen.Services;
using DG.Tweening;
using EvdaFen.IO;
using EvdaFen.Threading;

public partial class MainMenuViewModel : BaseViewModel
{
    /// <summary>
    /// Closes preferences first. Only when a DatabaseManager is registered and connected does it
    /// disconnect and then delete the user database. It ends by publishing a RestartGameMessage, so
    /// listeners restart from the cleared state.
    /// </summary>
    private void ResetGame()
    {
        Preferences.Instance.Close();

        DatabaseManager databaseManager;
        if (Mvx.TryResolve(out databaseManager) && databaseManager.IsConnected)
        {
            databaseManager.Disconnect();
            databaseManager.DeleteUserDb();
        }

        Publish(new RestartGameMessage(this));
    }

    /// <summary>
    /// Pause handler. The message argument is not read. IsPaused is set before any other step, and
    /// game time is saved before the snapshot below is logged.
    /// </summary>
    private void PauseGame(PauseGameMessage message)
    {
        IsPaused = true;

        UserDataService.SaveGameTime();

        // Writes one comma-separated row tagged "Pause" with wall-clock time, unbiased time, its
        // offset and the GameTime fields. ResumeGame writes the same columns tagged "resume", so
        // pause and resume rows line up column by column.
        AppDelegate.TimeLog.LogToTransactionFile(string.Join(",", new string[] {
           "Pause", 
            DateTime.Now.ToString(),
           UnbiasedTime.Instance.Now(false).ToString(),
            UnbiasedTime.Instance.timeOffset.ToString(),
            EvdaFen.GameTime.Time.ToString(),
            EvdaFen.GameTime.ElapsedOfflineGameTime.ToString(),
            EvdaFen.GameTime.CurrentGameTime.ToString(),
            EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).ToString(),
            EvdaFen.GameTime.Calculated.ToString() }), true);

        NotificationController.ScheduleNotifications();
        GameController.Instance.EnableGameTick(false);

		// Stops the stopwatch and copies the running total into TotalSessionTime before the reset.
		// If the reset came first, the running total would be read from a zeroed stopwatch.
		UserDataService.UserStatLogger.SessionTime.Stop();
		UserDataService.UserStatLogger.TotalSessionTime = UserDataService.UserStatLogger.TotalSessionTimeRunTime;
		UserDataService.UserStatLogger.SessionTime.Reset ();

        // Errors here are only logged, so a failed disconnect does not prevent the ad service
        // pause below.
        try
        {
            DatabaseManager databaseManager;
            if(Mvx.TryResolve(out databaseManager) && databaseManager.IsConnected)
            {
                databaseManager.Disconnect ();
            }
        }
        catch (Exception)
        {
			Debug.Log("<color=red>Caught Non Fatal Exception</color>");
            
        }

        try
        {
            // Mvx.Resolve throws when no VungleService is registered. The catch turns that into a
            // logged non-fatal message.
            var vungleService = Mvx.Resolve<VungleService>();
            vungleService.OnPause();
        }
        catch (Exception)
        {
			Debug.Log("<color=red>Caught Non Fatal Exception</color>");
            
        }
    }

    /// <summary>
    /// Resume handler, the mirror of PauseGame. The stopwatch was reset at pause, so the session
    /// count restarts from zero here.
    /// </summary>
    private void ResumeGame(ResumeGameMessage message)
    {
        IsPaused = false;

		UserDataService.UserStatLogger.SessionTime.Start ();

        // Calculate takes the saved game time, the sign-out time and the unbiased current time
        // converted to UTC. Its CurrentGameTime and ElapsedOfflineGameTime results feed
        // OfflineGameCalculations on the next line, so Calculate must run first.
        EvdaFen.GameTime.Calculate (UserDataService.UserData.GameTime, UserDataService.UserData.SignOutTime, UnbiasedTime.Instance.Now(true).ToUniversalTime());
        UserDataService.OfflineGameCalculations(EvdaFen.GameTime.CurrentGameTime, EvdaFen.GameTime.ElapsedOfflineGameTime);

        AppDelegate.TimeLog.LogToTransactionFile(string.Join(",", new string[] {
            "resume",
            DateTime.Now.ToString(),
            UnbiasedTime.Instance.Now(false).ToString(),
            UnbiasedTime.Instance.timeOffset.ToString(),
            EvdaFen.GameTime.Time.ToString(),
            EvdaFen.GameTime.ElapsedOfflineGameTime.ToString(),
            EvdaFen.GameTime.CurrentGameTime.ToString(),
            EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).ToString(),
            EvdaFen.GameTime.Calculated.ToString() }), true);

        // Offline asset removal, return popups and the mystery check run only when the furniture
        // service exists.
        if (GameController.Instance.FurnitureService != null)
        {
            int returnminutes = 0;
            int returnSeconds = 0;
            // OfflineRemoveAsset reports the time away through the two out parameters. Both start
            // at zero in case nothing is written. Game time is saved again afterward.
            GameController.Instance.FurnitureService.OfflineRemoveAsset(out returnminutes, out returnSeconds);
			UserDataService.SaveGameTime();

            // On first launch no return popup or return ad is queued.
            if (!isFirstLaunch)
            {
                UIThreadDispatcher.Instance.EnqueueOnMainThread(ShowReturnPopups(returnminutes, returnSeconds, false));
                // The ad is queued after the popup, so the popup runs first on the main thread.
                // For example, 1799 seconds queues only the popup, while 1800 queues both.
                if (returnSeconds >= 1800) //30 minutes
                {
                    UIThreadDispatcher.Instance.EnqueueOnMainThread(ShowReutrnGameAds());
                }
            }

            // This check does not depend on isFirstLaunch, so the mystery panel can appear even on
            // first launch.
            if (GameController.Instance.MysteryService.IsUnlockFirstItem) 
            {
                UIThreadDispatcher.Instance.EnqueueOnMainThread(CheckAndShowMysteryPanel(false));
            }
        }

        if (GameController.Instance.SpecialDealService != null)
        {
            GameController.Instance.SpecialDealService.OnStartSession();
        }

        // Requests a rewarded ad with the same configured id passed for both arguments. The braced
        // block after it resolves the video ad service and resumes it.
        Prime31.AdMob.requestRewardBasedAd(EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId, EvdaFenApplicationDetails.CurrentDetails.AdmobInfo.RewardedAdsId);
        {
            var vungleService = Mvx.Resolve<VungleService>();
            vungleService.OnResume();
        }
    }
    
    #region ShowNagAds
    /// <summary>
    /// The MvxCommand is built on the first get and stored in _ShowNagAdsCommand, so every binding
    /// receives the same instance.
    /// </summary>
    public System.Windows.Input.ICommand ShowNagAdsCommand
    {
        get
        {
            return _ShowNagAdsCommand ?? (_ShowNagAdsCommand = new MvxCommand(ShowNagAds));
        }
    }

    /// <summary>
    /// Shows an interstitial only when an IChartboostService is registered. The nag button is
    /// hidden whether or not an ad was shown.
    /// </summary>
    private void ShowNagAds()
    {
        IChartboostService chartboostService;
        if (Mvx.TryResolve<IChartboostService>(out chartboostService))
        {
            chartboostService.ShowInterstitial("None");
        }

        ShowNagButton = false;
    }
    #endregion

    #region GainKeys

    public System.Windows.Input.ICommand GainKeysCommand
    {
        get
        {
            return _GainKeysCommand ?? (_GainKeysCommand = new MvxCommand(GainKeys));
        }
    }

    /// <summary>
    /// Resets contest keys only for users whose data is flagged as cheating. Otherwise the command
    /// does nothing.
    /// </summary>
    private void GainKeys()
    {
        if (UserDataService.UserData.IsCheating)
        {
            GameController.Instance.ContestService.CheatResetKey();
        }
    }
    #endregion GainKeys

    #region Contest

    public System.Windows.Input.ICommand ContestCommand
    {
        get
        {
            return _ContestCommand ?? (_ContestCommand = new MvxCommand(OnContestButtonClicked));
        }
    }

    /// <summary>
    /// Every press shows the "coming soon" alert. No contest screen is opened.
    /// </summary>
    private void OnContestButtonClicked()
    {
        ShowAlert(AlertFactory.CreateComingSoonAlert(), null, null);
    }

    #endregion

    #region MainMenu Bottom bar

    /// <summary>
    /// CanHide always follows the message. ForceHideSlotBar can only hide the panel: when it is
    /// false, IsShow keeps its current value.
    /// </summary>
    private void UpdateHeaderUI(HeaderUIMessage message)
    {
        SlotPanel.CanHide = message.CanExpandSlotBar;
        if (message.ForceHideSlotBar)
        {
            SlotPanel.IsShow = false;
        }
    }

    #endregion

    #region EtceteraAndroidEvents

    /// <summary>
    /// In the editor with a preset ProductId it jumps straight to that order. The text prompt is
    /// still shown afterward in every case.
    /// </summary>
    private void findItemInOrderPanel()
    {
        if (Application.isEditor && GameController.Instance.ProductId != 0)
        {
            OurMallGame.Services.StateService.Instance.GoToOrderState(GameController.Instance.ProductId, 0, 0);
        }
        EtceteraAndroid.showAlertPrompt("Find the item in order panel", "Enter the product id", "product id", string.Empty, "Find!", "Cancel");
        // The handler parses the entered text as an int and opens that product's order. It then
        // removes itself, so it fires for one prompt only.
        showAlertPromptCb = (str) =>
        {
            OurMallGame.Services.StateService.Instance.GoToOrderState(int.Parse(str), 0, 0);
            EtceteraAndroidManager.promptFinishedWithTextEvent -= showAlertPromptCb;
        };

        // Subscribing after the assignment means the handler's own unsubscribe removes this exact
        // delegate. CheatBuyDeal reuses the same showAlertPromptCb field.
        EtceteraAndroidManager.promptFinishedWithTextEvent += showAlertPromptCb;
    }

    /// <summary>
    /// A CheatUnlockQuestId of zero means no quest, so nothing is added.
    /// </summary>
    private void CheatUnlockQuest()
    {
        //Unlock Quest for cheat
        if (GameController.Instance.CheatUnlockQuestId != 0)
        {
            GameController.Instance.QuestService.AddQuest(GameController.Instance.CheatUnlockQuestId, true, true);
        }
    }

    /// <summary>
    /// Same prompt pattern as findItemInOrderPanel. The editor shortcut uses CheatUnlockDealId, and
    /// the prompt unlocks whichever deal id is typed.
    /// </summary>
    private void CheatBuyDeal()
    {
        if (UnityEngine.Application.isEditor && GameController.Instance.CheatUnlockDealId != 0)
        {
            UserDataService.UnlockSpecialDealContents(GameController.Instance.CheatUnlockDealId);
        }

        EtceteraAndroid.showAlertPrompt("Cheat Buy Deal", "Enter the deal id", "Deal id", "Deal id", "Buy", "Cancel");
        showAlertPromptCb = (str) =>
        {
            UserDataService.UnlockSpecialDealContents(int.Parse(str));
            EtceteraAndroidManager.promptFinishedWithTextEvent -= showAlertPromptCb;
        };

        EtceteraAndroidManager.promptFinishedWithTextEvent += showAlertPromptCb;

    }

    #endregion

    #region Security

    /// <summary>
    /// Returns the empty string for empty input instead of hashing it. Otherwise it hashes the
    /// Encoding.Default bytes and writes each of the 16 digest bytes as two lowercase hex digits,
    /// giving 32 characters. For example, byte 10 becomes "0a".
    /// </summary>
    private static String getMd5Hash(String input)
    {
        if (input == String.Empty)
        {
            return String.Empty;
        }

        MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();

        byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));

        // Create a new Stringbuilder to collect the bytes and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

    private int GetSDKLevel()
    {
        // Reads Build.VERSION.SDK_INT through JNI. The using block disposes the Java class
        // reference once the value is read.
        using (AndroidJavaClass versionClass = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            int sdkInt = versionClass.GetStatic<int>("SDK_INT");
            return sdkInt;
        }
    }

    /// <summary>
    /// Tries sources in order: the telephony device id, then ANDROID_ID (skipped when oldBehavior
    /// is true), then the wlan0 address file. Whatever string remains is hashed with getMd5Hash.
    /// </summary>
    private static string generateDeviceUniqueIdentifier(bool oldBehavior)
    {
        string iden = String.Empty;

        // obtain the system service object.
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaClass contextClass = new AndroidJavaClass("android.content.Context");
        string contextTelephonyService = contextClass.GetStatic<string>("TELEPHONY_SERVICE");
        AndroidJavaObject telephonyManager = currentActivity.Call<AndroidJavaObject>("getSystemService", contextTelephonyService);

        // request the IMEI.
        bool noPermission = false;

        try
        {
            iden = telephonyManager.Call<string>("getDeviceId");
            Debug.Log("try1: " + iden);                      // each call must be wrapped in a try-catch block,
        }
        catch (Exception) // because the getDeviceId method will throw if we don't have the READ_PHONE_STATE permission.
        {
            noPermission = true;
        }

        // A null device id becomes empty, so the equality checks below treat null and empty the
        // same way.
        if (iden == null)
        {
            iden = String.Empty;
        }

        // True when the device id call threw, or when it succeeded but returned nothing.
        if (noPermission || (!noPermission && iden == String.Empty))
        {
            if (noPermission)
                Debug.Log("noPermission");

            if (!noPermission && iden == String.Empty)
                Debug.Log("!noPermission && id == ''");

            // a) if the permission request was denied, attempt to request android_id
            if (!oldBehavior)
            {
                // Reads Settings.Secure.ANDROID_ID through the activity's content resolver. A null
                // result is normalised to empty so the MAC step below still runs.
                AndroidJavaClass androidSecureClass = new AndroidJavaClass("android.provider.Settings$Secure");
                string androidIdPropertyName = androidSecureClass.GetStatic<string>("ANDROID_ID");
                AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
                iden = androidSecureClass.CallStatic<string>("getString", contentResolver, androidIdPropertyName);

                if (iden == null)
                {
                    iden = String.Empty;
                }
            }
        }

        if (iden == String.Empty)
        {
            // b) if fail to acquire that id, attempt to read the MAC address. NOTE: as of Android 6.0 (API Level 23), this will always return MAC 02:00:00:00:00:00 unless the Telephony operations have been detected (in vendor-specific ways). See https://developer.android.com/about/versions/marshmallow/android-6.0-changes.html#behavior-hardware-id
            String AndroidMAC = "00000000000000000000000000000000";

            try
            {
                // If the file cannot be opened or read, the exception is swallowed and AndroidMAC
                // keeps its 32-zero default.
                System.IO.StreamReader stream = new System.IO.StreamReader("/sys/class/net/wlan0/address");
                AndroidMAC = stream.ReadLine();
                stream.Close();
            }
            catch (Exception)
            {
            }

            // Colons are stripped, so a value such as "aa:bb:cc" becomes "aabbcc" before hashing.
            iden = AndroidMAC.Replace(":", string.Empty);
        }

        // The hash is the only form of the identifier that leaves this method.
        return getMd5Hash(iden);
    }

    #endregion

    #region Other

    /// <summary>
    /// Yields the WWW request so a coroutine runner waits for the download to finish. It then logs
    /// either the error or the downloaded file list.
    /// </summary>
    public IEnumerable DownloadModifiedAsset()
    {
        string baseURL = "http://assets.example:10001/Download/omg/bundles/0.0";
        WWW w = new WWW(baseURL + "/filelist.txt");
        yield return w;

        if (w.error != null)
            Debug.Log(w.error);
        else
            Debug.Log(w.text);
    }

    public void OnContestRequirementGoCallback(object obj)
    {
        // Routes by RequirementType. A missing ShortcutCondition makes the whole callback do
        // nothing.
        ContestRequirementGoParameter parameter = (ContestRequirementGoParameter)obj;
        if (parameter != null && parameter.ShortcutCondition != null)
        {
            if (parameter.Requirement.RequirementType == "BoutiqueStockItem")
            {
                bool hasAlerted = false;
                if (parameter.ShortcutCondition.Label == "SpecificItem")
                {
                    // Uses IntValue when it is positive and IntValueOr otherwise. For example,
                    // IntValue 0 with IntValueOr 42 gives 42, while IntValue 7 gives 7.
                    int productItemId = parameter.ShortcutCondition.IntValue <= 0 ? parameter.ShortcutCondition.IntValueOr : parameter.ShortcutCondition.IntValue;
                    Product product = GameController.Instance.UserDataService.GetProductByItemId(productItemId);
                    // The hidden-item popup appears only for a product that is hidden and not yet
                    // unlocked by the user.
                    if (product != null && product.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(product))
                    {
                        hasAlerted = true;
                        GameController.Instance.ShowPopupWhenItemIsHidden(product, true);
                    }
                }
                else if (parameter.ShortcutCondition.Label == "Brand")
                {
                    int brandId = parameter.ShortcutCondition.IntValue <= 0 ? parameter.ShortcutCondition.IntValueOr :  parameter.ShortcutCondition.IntValue;
                    Brand brand = UserDataService.GetBrand(brandId);
                    if (brand != null)
                    {
                        // The VIP popup appears when the brand's display name contains "vip" in
                        // any letter case and the user's VIP level is 0.
                        if (brand.DisplayName.ToLower().Contains("vip") && UserDataService.CurrentVIPLevelConfig.VipLevel == 0)
                        {
                            hasAlerted = true;
                            GameController.Instance.ShowPopupWhenNoItemInVIP();
                        }                       
                    }
                }

                // When no popup was shown, the request is handed to the order view model with the
                // original object.
                if (!hasAlerted)
                {
                    GameController.Instance.MainMenuViewModel.OrderViewModel.OnContestRequirementGoCallback(obj);
                }                
            }
            else if (parameter.Requirement.RequirementType == "BoutiqueMannequin" || parameter.Requirement.RequirementType == "BoutiqueDressStaff")
            {
                // Mannequin and staff dressing requirements just return to the normal state.
                StateService.Instance.GoToNormalState(null);
            }
            else if(parameter.Requirement.RequirementType == "BoutiqueFurniture")
            {
                // Furniture, wallpaper and floor tile use the same positive-id rule and
                // hidden-and-locked test, each with its own popup.
                bool hasAlerted = false;
                if (parameter.ShortcutCondition.Label == "Furniture")
                {
                    int furnitureId = parameter.ShortcutCondition.IntValue <= 0 ? parameter.ShortcutCondition.IntValueOr : parameter.ShortcutCondition.IntValue;                    
                    Furniture furniture = GameController.Instance.UserDataService.GetFurniture(furnitureId);
                    if (furniture != null && furniture.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(furniture))
                    {
                        hasAlerted = true;
                        GameController.Instance.ShowPopupWhenFurnitureIsHidden(furniture, true);
                    }
                }
                else if (parameter.ShortcutCondition.Label == "Wallpaper")
                {
                    int wallpaperId = parameter.ShortcutCondition.IntValue <= 0 ? parameter.ShortcutCondition.IntValueOr : parameter.ShortcutCondition.IntValue;
                    Wallpaper wallpaper = GameController.Instance.UserDataService.GetWallpaper(wallpaperId);
                    if (wallpaper != null && wallpaper.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(wallpaper))
                    {
                        hasAlerted = true;
                        GameController.Instance.ShowPopupWhenWallpaperIsHidden(wallpaper, true);
                    }
                }
                else if (parameter.ShortcutCondition.Label == "FloorTile")
                {
                    int floorId = parameter.ShortcutCondition.IntValue <= 0 ? parameter.ShortcutCondition.IntValueOr : parameter.ShortcutCondition.IntValue;
                    FloorTile floorTile = GameController.Instance.UserDataService.GetFloorTile(floorId);
                    if (floorTile != null && floorTile.IsHidden && !GameController.Instance.UserDataService.HasUserUnlockItem(floorTile))
                    {
                        hasAlerted = true;
                        GameController.Instance.ShowPopupWhenFloorTileIsHidden(floorTile, true);
                    }
                }

                if (!hasAlerted)
                {
                    // When no popup was shown, the decorate view model handles the request.
                    DecorateViewModel.OnContestRequirementGoCallback(obj);
                }
            }
            else
            {
                // Every other requirement type also goes to the decorate view model.
                DecorateViewModel.OnContestRequirementGoCallback(obj);
            }
        }
    }

    private bool CreateGUIButton(string text)
    {
        // Draws an immediate-mode button 50 pixels high. It returns true only on the frame it is
        // clicked.
        return GUILayout.Button(text, new GUILayoutOption[] { GUILayout.Height(50) });
    }

    /// <summary>
    /// Finds the user contest by the parsed _ContestId. If none exists, it creates and persists a
    /// placeholder record with fixed path, server id, timestamp and unrewarded state.
    /// </summary>
    private UserContest GetFakeContest()
    {

        var userContest = GameController.Instance.ContestService.GetUserContest(int.Parse(_ContestId));
        if (userContest == null)
        {
            userContest = new UserContest();
            userContest.ContestId = _ContestId.ParseInt(0);
            userContest.SubmittedPath = "http://data.example/images/galleries/7719/fake01-20141017333705.jpg";
            userContest.ServerRecordId = -1000;
            userContest.UserLastUpdate = 1487844929;
            userContest.Rewarded = 0;

            userContest.Create();
        }

        // Ranking and player count come from the string fields and fall back to 0. Meta falls back
        // to the current dressing meta when _ContestMeta is null or empty.
        userContest.Ranking = _Rank.ParseInt(0);
        userContest.TotalUser = _TotalPlayers.ParseInt(0);
        userContest.Meta = !string.IsNullOrEmpty(_ContestMeta) ? _ContestMeta : GameController.Instance.ContestService.GetCurrentDressingMeta();
        userContest.Save();

        // The contest is added to the dictionary only when its id is absent. An existing entry is
        // left in place.
        if (!GameController.Instance.ContestService.UserContestDictionary.ContainsKey(userContest.ContestId))
        {
            GameController.Instance.ContestService.UserContestDictionary[userContest.ContestId] = userContest;
        }
        return userContest;
    }
    #endregion
}
