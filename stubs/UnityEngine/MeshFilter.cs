// Stand-in for the Unity engine (UnityEngine.MeshFilter): hands a mesh to the MeshRenderer beside it.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}
}
