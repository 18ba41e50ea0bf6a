/*
 * Checks three small scene behaviours on objects built in code: a shop's visibility cache, the
 * legacy animation controller and the menu bar's grid layout. Child creates a named child under a
 * parent and adds one component to it, which is how each test gives a component the children it
 * looks up.
 */
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class SceneComponentTests : TestScene
	{
		private static T Child<T>(GameObject parent, string name) where T : Component
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform);
			return child.AddComponent<T>();
		}

		[Fact]
		public void TheVisibilityCacheFindsItsPartsAndHidesRenderersAndTouchOnly()
		{
			var shop = new GameObject("Shop");
			var body = Child<Renderer>(shop, "Body");
			var sign = Child<Renderer>(shop, "Sign");
			var touch = Child<Collider>(shop, "Touch");
			var blocker = Child<Collider>(shop, "Collider");

			var cache = shop.AddComponent<VisibilityCache>();
			// The cache collects the child renderers in hierarchy order and tells the colliders
			// named Touch and Collider apart.
			Assert.Equal(new[] { body, sign }, cache.Renderers);
			Assert.Same(touch, cache.Touch);
			Assert.Same(blocker, cache.Collider);

			// Hiding disables the renderers and the Touch collider but leaves the blocking
			// Collider on.
			cache.SetVisible(false);
			Assert.False(body.enabled || sign.enabled || touch.enabled);
			Assert.True(blocker.enabled);
			cache.SetVisible(true);
			Assert.True(body.enabled && sign.enabled && touch.enabled);
		}

		[Fact]
		public void TheLegacyAnimationControllerPlaysItsClipAndStopsAndRewinds()
		{
			var dancer = new GameObject("Dancer");
			var animation = dancer.AddComponent<Animation>();
			var controller = dancer.AddComponent<LegacyAnimationController>();
			controller.AnimationClip = new AnimationClip { name = "wave" };

			controller.PlayAnimation();
			Assert.Same(controller.AnimationClip, animation.GetClip("wave"));
			Assert.True(animation["wave"].enabled);
			animation["wave"].time = 0.5f;
			// Playing again while the clip runs rewinds it to 0 and keeps it enabled.
			controller.PlayAnimation();
			Assert.True(animation["wave"].enabled);
			Assert.Equal(0f, animation["wave"].time);

			animation["wave"].time = 0.5f;
			controller.StopAllAnimation();
			Assert.False(animation["wave"].enabled);
			Assert.Equal(0f, animation["wave"].time);
		}

		[Fact]
		public void TheMenuBarRefreshLaysOutItsGrid()
		{
			var bar = new GameObject("MenuBar").AddComponent<MenuBarContainer>();
			// Refreshing before any Grid is set must not fail.
			bar.RefreshUI();
			bar.Grid = Child<UIGrid>(bar.gameObject, "Buttons");
			bar.Grid.cellWidth = 80;
			var settings = Child<UIButton>(bar.Grid.gameObject, "Settings");
			var profile = Child<UIButton>(bar.Grid.gameObject, "Profile");

			bar.RefreshUI();
			// Buttons are laid out left to right at the grid's cell width, so at x = 0 and then x
			// = 80.
			Assert.Equal(new Vector3(0, 0), settings.transform.localPosition);
			Assert.Equal(new Vector3(80, 0), profile.transform.localPosition);
		}
	}
}
