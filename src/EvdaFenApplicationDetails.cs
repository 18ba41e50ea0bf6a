using EvdaFen;

/// <summary>
/// The game's application details: its folder and version, with the ad networks' ids the game
/// uses (AdColony's rewarded-video zone, AdMob's rewarded ad unit).
/// </summary>
public class EvdaFenApplicationDetails : ApplicationDetails
{
	public class AdColonyDetails
	{
		public string AppId;
		public string V4VCGemsZoneId;
	}

	public class AdmobDetails
	{
		public string RewardedAdsId;
	}

	public EvdaFenApplicationDetails(string folderName, string applicationVersion)
		: base(folderName, applicationVersion)
	{
		AdColonyInfo = new AdColonyDetails { AppId = "app_ourmallgame", V4VCGemsZoneId = "vz_gems" };
		AdmobInfo = new AdmobDetails { RewardedAdsId = "rewarded_gems" };
	}

	public AdColonyDetails AdColonyInfo { get; private set; }
	public AdmobDetails AdmobInfo { get; private set; }

	/// <summary>
	/// The details the start set; plain details (folder and version only) are taken over as the
	/// game's.
	/// </summary>
	public static new EvdaFenApplicationDetails CurrentDetails
	{
		get
		{
			ApplicationDetails current = ApplicationDetails.CurrentDetails;
			if (current != null && !(current is EvdaFenApplicationDetails))
				ApplicationDetails.CurrentDetails = new EvdaFenApplicationDetails(current.FolderName, current.ApplicationVersion);
			return ApplicationDetails.CurrentDetails as EvdaFenApplicationDetails;
		}
	}
}
