// Stand-in for the Unity engine (UnityEngine.Camera, CameraClearFlags): a camera holds its values
// (projection, clipping, clear settings, culling mask, depth); nothing renders. allCameras lists
// the enabled cameras of active objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2
	}

	public class Camera : Behaviour
	{
		private static readonly List<Camera> cameras = new List<Camera>();

		public Camera()
		{
			lock (cameras)
				cameras.Add(this);
		}

		public float depth { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

		public static Camera[] allCameras
		{
			get
			{
				lock (cameras)
				{
					cameras.RemoveAll(x => x == null);
					return cameras.Where(x => x.isActiveAndEnabled).ToArray();
				}
			}
		}
	}
}
