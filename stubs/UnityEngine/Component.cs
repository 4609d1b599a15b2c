// Stand-in for Unity's UnityEngine.Component: something attached to a GameObject; reaches its object, transform and siblings.
namespace UnityEngine
{
	/// <summary>
	/// With no GameObject attached, name reads and writes the component's own name; in Unity, every
	/// component always belongs to a GameObject.
	/// </summary>
	public class Component : Object
	{
		internal GameObject gameObject_;
		internal bool destroyed_;

		internal override bool IsAlive { get { return !destroyed_ && gameObject_ != null && !gameObject_.destroyed; } }

		public GameObject gameObject
		{
			get
			{
				CheckAlive();
				return gameObject_;
			}
		}

		public Transform transform
		{
			get
			{
				CheckAlive();
				return gameObject_.transform_;
			}
		}

		public override string name
		{
			get { return gameObject_ != null ? gameObject_.name : base.name; }
			set { if (gameObject_ != null) gameObject_.name = value; else base.name = value; }
		}

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }

		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
	}
}
