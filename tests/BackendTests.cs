// The game's BackendManager against the PlayFab stand-in: login, title data, and a cloud save read back
// by a later run of the same device.
using Xunit;

public class BackendTests
{
	[Fact]
	public void CloudSaveWrittenInOneRunIsLoadedByTheNext()
	{
		string folder, playerId;
		using (GameBoot game = new GameBoot())
		{
			BackendManager backend = BackendManager.instance;
			Assert.True(backend.loggedIn);
			Assert.Equal(BackendManager.GAME_VERSION, backend.titleData["min_version"]);
			playerId = backend.playfabID;

			InventoryManager.instance.ChangeInventory("gem", 77);
			SaveManager.instance.SaveGame();
			game.Wait(0.5);
			Assert.Contains("SAVED remote data.", game.Log);
			// Without the local file the next run can only get the gems from the cloud.
			SaveManager.instance.DeleteSavegame();
			folder = game.Folder;
			game.Dispose(true);
		}
		using (GameBoot game = new GameBoot(folder))
		{
			Assert.Equal(playerId, BackendManager.instance.playfabID);
			Assert.Contains("Loading cloud save", game.Log);
			Assert.Equal(77, InventoryManager.instance.InventoryOfItem("gem"));
		}
	}
}
