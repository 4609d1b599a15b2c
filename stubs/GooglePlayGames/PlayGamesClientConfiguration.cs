// Stand-in for Google Play Games' GooglePlayGames.BasicApi.PlayGamesClientConfiguration: the options
// the service starts with, made by its Builder.
namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public bool RequiresGooglePlus { get; private set; }

		public class Builder
		{
			bool requireGooglePlus;

			public Builder RequireGooglePlus()
			{
				requireGooglePlus = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration { RequiresGooglePlus = requireGooglePlus };
			}
		}
	}
}
