/*
 * Builds the game's alert dialogs and keeps no state of its own. Each public method fills in a
 * fixed or formatted title and message and hands them to Create, which is the only place an Alert
 * is constructed. Callers then show the result, so this code decides only the texts and whether a
 * cancel button exists. Error codes go into the message as given, so an empty or null code still
 * leaves "(Error )" in place everywhere except the network-problem alert.
 */
using System;
using Cirrious.MvvmCross.Plugins.UserInteraction;

/// <summary>
/// The game's alerts: title, message and buttons. Alerts that offer to go somewhere have a cancel
/// button; the rest only acknowledge.
/// </summary>
public static class AlertFactory
{
	/// <summary>
	/// Button text of every alert that only acknowledges; the retry, restore and go alerts supply
	/// their own label.
	/// </summary>
	private const string OK = "Okay";
	/// <summary>
	/// The only cancel label; Create puts it on each alert that asks for a cancel button.
	/// </summary>
	private const string CANCEL = "Cancel";

	/// <summary>
	/// Every alert is built here; with hasCancelButton false the cancel text stays null, so the
	/// alert carries no cancel label.
	/// </summary>
	public static Alert Create(string title, string message, bool hasCancelButton, string okButtonText)
	{
		return new Alert
		{
			Title = title,
			Message = message,
			OkButtonText = okButtonText,
			CancelButtonText = hasCancelButton ? CANCEL : null,
		};
	}

	public static Alert CreateCustomAlert(string title, string message)
	{
		return Create(title, message, false, OK);
	}

	/// <summary>
	/// Retry is only the OK button's label; what happens after it is pressed is up to the caller.
	/// </summary>
	public static Alert CreateConnectionFailedAlert(string errorCode)
	{
		return Create("Connection Failed", string.Format("Please check your internet connection and try again. (Error {0})", errorCode), false, "Retry");
	}

	public static Alert CreateNotEnoughDiskSpaceAlert(string errorCode, long requiredSpace)
	{
		// Bytes become megabytes with one decimal, so 5,242,880 gives 5.0 and 1,572,864 gives 1.5;
		// float division keeps the fraction that integer division would drop.
		return Create("Not Enough Space", string.Format("{0:0.0} MB of free space is needed. Please free some space and try again. (Error {1})", requiredSpace / (1024f * 1024f), errorCode), false, "Retry");
	}

	public static Alert CreateUnknownFailedAlert(string errorCode)
	{
		return Create("Something Went Wrong", string.Format("Please try again later. (Error {0})", errorCode), false, OK);
	}

	public static Alert CreateRetryAlert(string errorCode)
	{
		return Create("Please Try Again", string.Format("The update could not finish. (Error {0})", errorCode), false, "Retry");
	}

	public static Alert CreateNetworkProblemAlert(string errorCode = "")
	{
		// The error suffix is added only for a non-empty code, so the default call shows the bare
		// message.
		var message = "Please check your internet connection.";
		if (!string.IsNullOrEmpty(errorCode))
			message += string.Format(" (Error {0})", errorCode);
		return Create("Network Problem", message, false, OK);
	}

	public static Alert CreateCloudBackupConfrimAlert(int cloudLevel, int localLevel, DateTime backupTime)
	{
		// Argument order differs from text order: {0} is the cloud level, {1} the backup time and
		// {2} the local level; the time is printed as passed, with no time-zone change.
		return Create("Restore Saved Game?", string.Format("A backup at level {0} from {1:yyyy-MM-dd HH:mm} was found. This device is at level {2}. Restore the backup?", cloudLevel, backupTime, localLevel), true, "Restore");
	}

	public static Alert CreateComingSoonAlert()
	{
		return Create("Coming Soon", "This feature is coming soon!", false, OK);
	}

	public static Alert CreateCheatRestrictionAlert()
	{
		return Create("Not Available", "Contests are not available on this account.", false, OK);
	}

	public static Alert CreateCrossPromoteResetedAlert()
	{
		return Create("Cross Promotion", "The cross promotion has been reset.", false, OK);
	}

	public static Alert CreateSorryResetAlert()
	{
		return Create("Sorry!", "Your game needs to be reset.", false, OK);
	}

	public static Alert CreateNoFreeSlotsAlert()
	{
		return Create("No Free Slots", "All your order slots are busy.", false, OK);
	}

	public static Alert CreateVedioAdsNotReadyAlert()
	{
		return Create("Video Not Ready", "No video is available right now. Please try again later.", false, OK);
	}

	public static Alert CreateStaffCannotReachCharacterAlert()
	{
		return Create("Oops!", "Your staff cannot reach this shopper.", false, OK);
	}

	public static Alert CreateNoVipShopItemsAlert()
	{
		return Create("VIP Shop", "There are no VIP items in this category yet.", false, OK);
	}

	public static Alert CreateNUXItemNotselectedAlert()
	{
		return Create("Pick an Item", "Tap an item to try it on first.", false, OK);
	}

	public static Alert CreateLockedByQuestPopup(string questTitle)
	{
		return Create("Locked", string.Format("Finish the quest \"{0}\" to unlock this item.", questTitle), false, OK);
	}

	public static Alert CreatSpecialDealNotAvailableAlert()
	{
		return Create("Deal Not Available", "This special deal is not available any more.", false, OK);
	}

	/// <summary>
	/// Hours come from TotalHours truncated and minutes from the Minutes part, so 1 day 2 h 30 m
	/// reads "26h 30m".
	/// </summary>
	public static Alert CreateContestSubmitedAlert(TimeSpan enterRemainingTime, int votingHours)
	{
		return Create("Submitted!", string.Format("Your look is entered. Entries close in {0}h {1}m, then voting runs for {2} hours.", (int)enterRemainingTime.TotalHours, enterRemainingTime.Minutes, votingHours), false, OK);
	}

	public static Alert CreateBoutiqueSnapshotSavedAlert()
	{
		return Create("Saved!", "Your boutique snapshot was saved to the gallery.", false, OK);
	}

	/// <summary>
	/// Alerts that point to a deal or collection carry Cancel and a Go button; the Popup variants
	/// give the same news without offering to go.
	/// </summary>
	public static Alert CreateRewardDealItemLockedAlert(string itemName, string dealName)
	{
		return Create("Locked", string.Format("{0} is a reward of {1}. See the deal?", itemName, dealName), true, "Go");
	}

	public static Alert CreateCollectionRewardLockedAlert(string itemName, string setName)
	{
		return Create("Locked", string.Format("{0} is the reward for completing the {1} collection. See the collection?", itemName, setName), true, "Go");
	}

	public static Alert CreateCollectionItemLockedAlert(string itemName, string setName)
	{
		return Create("Locked", string.Format("{0} is part of the {1} collection. See the collection?", itemName, setName), true, "Go");
	}

	public static Alert CreateCollectionItemLockedPopup(string itemName, string setName)
	{
		return Create("Locked", string.Format("{0} is part of the {1} collection.", itemName, setName), false, OK);
	}

	public static Alert CreateBundleItemLockedAlert(string itemName, string dealName)
	{
		return Create("Locked", string.Format("{0} comes with the {1} deal. See the deal?", itemName, dealName), true, "Go");
	}

	public static Alert CreateBundleDealItemLockedPopup(string itemName, string dealName)
	{
		return Create("Locked", string.Format("{0} comes with the {1} deal.", itemName, dealName), false, OK);
	}

	/// <summary>
	/// The VIP lock only informs: there is no cancel button, just OK to acknowledge.
	/// </summary>
	public static Alert CreateVIPItemLockedAlert(string itemName, string bundleName, int vipLevel)
	{
		return Create("VIP Item", string.Format("{0} is part of {1}, unlocked at VIP level {2}.", itemName, bundleName, vipLevel), false, OK);
	}

	public static Alert CreateVIP0Alert()
	{
		return Create("VIP", "Make any purchase to become a VIP and unlock exclusive items.", false, OK);
	}
}
