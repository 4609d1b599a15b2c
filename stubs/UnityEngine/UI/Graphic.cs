// Stand-in for Unity's UnityEngine.UI.Graphic: a drawable UI element; holds colour and material, draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;

		public virtual Material material { get; set; }

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// Every graphic carries a CanvasRenderer (added with it).
		public CanvasRenderer canvasRenderer
		{
			get { return GetComponent<CanvasRenderer>(); }
		}

		// Marks the graphic for redrawing; there is nothing to redraw here.
		public virtual void SetAllDirty() { }

		public virtual void SetNativeSize() { }
	}
}
