// Stand-in for Unity's UnityEngine.Transform: stores parent, ordered children and local position, rotation and scale;
// world values follow the parent chain.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parent_;
		internal readonly List<Transform> children_ = new List<Transform>();
		Vector3 _localPosition = Vector3.zero;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		internal Transform() { }

		internal virtual Vector3 GetLocalPosition() { return _localPosition; }

		internal virtual void SetLocalPosition(Vector3 value) { _localPosition = value; }

		public Vector3 localPosition
		{
			get { return GetLocalPosition(); }
			set { SetLocalPosition(value); }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 position
		{
			get { return parent_ == null ? localPosition : parent_.TransformPoint(localPosition); }
			set { localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}

		internal Quaternion rotation
		{
			get { return parent_ == null ? _localRotation : parent_.rotation * _localRotation; }
		}

		internal Vector3 lossyScale
		{
			get { return parent_ == null ? _localScale : Vector3.Scale(parent_.lossyScale, _localScale); }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = _localRotation * Vector3.Scale(_localScale, point) + localPosition;
			return parent_ == null ? p : parent_.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parent_ == null ? point : parent_.InverseTransformPoint(point);
			p = Quaternion.Inverse(_localRotation) * (p - localPosition);
			return new Vector3(Divide(p.x, _localScale.x), Divide(p.y, _localScale.y), Divide(p.z, _localScale.z));
		}

		static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform parent
		{
			get { return parent_; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parent_ != null)
					t = t.parent_;
				return t;
			}
		}

		public int childCount { get { return children_.Count; } }

		public Transform GetChild(int index) { return children_[index]; }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parent_)
				return;
			for (Transform t = p; t != null; t = t.parent_)
				if (t == this)
				{
					Debug.LogError("Cannot make " + name + " a child of itself or of its own children.");
					return;
				}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			GameObject go = gameObject_;
			bool wasActive = go.activeInHierarchy;
			SceneData scene = go.scene;
			if (parent_ != null)
				parent_.children_.Remove(this);
			parent_ = p;
			if (p != null)
				p.children_.Add(this);
			else
				go.rootScene = scene;
			if (worldPositionStays)
			{
				_localRotation = p == null ? worldRotation : Quaternion.Inverse(p.rotation) * worldRotation;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				_localScale = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
				position = worldPosition;
			}
			bool isActive = go.activeInHierarchy;
			if (wasActive != isActive)
				Lifecycle.HierarchyActiveChanged(go, isActive);
		}

		public int GetSiblingIndex()
		{
			// Here a root object always reports index 0 and SetSiblingIndex leaves it where it is,
			// whereas in Unity root objects keep their own order within the scene.
			return parent_ == null ? 0 : parent_.children_.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if (parent_ == null)
				return;
			List<Transform> list = parent_.children_;
			list.Remove(this);
			if (index < 0)
				index = 0;
			if (index > list.Count)
				index = list.Count;
			list.Insert(index, this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public IEnumerator GetEnumerator() { return children_.ToArray().GetEnumerator(); }

		// Copies the stored values of another transform, for a clone.
		internal virtual void CopyValues(Transform from)
		{
			_localPosition = from._localPosition;
			_localRotation = from._localRotation;
			_localScale = from._localScale;
		}
	}
}
