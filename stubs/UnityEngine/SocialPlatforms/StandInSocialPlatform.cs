// Part of the game-service stand-ins: what every service here does alike. Its user signs in on this
// device; achievement progress and scores are printed and succeed; the service's screens are printed.
using System;

namespace UnityEngine.SocialPlatforms
{
	public abstract class StandInSocialPlatform : ISocialPlatform
	{
		readonly string service;
		internal readonly StandInLocalUser user;

		// service names the service in what is printed; idPrefix begins its user's id.
		protected StandInSocialPlatform(string service, string idPrefix)
		{
			this.service = service;
			user = new StandInLocalUser(service, idPrefix);
		}

		public ILocalUser localUser
		{
			get { return user; }
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("[" + service + "] achievement " + achievementID + " progress " + progress);
			if (callback != null)
				callback(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Debug.Log("[" + service + "] score " + score + " on " + board);
			if (callback != null)
				callback(true);
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("[" + service + "] achievements screen");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("[" + service + "] leaderboard screen");
		}
	}
}
