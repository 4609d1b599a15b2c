// Stand-in for Unity's UnityEngine.UI.GridLayoutGroup: lays its children out in a grid; here it only marks a content pane.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GridLayoutGroup : UIBehaviour
	{
	}
}
