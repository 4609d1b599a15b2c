/// <summary>
/// What BackendManager asks of the screen in charge (BackendManager.backendDelegate) while it
/// logs in and checks versions. The callbacks carry the player's answer.
/// </summary>
public interface IBackendDelegate
{
	void GameBelowMinVersion();

	void GameBelowNewestVersion(BackendManager.BackendCallback<bool> callback);

	void GameLinkedToDifferentPlatformId(BackendManager.BackendCallback<bool> callback);

	void AskForGamePlatformLogin(BackendManager.BackendCallback<bool> callback);

	void ResetGame();
}
