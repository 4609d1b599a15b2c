// Stand-in for Unity's UnityEngine.UI.Outline: an outline effect on a graphic; here only enabled or not.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Outline : UIBehaviour
	{
	}
}
