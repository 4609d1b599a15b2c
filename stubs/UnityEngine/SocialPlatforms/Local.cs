// Stand-in for Unity's UnityEngine.SocialPlatforms.Local: the game service Social uses until another
// is activated. Its user signs in on this device; reports are printed and succeed.
namespace UnityEngine.SocialPlatforms
{
	public class Local : StandInSocialPlatform
	{
		public Local() : base("Local", "local-")
		{
		}
	}
}
