// Stand-in for Unity's UnityEngine.Events.UnityAction: the delegate a UnityEvent listener is.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
