/*
 * Checks WWWTextureLoader against a 4 x 2 PNG that the test writes into the server's folder. Two
 * loads of one address must give the same texture, a later load must come from the cache after the
 * server is stopped, and a load after Unload must report null.
 */
using System.IO;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class DownloadTests : TestScene
	{
		[Fact]
		public void WWWTextureLoaderFetchesAnImageOnceAndServesItFromTheCache()
		{
			const string url = "http://images.example/images/galleries/7719/look.png";
			Texture2D first = null, second = null, cached = null;
			// The server stops at the end of this block, so later loads cannot reach it.
			using (ServerContent.Start(RunFolder))
			{
				var png = new MemoryStream();
				// 4 x 2 pixels at 4 bytes each gives a 32-byte buffer.
				new ImageWriter().WritePng(new byte[4 * 2 * 4], 4, 2, ColorComponents.RedGreenBlueAlpha, png);
				string path = Path.Combine(RunFolder, "server/images/galleries/7719/look.png");
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, png.ToArray());

				WWWTextureLoader.Instance.Load(url, t => first = t);
				WWWTextureLoader.Instance.Load(url, t => second = t);
				Until(() => first != null && second != null);
			}
			Assert.Same(first, second);
			Assert.Equal(4, first.width);

			// The server is gone: the cached texture comes back at once, until it is unloaded.
			WWWTextureLoader.Instance.Load(url, t => cached = t);
			Assert.Same(first, cached);
			WWWTextureLoader.Instance.Unload(url);
			bool failed = false;
			WWWTextureLoader.Instance.Load(url, t => failed = t == null);
			Until(() => failed);
		}
	}
}
