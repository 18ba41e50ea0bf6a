using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen;
using EvdaFen.Data;
using EvdaFen.IO;
using EvdaFen.Services.Adcolony;
using EvdaFen.Services.Chartboost;
using EvdaFen.Services.Iap;
using EvdaFen.Services.Polljoy;
using EvdaFen.Services.SaveToGallery;
using OurMallGame.Services;
using UnityEngine;

/// <summary>
/// The app's start on the MvvmCross side, run by GameController when the scene starts: the app's
/// folders, preferences and store, the services the view models resolve from the container, then
/// StartViewModel with its loading view.
/// </summary>
public static class Setup
{
	public static void Start()
	{
		StoragePath.Instantiate(ApplicationDetails.CurrentDetails);
		Preferences.Instantiate(StoragePath.Instance, ApplicationDetails.CurrentDetails);
		IapService.Instantiate();

		Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
		Mvx.RegisterSingleton<IMvxUserInteraction>(new MvxUserInteraction());
		var statisticsService = new StatisticsService();
		Mvx.RegisterSingleton<StatisticsService>(statisticsService);
		Mvx.RegisterSingleton<IChartboostService>(new ChartboostService());
		Mvx.RegisterSingleton<IAdColonyService>(new AdColonyService());
		Mvx.RegisterSingleton<VungleService>(new VungleService());
		Mvx.RegisterSingleton<IPolljoyService>(new PolljoyService());
		Mvx.RegisterSingleton<ISaveToGalleryService>(new SaveToGalleryService());
		Mvx.RegisterSingleton<OmgCrossPromoService>(new OmgCrossPromoService());
		Mvx.RegisterSingleton<OmgIapService>(new OmgIapService());

		var bundleUpdateService = new OmgBundleUpdateService();
		Mvx.RegisterSingleton<OmgBundleUpdateService>(bundleUpdateService);
		bundleUpdateService.Init();
		bundleUpdateService.SetLogEvent(statisticsService);

		Debug.Log("Setup: services registered, showing the start");
		var viewDispatcher = new MvxViewDispatcher();
		Mvx.RegisterSingleton<IMvxViewDispatcher>(viewDispatcher);
		viewDispatcher.ShowViewModel(new MvxViewModelRequest(typeof(StartViewModel)));
		var loadingView = new GameObject("StartView").AddComponent<StartView>();
		foreach (IMvxViewModel shown in viewDispatcher.ShownViewModels)
		{
			if (shown is StartViewModel)
			{
				loadingView.ViewModel = (StartViewModel)shown;
			}
		}
	}

	/// <summary>
	/// The social servers (Facebook, club chat) sign the player in here; with the social feature
	/// off or under maintenance they stay away.
	/// </summary>
	public static void RegisterSocialMediaService()
	{
		GameController controller = GameController.Instance;
		bool enabled = controller != null && controller.IsSocialFeatureEnabled && !controller.IsMaintain;
		Debug.Log(string.Format("Setup: social media services {0} (chat connected: {1}, club: {2})",
			enabled ? "enabled" : "off", ChatService.IsConnected, ClubService.ClubStatus));
	}

	/// <summary>
	/// Copies the settings older versions kept in the preferences into the save's user_config
	/// table. With force, the database is opened for it when it is closed, and closed again after.
	/// </summary>
	public static void TransferPlayerPreferences(bool force)
	{
		DatabaseManager databaseManager;
		if (!Mvx.TryResolve(out databaseManager) || (!databaseManager.IsConnected && !force))
		{
			return;
		}
		bool wasConnected = databaseManager.IsConnected;
		if (!wasConnected)
		{
			databaseManager.Connect();
		}
		databaseManager.TransferPlayerPreference(databaseManager.Connection);
		if (!wasConnected)
		{
			databaseManager.Disconnect();
		}
	}
}
