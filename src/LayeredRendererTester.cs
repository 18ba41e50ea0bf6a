/*
 * Renders the textures in TextureLayers into one texture through the TattooRenderer on the object
 * tagged "TattooRenderer", and keeps that texture in Result. The renderer calls run in a fixed
 * order: material reset, render-target quality and temporary format, ping-pong flag,
 * PreRenderSetup, one RenderLayer per layer, then cloning the output and PostRenderTeardown.
 * RefreshAvatarMaterials re-renders every MaterialComponent under the "CharacterRoot" object.
 */
using UnityEngine;
using System.Diagnostics;

public class LayeredRendererTester : MonoBehaviour {

	public Texture2D[] TextureLayers;
	public Texture2D Result;
	public bool PingPongMode;

	void Start () {
	}

	void Update () {
	}

	[ContextMenu("TestLayered Rendering")]
	public void TestTattoRendering()
	{
		TestLayeredRendering(PingPongMode, true);
	}

	public void TestLayeredRendering(bool PingPong = false, bool logTiming = false)
	{
		GameObject GO = null;
		TattooRenderer TR = null;
		LayerRenderer LR = null;

		Stopwatch sw = new Stopwatch();
		sw.Start();
		// Find TattoRenderer holder
		if(GO == null)
		{
			GO = GameObject.FindGameObjectWithTag("TattooRenderer");
		}

		if(GO != null)
		{
			if(TR == null)
			{
				TR = GO.GetComponent<TattooRenderer>();
			}
			if(LR == null)
			{
				LR = GO.GetComponent<LayerRenderer>();
			}

			TR.ResetRendererMaterial();
		} 

		ShaderBinaryBlend.Quality Q = ShaderBinaryBlend.Quality.R512;
		ShaderBinaryBlend.Colorbits CB = ShaderBinaryBlend.Colorbits.ARGB;
		TR.SetRTQuality(Q, CB);
		TR.SetTempTexFormat(TextureFormat.RGB24);
		TR.UsePingPong = PingPong;
		TR.PreRenderSetup();
		
		for (int i = 0; i < TextureLayers.Length; i++) 
		{
			if(TextureLayers[i] != null)
			{
				// Each layer uses default properties (white, unit tiling, no offset or rotation),
				// so only the texture varies.
				LayerProperties LPS = new LayerProperties();
				LPS.Texture = TextureLayers[i];
				TR.RenderLayer(LPS);
			}
		}

		Texture2D RenderedTex = null;
		// Start holds the time spent on setup and layer rendering, and End - Start holds the time
		// for cloning and teardown. Both are logged.
		long Start = sw.ElapsedMilliseconds;
		RenderedTex = TR.GetClonedTexture();
		TR.PostRenderTeardown();
		long End = sw.ElapsedMilliseconds;

		sw.Stop();

		if(Result != null)
		{
			// Frees the texture from the previous run before Result points to the new clone.
			DestroyImmediate(Result);
		}
		Result = RenderedTex;
		if(logTiming) UnityEngine.Debug.Log("Tattoo rendering:" + PingPong + ":" + Start + ":" + (End - Start));
	}

	[ContextMenu("RefreshAvatarMaterials")]
	public void RefreshAvatarMaterials()
	{
		GameObject Avatar = GameObject.FindGameObjectWithTag("CharacterRoot");
		if(Avatar != null)
		{
			// Passing true also collects MaterialComponents on inactive children.
			MaterialComponent[] _MCSet = Avatar.GetComponentsInChildren<MaterialComponent>(true);
			for (int i = 0; i < _MCSet.Length; i++) 
			{
				_MCSet[i].RenderMaterial();
			}
		}
	}


}
