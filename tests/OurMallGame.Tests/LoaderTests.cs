/*
 * Checks AbstractLoader's shared, per-id loaders through CountingLoader, which counts StartLoad
 * runs and can be made to fail. Loaders come from GetOrCreate and are released with Unload, and
 * Runner is an empty MonoBehaviour that only hosts the coroutines.
 */
using System;
using System.Collections;
using EvdaFen.Loader;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class LoaderTests : TestScene
	{
		private class CountingLoader : AbstractLoader
		{
			public int Starts;
			public bool Fail;

			public static CountingLoader Get(string id)
			{
				return GetOrCreate<CountingLoader>(id);
			}

			public static void Release(string id)
			{
				Unload<CountingLoader>(id);
			}

			/// <summary>
			/// Takes two frames; with Fail set it raises the error after the first, and the test
			/// below still expects Progress to reach 1.
			/// </summary>
			protected override IEnumerator StartLoad(bool async = false)
			{
				Starts++;
				yield return null;
				if (Fail)
					ThrowError("cannot load " + Identifier);
				yield return null;
				Progress = 1f;
			}
		}

		private class Runner : MonoBehaviour
		{
		}

		[Fact]
		public void OneSharedLoaderPerIdLoadsOnceAndLeavesWithItsLastHolder()
		{
			var loader = CountingLoader.Get("shop");
			Assert.Same(loader, CountingLoader.Get("shop"));
			Assert.NotSame(loader, CountingLoader.Get("other"));

			var runner = Root.AddComponent<Runner>();
			// Two concurrent Load calls still run StartLoad only once.
			var first = runner.StartCoroutine(loader.Load());
			var second = runner.StartCoroutine(loader.Load());
			Until(() => loader.Progress >= 1f);
			Frames(10);
			Assert.Equal(1, loader.Starts);

			// "shop" was fetched twice, so the first Release keeps it and the second unloads it; a
			// later Get then creates a new loader.
			CountingLoader.Release("shop");
			Assert.False(loader.Unloaded);
			Assert.Same(loader, CountingLoader.Get("shop"));
			CountingLoader.Release("shop");
			Assert.True(loader.Unloaded);
			Assert.NotSame(loader, CountingLoader.Get("shop"));
		}

		[Fact]
		public void AnErrorInStartLoadSurfacesThroughError()
		{
			var loader = CountingLoader.Get("broken");
			loader.Fail = true;
			var runner = Root.AddComponent<Runner>();
			bool finished = false;
			runner.StartCoroutine(Then(loader.Load(), () => finished = true));

			Until(() => finished);
			// The message passed to ThrowError surfaces as an InvalidOperationException in Error.
			Assert.IsType<InvalidOperationException>(loader.Error);
			Assert.Equal("cannot load broken", loader.Error.Message);
			Assert.Equal(1f, loader.Progress);
		}

		/// <summary>
		/// Calls after once the nested routine ends, so the test learns that Load finished even
		/// when it failed.
		/// </summary>
		private static IEnumerator Then(IEnumerator routine, Action after)
		{
			yield return routine;
			after();
		}
	}
}
