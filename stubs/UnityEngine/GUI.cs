// Stand-in for Unity's UnityEngine.GUI: immediate-mode drawing; there is no screen, so nothing is drawn.
namespace UnityEngine
{
	public static class GUI
	{
		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}
}
