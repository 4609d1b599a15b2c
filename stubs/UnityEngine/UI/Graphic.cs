// Stand-in for Unity's UnityEngine.UI.Graphic: a drawable UI element; holds colour and material, draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;

		public virtual Material material { get; set; }

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// Every graphic carries a CanvasRenderer; one is added the first time it is asked for.
		public CanvasRenderer canvasRenderer
		{
			get
			{
				CanvasRenderer renderer = GetComponent<CanvasRenderer>();
				if (renderer == null)
					renderer = gameObject.AddComponent<CanvasRenderer>();
				return renderer;
			}
		}

		// Marks the graphic for redrawing; there is nothing to redraw here.
		public virtual void SetAllDirty() { }

		public virtual void SetNativeSize() { }
	}
}
