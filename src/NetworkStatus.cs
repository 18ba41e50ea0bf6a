using UnityEngine;

/// <summary>
/// Whether the device has a network connection.
/// </summary>
public static class NetworkStatus
{
	public static bool HaveNetwork
	{
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}
}
