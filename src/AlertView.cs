using Cirrious.MvvmCross.Plugins.UserInteraction;
using UnityEngine;

/// <summary>
/// The popup an alert is shown in; closing it without pressing a button counts as cancel.
/// </summary>
public class AlertView : MonoBehaviour, IMvxAlertView
{
	public Alert Alert { get; set; }

	public void DoClose()
	{
		if (Alert != null)
			Alert.Cancel();
	}
}
