// Stand-in for Unity's UnityEngine.RenderMode: how a canvas is placed on screen.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		WorldSpace = 2
	}
}
