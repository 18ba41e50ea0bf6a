// Stand-in for the Unity engine (UnityEngine.SkinnedMeshRenderer): a mesh bound to bone transforms.
// BakeMesh writes the mesh as the bones hold it into another mesh; with nothing drawn, the
// stand-in skins no vertices, so the baked mesh holds the shared mesh's data.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }

		public void BakeMesh(Mesh mesh)
		{
			mesh.vertices = (Vector3[])sharedMesh.vertices.Clone();
			mesh.triangles = (int[])sharedMesh.triangles.Clone();
			mesh.uv = (Vector2[])sharedMesh.uv.Clone();
		}
	}
}
