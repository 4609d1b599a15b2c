// Stand-in for Unity's UnityEngine.SocialPlatforms.Local: the game service Social uses until another
// is activated. Its user signs in on this device; reports are printed and succeed.
using System;

namespace UnityEngine.SocialPlatforms
{
	public class Local : ISocialPlatform
	{
		readonly StandInLocalUser user = new StandInLocalUser("Local", "local-");

		public ILocalUser localUser
		{
			get { return user; }
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("[Local] achievement " + achievementID + " progress " + progress);
			if (callback != null)
				callback(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Debug.Log("[Local] score " + score + " on " + board);
			if (callback != null)
				callback(true);
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("[Local] achievements screen");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("[Local] leaderboard screen");
		}
	}
}
