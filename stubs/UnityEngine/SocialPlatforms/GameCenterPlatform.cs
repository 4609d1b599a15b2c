// Stand-in for Unity's UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform: Apple's Game Center
// (active only on iOS; this device is Android). Its user signs in on this device; reports are
// printed and succeed.
namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform : StandInSocialPlatform
	{
		public GameCenterPlatform() : base("GameCenter", "G:")
		{
		}
	}
}
