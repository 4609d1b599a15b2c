// Stand-in for Unity's UnityEngine.Behaviour: a component that can be switched on and off; it gets the engine's messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy ...), called by name as Unity does.
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool _enabled = true;
		internal bool awoken;
		// OnEnable has been sent and OnDisable not yet.
		internal bool enabledSent;
		internal bool started;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				if (!IsAlive || !awoken || !gameObject_.activeInHierarchy)
					return;
				if (value)
					Lifecycle.SendEnable(this);
				else
					Lifecycle.SendDisable(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return _enabled && IsAlive && gameObject_.activeInHierarchy; }
		}
	}
}
