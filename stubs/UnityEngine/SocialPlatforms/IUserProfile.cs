// Stand-in for Unity's UnityEngine.SocialPlatforms.IUserProfile: a game-service user's id.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
	}
}
