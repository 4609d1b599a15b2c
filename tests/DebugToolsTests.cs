// Issue 2: the debug console's commands and the frame-rate overlay, placed in the running game as a developer would.
using Xunit;

public class DebugToolsTests
{
	[Fact]
	public void ConsoleVersionPrintsTheFullVersionAndQuitEndsTheApp()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("add ConsoleHelper");
			game.Run("console Version");
			Assert.Contains(AppInfo.fullVersion + "\n", game.Log.Replace("\r", ""));

			game.Run("console Quit");
			game.Wait(0.1);
			Assert.True(game.Host.Quitting);
			Assert.Contains("SAVED local data", game.Log.Substring(game.Log.LastIndexOf(AppInfo.fullVersion)));
		}
	}

	[Fact]
	public void FpsOverlayTracksFrameTimeAfterASecond()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("add FPSDisplay");
			game.Wait(1);
			// The overlay's text is formatted from this smoothed frame time: 30 frames toward 1/30 s.
			float ms = float.Parse(game.Run("get FPSDisplay.deltaTime"), System.Globalization.CultureInfo.InvariantCulture) * 1000f;
			Assert.InRange(ms, 31.5f, 32.5f);
			Assert.DoesNotContain("at FPSDisplay.", game.Log);
		}
	}
}
