// Stand-in for Unity's UnityEngine.GUI: immediate-mode drawing; there is no screen, so a label prints its text
// ("[GUI] text") when the text at its position changes, instead of being drawn each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		static readonly Dictionary<Rect, string> shown = new Dictionary<Rect, string>();

		public static void Label(Rect position, string text, GUIStyle style)
		{
			string last;
			if (shown.TryGetValue(position, out last) && last == text)
				return;
			shown[position] = text;
			Debug.Log("[GUI] " + text);
		}
	}
}
