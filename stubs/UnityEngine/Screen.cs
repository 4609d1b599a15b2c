// Stand-in for Unity's UnityEngine.Screen: a fixed portrait phone screen of 720 x 1280 pixels.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 720; } }
		public static int height { get { return 1280; } }
	}
}
