// Stand-in for Unity's UnityEngine.UI.ScrollRect: a scroll view; holds its content, viewport and horizontal scroll position.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;

		public RectTransform viewport;

		float _horizontalNormalizedPosition;

		public float horizontalNormalizedPosition
		{
			get { return _horizontalNormalizedPosition; }
			set { _horizontalNormalizedPosition = Mathf.Clamp01(value); }
		}
	}
}
