// Boots the game through the host's own code for one test: a fresh data folder (one device) and PlayFab store,
// the same random draws each run, the game's log captured, the engine reset when the test ends.
using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameBoot : IDisposable
{
	public readonly GameHost Host = new GameHost();
	public readonly string Folder;
	readonly StringWriter log = new StringWriter();
	readonly TextWriter stdout = Console.Out;
	bool disposed;

	// folder: a folder of an earlier boot to start again on (same device, same PlayFab store).
	// device: the data folder's name in it; another name is another device (player) sharing that store.
	public GameBoot(string folder = null, string device = "data")
	{
		Folder = folder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Folder, device));
		Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_FILE", Path.Combine(Folder, "playfab.json"));
		Console.SetOut(log);
		UnityEngine.Random.InitState(1);
		if (!Host.Boot())
		{
			Dispose();
			Assert.Fail("boot failed:\n" + Log);
		}
	}

	// Everything printed since the boot began.
	public string Log { get { return log.ToString(); } }

	public string Run(string command) { return Host.Execute(command); }

	public void Wait(double seconds) { Host.Wait(seconds); }

	// A player's action (a button's handler) run as the engine runs it: an exception is logged and play goes on.
	public void Do(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	// The engine is reset; the folder stays when keep is set, for a second run. Only the first call counts.
	public void Dispose(bool keep)
	{
		if (disposed)
			return;
		disposed = true;
		Console.SetOut(stdout);
		Player.Reset();
		if (!keep && Directory.Exists(Folder))
			Directory.Delete(Folder, true);
	}

	public void Dispose() { Dispose(false); }
}
