// Stand-in for the iOS Game Center achievement reporter plugin: there is no Game Center here, so a report is printed.
namespace UnityEngine.SocialPlatforms
{
	public static class GKAchievementReporter
	{
		public static void ReportAchievement(string achievementId, float progress, bool showsCompletionBanner)
		{
			Debug.Log("GameCenter achievement reported: " + achievementId + " progress " + progress + (showsCompletionBanner ? " (banner)" : ""));
		}
	}
}
