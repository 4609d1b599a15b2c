// Stand-in for PlayFab SDK's PlayFabSettings: holds the title id the game sets.
namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId;
	}
}
