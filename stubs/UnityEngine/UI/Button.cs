// Stand-in for Unity's UnityEngine.UI.Button: a control whose onClick listeners run when it is pressed.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
}
