// Stand-in for the Unity engine (UnityEngine.Collider): the shape that touches and hits reach; here
// it holds whether it is enabled.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}
}
