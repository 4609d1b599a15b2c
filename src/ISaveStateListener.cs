/// <summary>
/// Told by SaveManager each time a game state has been loaded and applied.
/// </summary>
public interface ISaveStateListener
{
	void SaveStateUpdated(SaveState state);
}
