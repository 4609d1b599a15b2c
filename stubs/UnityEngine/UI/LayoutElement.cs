// Stand-in for Unity's UnityEngine.UI.LayoutElement: holds the preferred size a layout gives its object (-1 = not set).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		public float preferredWidth = -1f;
		public float preferredHeight = -1f;
	}
}
