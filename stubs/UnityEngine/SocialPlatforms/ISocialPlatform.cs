// Stand-in for Unity's UnityEngine.SocialPlatforms.ISocialPlatform: a game service (Google Play Games,
// Game Center, or Unity's local default) with its signed-in user, achievement and score reports and
// its own achievement and leaderboard screens.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }

		void ReportProgress(string achievementID, double progress, Action<bool> callback);

		void ReportScore(long score, string board, Action<bool> callback);

		void ShowAchievementsUI();

		void ShowLeaderboardUI();
	}
}
