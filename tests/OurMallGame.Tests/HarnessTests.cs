using System.IO;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class HarnessTests : TestScene
	{
		/// <summary>ZipDebugger works in an Android device's SD card folder; the test makes it here.</summary>
		[Fact]
		public void ZipDebuggerZipsAndUnzipsTheCardFolder()
		{
			const string card = "/mnt/sdcard";
			const string folder = card + "/data/";
			bool madeCard = !Directory.Exists(card);
			try
			{
				ServerContent.Write(folder, "special/a.txt", "alpha");
				ServerContent.Write(folder, "special/b.txt", "beta");
				var zipper = Root.AddComponent<ZipDebugger>();
				zipper.TestZip();
				zipper.TestZipArchive();
				Assert.Equal("alpha", File.ReadAllText(folder + "Funky/a.txt"));
				Assert.Equal("beta", File.ReadAllText(folder + "Funky/b.txt"));

				File.Copy(folder + "Test.zip", folder + "Test.zip-");
				zipper.UnzipBroken();
				Assert.Equal(2, Directory.GetFiles(folder + "Funky").Length);
			}
			finally
			{
				Directory.Delete(madeCard ? card : folder, true);
			}
		}
	}
}
