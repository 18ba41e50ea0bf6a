// The game's scene as the engine loads it: the GameController object and the scene objects its
// fields point at (sound, the avatar assets, the close-up, orthographic, snapshot and dialog
// cameras, the snow), the avatar assets' spawn pools and the world overlay camera, as a scene file
// would hold them.
using OurMallGame.Services;
using UnityEngine;

public static class Scene
{
	/// <summary>Creates the scene's objects; the GameController starts the game when the scene starts.</summary>
	public static GameController Create()
	{
		// The game is built for Google Play: the bundle service names its files after that build.
		EvdaFen.BuildPlatform.Target = EvdaFen.BuildPlatform.Platform.ggl;
		var root = new GameObject("GameController");
		var controller = root.AddComponent<GameController>();
		root.AddComponent<MainThreadCaller>();
		controller.SoundService = Add<SoundService>(root, "SoundService");
		controller.AssetEfaService = Add<AssetEfaService>(root, "AssetEfaService");
		foreach (string pool in new[] { "SpawnPool (Asset)", "SpawnPool (Asset Boutique)", "SpawnPool (Baked)", "SpawnPool (Baked CloseUp)" })
			Add<PathologicalGames.SpawnPool>(root, pool);
		controller.CloseUpCameraService = Add<CloseUpCameraService>(root, "CloseUpCamera", typeof(Camera));
		controller.OrthographicCameraSetup = Add<OrthographicCameraSetup>(root, "OrthographicCamera", typeof(Camera));
		controller.ScreenCapturer = Add<ScreenCapturer>(root, "SnapshotCamera", typeof(Camera));
		controller.OthographicScreenCapturer = Add<OthographicScreenCapturer>(root, "OrthographicSnapshotCamera", typeof(Camera));
		controller.DialogCamera = Add<Camera>(root, "DialogCamera");
		controller.SnowEffect = Add<Transform>(root, "SnowEffect");
		// The camera of the world-space UI over the boutique, found by its tag.
		Add<Camera>(root, "WorldOverlayCamera").gameObject.tag = "WorldOverlayCamera";
		return controller;
	}

	private static T Add<T>(GameObject parent, string name, params System.Type[] others) where T : Component
	{
		var child = new GameObject(name, others);
		child.transform.SetParent(parent.transform, false);
		return child.GetComponent<T>() ?? child.AddComponent<T>();
	}
}
