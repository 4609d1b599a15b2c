// Stand-in for Unity's UnityEngine.RectTransform: a UI transform stored as anchors, pivot, size delta and anchored
// position; its rect and local position follow from those and the parent's rect.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Edge { Left, Right, Top, Bottom }

		Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 _anchoredPosition = Vector2.zero;
		Vector2 _sizeDelta = new Vector2(100f, 100f);
		Vector2 _pivot = new Vector2(0.5f, 0.5f);
		float z;

		public Vector2 anchorMin { get { return _anchorMin; } set { _anchorMin = value; } }
		public Vector2 anchorMax { get { return _anchorMax; } set { _anchorMax = value; } }
		public Vector2 anchoredPosition { get { return _anchoredPosition; } set { _anchoredPosition = value; } }
		public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }
		public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }

		internal RectTransform() { }

		Rect ParentRect
		{
			get
			{
				RectTransform p = parent_ as RectTransform;
				return p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect;
			}
		}

		// The point the anchored position is measured from, in the parent's space.
		Vector2 AnchorReference
		{
			get
			{
				Rect p = ParentRect;
				return new Vector2(
					p.x + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
					p.y + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
			}
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 reference = AnchorReference;
			return new Vector3(reference.x + anchoredPosition.x, reference.y + anchoredPosition.y, z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			Vector2 reference = AnchorReference;
			anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
			z = value.z;
		}

		public Rect rect
		{
			get
			{
				Rect p = ParentRect;
				float w = p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
				float h = p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}

		public Vector2 offsetMin
		{
			get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += new Vector2(offset.x * (1f - pivot.x), offset.y * (1f - pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y)); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += new Vector2(offset.x * pivot.x, offset.y * pivot.y);
			}
		}

		// Anchors the rect to one edge of its parent, inset from it and with the given size along that axis.
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			bool vertical = edge == Edge.Top || edge == Edge.Bottom;
			bool far = edge == Edge.Top || edge == Edge.Right;
			float anchor = far ? 1f : 0f;
			if (vertical)
			{
				_anchorMin.y = anchor;
				_anchorMax.y = anchor;
				_sizeDelta.y = size;
				_anchoredPosition.y = far ? -inset - size * (1f - _pivot.y) : inset + size * _pivot.y;
			}
			else
			{
				_anchorMin.x = anchor;
				_anchorMax.x = anchor;
				_sizeDelta.x = size;
				_anchoredPosition.x = far ? -inset - size * (1f - _pivot.x) : inset + size * _pivot.x;
			}
		}

		internal override void CopyValues(Transform from)
		{
			base.CopyValues(from);
			RectTransform r = from as RectTransform;
			if (r == null)
				return;
			_anchorMin = r._anchorMin;
			_anchorMax = r._anchorMax;
			_anchoredPosition = r._anchoredPosition;
			_sizeDelta = r._sizeDelta;
			_pivot = r._pivot;
			z = r.z;
		}
	}
}
