// Stand-in for Unity's UnityEngine.Canvas: the root of a UI; holds its render mode and camera.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
	}
}
