// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData: the data an event-trigger handler is given.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
	}
}
