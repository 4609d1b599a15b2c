// Stand-in for Unity's UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform: Apple's Game Center, active only
// on iOS. This device is Android, so it is never the active platform; the game only asks whether it is.
namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
	}
}
