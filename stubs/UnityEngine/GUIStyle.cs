// Stand-in for Unity's UnityEngine.GUIStyle: holds the look of immediate-mode GUI text (alignment, size, colour).
namespace UnityEngine
{
	public class GUIStyle
	{
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}
}
