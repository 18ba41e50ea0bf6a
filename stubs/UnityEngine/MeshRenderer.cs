// Stand-in for the Unity engine (UnityEngine.MeshRenderer): renders the MeshFilter's mesh; here it
// only holds its materials.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
