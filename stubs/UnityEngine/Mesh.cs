// Stand-in for the Unity engine (UnityEngine.Mesh): vertex, triangle and texture-coordinate data
// held as given; nothing uploads or draws it.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Mesh()
		{
			name = string.Empty;
			vertices = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
		}

		public Vector3[] vertices { get; set; }
		public int[] triangles { get; set; }
		public Vector2[] uv { get; set; }
	}
}
