// Stand-in for the Unity engine (UnityEngine.Rendering.GraphicsDeviceType): the graphics APIs;
// with nothing drawing, the device has none (Null).
namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType
	{
		Null = 4
	}
}
