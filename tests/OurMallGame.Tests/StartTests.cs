/*
 * Calls Program.Main with "5" and a folder under the temp path, expecting exit code zero and a
 * GameController instance afterwards.
 */
using Xunit;

namespace OurMallGame.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheHostRunsItsFramesWithTheGameControllerAndExitsZero()
		{
			Assert.Equal(0, Program.Main(new[] { "5", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "omg-host-test") }));
			Assert.NotNull(GameController.Instance);
		}
	}
}
