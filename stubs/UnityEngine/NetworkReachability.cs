// Stand-in for the Unity engine (UnityEngine.NetworkReachability): how the device reaches the
// network, as Application.internetReachability reports it.
namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}
}
