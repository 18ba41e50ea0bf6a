/*
 * Builds scene objects in code and checks the material helpers by reading back what actually
 * reached the renderer. The constructor wires up one Item object: a renderer, a
 * MaterialPropertyBlockSetter that lists it, and a MaterialChanger that writes through that
 * setter. Applied copies the renderer's current property block, so assertions see the applied
 * values and not only the changer's own state. The layered-rendering tests build objects tagged
 * TattooRenderer and CharacterRoot in the same way.
 */
using EvdaFen.Efa;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class MaterialTests : TestScene
	{
		private readonly Renderer renderer;
		private readonly MaterialChanger changer;

		public MaterialTests()
		{
			var item = new GameObject("Item");
			renderer = item.AddComponent<Renderer>();
			var setter = item.AddComponent<MaterialPropertyBlockSetter>();
			setter.Renderers.Add(renderer);
			changer = item.AddComponent<MaterialChanger>();
			changer.MaterialPropertyBlockSetter = setter;
		}

		/// <summary>
		/// Fills a new block from the renderer, so every call shows what the setter has applied so
		/// far.
		/// </summary>
		private MaterialPropertyBlock Applied()
		{
			var block = new MaterialPropertyBlock();
			renderer.GetPropertyBlock(block);
			return block;
		}

		[Fact]
		public void TheChangerSetsTextureFlipOffsetAndColourOnItsRenderers()
		{
			var texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
			changer.TextureToUse = texture;
			changer.UseTexture();
			Assert.Same(texture, Applied().GetTexture("_MainTex"));

			changer.FlipTexture();
			Assert.True(changer.IsTextureFlipped());
			// A flip negates the horizontal tiling and moves the horizontal offset to 1, which
			// mirrors the texture within its 0..1 range. Flipping again restores (1, 1, 0, 0).
			Assert.Equal(new Vector4(-1, 1, 1, 0), Applied().GetVector("_MainTex_ST"));
			changer.FlipTexture();
			Assert.False(changer.IsTextureFlipped());
			Assert.Equal(new Vector4(1, 1, 0, 0), changer.GetTextureTilingAndOffset());

			changer.OffsetTextureUp();
			// Each step up lowers the vertical offset w by 0.1. Thirteen steps would reach -1.3,
			// but the value stops at -0.9. Twenty steps down from there would reach 1.1, but the
			// value stops at 0.9.
			Assert.Equal(-0.1f, changer.GetTextureTilingAndOffset().w, 4);
			for (int i = 0; i < 12; i++)
				changer.OffsetTextureUp();
			Assert.Equal(-0.9f, changer.GetTextureTilingAndOffset().w, 4);
			for (int i = 0; i < 20; i++)
				changer.OffsetTextureDown();
			Assert.Equal(0.9f, Applied().GetVector("_MainTex_ST").w, 4);

			// Setting the tiling and the colour keeps the texture set earlier in the block, as the
			// last assertion checks.
			changer.SetTextureTilingAndOffset(new Vector4(2, 2, 0.5f, 0.5f));
			Assert.Equal(new Vector4(2, 2, 0.5f, 0.5f), Applied().GetVector("_MainTex_ST"));
			changer.SetColor(Color.red);
			Assert.Equal(Color.red, changer.GetColor());
			Assert.Equal(Color.red, Applied().GetColor("_Color"));
			Assert.Same(texture, Applied().GetTexture("_MainTex"));
		}

		[Fact]
		public void AColourTweenRunsFromFromToToInTheLoopAndStopsBackToWhite()
		{
			var child = new GameObject("Glow");
			child.transform.SetParent(changer.transform);
			var tween = child.AddComponent<MaterialColorTween>();
			tween.From = Color.red;
			tween.To = Color.blue;

			// The tween's MC is the MaterialChanger on its parent, and starting the tween applies
			// From at once.
			tween.StartColorTween();
			Assert.True(tween.IsTweening);
			Assert.Same(changer, tween.MC);
			Assert.Equal(Color.red, changer.GetColor());
			Until(() => changer.GetColor().b > 0.5f);
			Color halfway = Applied().GetColor("_Color");
			// Red and blue summing to 1 shows that the colour is a straight blend between From and
			// To.
			Assert.Equal(1f, halfway.r + halfway.b, 3);

			tween.StopColorTween();
			Assert.False(tween.IsTweening);
			Assert.Equal(Color.white, changer.GetColor());
			// Five more frames show that nothing keeps writing the tween colour after the stop.
			Frames(5);
			Assert.Equal(Color.white, Applied().GetColor("_Color"));
		}

		[Fact]
		public void TheLayeredRenderingTestRendersTheLayersItHasAndKeepsOneResult()
		{
			var holder = new GameObject("Renderer") { tag = "TattooRenderer" };
			var tattooRenderer = holder.AddComponent<TattooRenderer>();
			var layers = holder.AddComponent<LayerRenderer>();
			layers.Layers = new[] { new LayerProperties() };
			var tester = new GameObject("Tester").AddComponent<LayeredRendererTester>();
			var first = new Texture2D(4, 4, TextureFormat.RGB24, false);
			var second = new Texture2D(4, 4, TextureFormat.RGB24, false);
			// The null middle layer is skipped, so two layers reach the TattooRenderer, in order.
			tester.TextureLayers = new[] { first, null, second };

			tester.TestLayeredRendering(true);
			Assert.Equal(2, tattooRenderer.Layers.Count);
			Assert.Same(first, tattooRenderer.Layers[0].Texture);
			Assert.Same(second, tattooRenderer.Layers[1].Texture);
			Assert.True(tattooRenderer.UsePingPong);
			Texture2D result = tester.Result;
			// The rendered result is a 512-pixel-wide RGB24 texture.
			Assert.Equal(512, result.width);
			Assert.Equal(TextureFormat.RGB24, result.format);

			tester.TestTattoRendering();
			// A second render replaces the result, and Unity's == reports the earlier texture as
			// destroyed.
			Assert.True(result == null);
			Assert.NotNull(tester.Result);

			layers.ClearAllLayers();
			Assert.Empty(layers.Layers);
		}

		[Fact]
		public void RefreshingTheAvatarRendersEveryMaterialUnderTheCharacterRoot()
		{
			new GameObject("Renderer") { tag = "TattooRenderer" }.AddComponent<TattooRenderer>();
			var avatar = new GameObject("Avatar") { tag = "CharacterRoot" };
			var baseTexture = new Texture2D(4, 4, TextureFormat.RGB24, false);
			var skin = Part(avatar, "Skin", baseTexture);
			skin.gameObject.AddComponent<LayerRenderer>().Layers = new[] { new LayerProperties() };
			var hair = Part(avatar, "Hair", baseTexture);
			hair.gameObject.SetActive(false);

			// Only the active skin part, which has a layer, gets a rendered 512-pixel texture. The
			// inactive hair part keeps its base texture.
			new GameObject("Tester").AddComponent<LayeredRendererTester>().RefreshAvatarMaterials();
			var rendered = (Texture2D)skin.Material.GetTexture("_MainTex");
			Assert.Equal(512, rendered.width);
			Assert.Same(baseTexture, hair.Material.GetTexture("_MainTex"));

			skin.RenderMaterial();
			// Rendering the skin again destroys the texture made by the refresh.
			Assert.True(rendered == null);
		}

		private static MaterialComponent Part(GameObject avatar, string name, Texture2D baseTexture)
		{
			var part = new GameObject(name);
			part.transform.SetParent(avatar.transform);
			var material = part.AddComponent<MaterialComponent>();
			// Each part gets a material with the Character shader, and the refresh replaces its
			// _MainTex.
			material.Material = new Material(Shader.Find("Character"));
			material.MaterialBaseTexture = baseTexture;
			return material;
		}
	}
}
