/*
 * Holds the text keys under which settings are saved and read back. Each constant's value is the
 * same text as its name, so code and stored data match only by exact string.
 */
namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Keys of the saved settings (the user_config table and the preferences).
	/// </summary>
	public static class UserConfigKey
	{
		/// <summary>
		/// A setting is found by this exact text. Changing a value, even its letter case, leaves
		/// anything saved under the old text unreachable. Renaming only the constant changes
		/// nothing stored.
		/// </summary>
		public const string AssetIconLabel = "AssetIconLabel";
		public const string CheatGemSessionCount = "CheatGemSessionCount";
		public const string Clear2018Xmas = "Clear2018Xmas";
		public const string CustomerSpawnLimit = "CustomerSpawnLimit";
		public const string Enable2018Xmas = "Enable2018Xmas";
		public const string FurnitureDownloadPath = "FurnitureDownloadPath";
		public const string IsWaitingToShowDailyDressupPanelForToday = "IsWaitingToShowDailyDressupPanelForToday";
		public const string IsWaitingToShowDailyPanelForToday = "IsWaitingToShowDailyPanelForToday";
		public const string LastSaleItemAutoPopupDate = "LastSaleItemAutoPopupDate";
		public const string LastSaleItemDate = "LastSaleItemDate";
		public const string LastSaleItemList = "LastSaleItemList";
		public const string SoldOutBoosterTime = "SoldOutBoosterTime";
		public const string SpawnCustomerExtraTimer = "SpawnCustomerExtraTimer";
		public const string TextureQualityControl = "TextureQualityControl";
		public const string TipsBoosterTime = "TipsBoosterTime";
		public const string UnuseSoldOutBoosterTime = "UnuseSoldOutBoosterTime";
		public const string VIPContentLevel = "VIPContentLevel";
		/// <summary>
		/// The lower-case and underscore spellings from here down are the stored text itself and
		/// must stay exactly as written.
		/// </summary>
		public const string facebookId = "facebookId";
		public const string first_install_version = "first_install_version";
		public const string makeup_upgrade_2_46 = "makeup_upgrade_2_46";
		public const string unlock_owned_floortile_2_32 = "unlock_owned_floortile_2_32";
		public const string unlock_owned_wallpaper_2_32 = "unlock_owned_wallpaper_2_32";
		public const string user_boutique_offline = "user_boutique_offline";
	}
}
