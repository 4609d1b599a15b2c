/// <summary>
/// Version text for logs and the console: the game version with the config schema it reads.
/// </summary>
public static class AppInfo
{
	public static string fullVersion
	{
		get { return BackendManager.GAME_VERSION + " (schema " + BackendManager.SCHEMA_VERSION + ")"; }
	}
}
