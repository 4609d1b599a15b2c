// Stand-in for Google Play Games' GooglePlayGames.PlayGamesPlatform: the Android game service. Once
// activated it is Social.Active; its user signs in at once as this device's player (a fixed id made
// from the device id, or from the account GAME_SERVICE_ACCOUNT names), and while signed in
// GetAccessToken gives that player's token (else null).
// Achievement progress and scores are printed and succeed; the service's screens are printed.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : StandInSocialPlatform
	{
		static PlayGamesPlatform instance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
					instance = new PlayGamesPlatform(new PlayGamesClientConfiguration());
				return instance;
			}
		}

		// Starts the service afresh with this configuration; nobody is signed in yet.
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			instance = new PlayGamesPlatform(configuration);
		}

		// Makes the service the one Social uses.
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		PlayGamesPlatform(PlayGamesClientConfiguration configuration) : base("GooglePlayGames", "g")
		{
		}

		public string GetAccessToken()
		{
			return user.authenticated ? "gpg-token-" + user.id : null;
		}
	}
}
