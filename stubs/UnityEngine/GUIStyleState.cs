// Stand-in for Unity's UnityEngine.GUIStyleState: the text colour of one state of a GUI style.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}
}
