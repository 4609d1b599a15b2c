// Stand-in for Unity's UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform: Apple's Game Center
// (active only on iOS; this device is Android). Its user signs in on this device; reports are
// printed and succeed.
using System;

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform : ISocialPlatform
	{
		readonly StandInLocalUser user = new StandInLocalUser("GameCenter", "G:");

		public ILocalUser localUser
		{
			get { return user; }
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("[GameCenter] achievement " + achievementID + " progress " + progress);
			if (callback != null)
				callback(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Debug.Log("[GameCenter] score " + score + " on " + board);
			if (callback != null)
				callback(true);
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("[GameCenter] achievements screen");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("[GameCenter] leaderboard screen");
		}
	}
}
