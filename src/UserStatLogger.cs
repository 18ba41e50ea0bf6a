/*
 * Keeps the player's counters in the preferences together with three stopwatches that time the
 * current session. Each int property reads and writes through GetInt and SetInt. Those take the
 * key from the calling property's name via CallerMemberName, so renaming a property moves its
 * value to a new key and the old count is lost. Every write saves the preferences at once.
 * TotalSessionTimeRunTime combines the stored total with the running SessionTime stopwatch.
 */
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using EvdaFen.IO;

/// <summary>
/// The player's statistics. The counters are kept in the preferences under "user_stat_" and
/// their name, so they last between launches; the stopwatches time this session.
/// </summary>
public class UserStatLogger
{
	const string KeyPrefix = "user_stat_";

	public Stopwatch SessionTime = new Stopwatch();
	public Stopwatch LoadingTime = new Stopwatch();
	public Stopwatch DownloadingBundleTime = new Stopwatch();

	/// <summary>
	/// A call from the SessionNumber getter reads the key "user_stat_SessionNumber"; a key never
	/// written reads as 0.
	/// </summary>
	static int GetInt([CallerMemberName] string name = null)
	{
		return Preferences.Instance.GetInt(KeyPrefix + name, 0);
	}

	/// <summary>
	/// The value comes first so the name can stay optional; each write saves immediately, so an
	/// increment costs one read and one save.
	/// </summary>
	static void SetInt(int value, [CallerMemberName] string name = null)
	{
		Preferences.Instance.SetInt(KeyPrefix + name, value);
		Preferences.Instance.Save();
	}

	public int SessionNumber { get { return GetInt(); } set { SetInt(value); } }
	public int DaysPlayed { get { return GetInt(); } set { SetInt(value); } }
	public int CurrentBundleLevel { get { return GetInt(); } set { SetInt(value); } }
	public int TotalOrderCount { get { return GetInt(); } set { SetInt(value); } }
	public int TotalProfitCoins { get { return GetInt(); } set { SetInt(value); } }
	public int TotalProfitGem { get { return GetInt(); } set { SetInt(value); } }
	public int TotalItemsDesigned { get { return GetInt(); } set { SetInt(value); } }
	public int TotalRackTablesCapacity { get { return GetInt(); } set { SetInt(value); } }
	public int TotalBoughtSlot { get { return GetInt(); } set { SetInt(value); } }
	public int SlotsBoutique1 { get { return GetInt(); } set { SetInt(value); } }
	public int SlotsBoutique2 { get { return GetInt(); } set { SetInt(value); } }
	public int SlotsBoutique3 { get { return GetInt(); } set { SetInt(value); } }
	public int SlotsBoutique4 { get { return GetInt(); } set { SetInt(value); } }
	public int SlotsBoutique5 { get { return GetInt(); } set { SetInt(value); } }
	public int SlotsBoutique6 { get { return GetInt(); } set { SetInt(value); } }
	public int TotalDressupPreview { get { return GetInt(); } set { SetInt(value); } }
	public int TotalStaffDressup { get { return GetInt(); } set { SetInt(value); } }
	public int TotalYoufDressup { get { return GetInt(); } set { SetInt(value); } }
	public int TotalOtherStaffDressup { get { return GetInt(); } set { SetInt(value); } }
	public int TotalMannequinfDressup { get { return GetInt(); } set { SetInt(value); } }
	public int TotalDiskFullPopups { get { return GetInt(); } set { SetInt(value); } }

	/// <summary>
	/// Seconds played in the sessions before this one.
	/// </summary>
	public int TotalSessionTime { get { return GetInt(); } set { SetInt(value); } }

	/// <summary>
	/// Seconds played in all sessions, this one included.
	/// </summary>
	public int TotalSessionTimeRunTime
	{
		// The cast truncates, so a stored 3600 with 90.7 seconds elapsed gives 3690. A new
		// Stopwatch starts stopped, so this equals the stored total until SessionTime is started.
		get { return TotalSessionTime + (int)SessionTime.Elapsed.TotalSeconds; }
	}

	/// <summary>
	/// The last day played, as "M_d_yyyy".
	/// </summary>
	public string LastPlayDate
	{
		// Spelled-out keys here, since the helpers handle only ints.
		get { return Preferences.Instance.GetString(KeyPrefix + "LastPlayDate", string.Empty); }
		set
		{
			Preferences.Instance.SetString(KeyPrefix + "LastPlayDate", value);
			Preferences.Instance.Save();
		}
	}

	public bool IsCheatMode
	{
		get { return Preferences.Instance.GetBool(KeyPrefix + "IsCheatMode"); }
		set
		{
			Preferences.Instance.SetBool(KeyPrefix + "IsCheatMode", value);
			Preferences.Instance.Save();
		}
	}

	/// <summary>
	/// Bundle tags whose download has started.
	/// </summary>
	public ArrayList DownloadingBundles
	{
		// An empty list is passed as the default for a missing key; to keep a change, assign the
		// list back through the setter, which saves.
		get { return Preferences.Instance.GetArrayList(KeyPrefix + "DownloadingBundles", new ArrayList()); }
		set
		{
			Preferences.Instance.SetArrayList(KeyPrefix + "DownloadingBundles", value);
			Preferences.Instance.Save();
		}
	}
}
