// Stand-in for the Unity engine (UnityEngine.LayerMask): layer names to numbers. The engine's
// built-in layers are known; a project's own layers are not set up here, so their names give -1,
// as in a project without them.
namespace UnityEngine
{
	public struct LayerMask
	{
		public static int NameToLayer(string layerName)
		{
			switch (layerName)
			{
				case "Default": return 0;
				case "TransparentFX": return 1;
				case "Ignore Raycast": return 2;
				case "Water": return 4;
				case "UI": return 5;
				default: return -1;
			}
		}
	}
}
