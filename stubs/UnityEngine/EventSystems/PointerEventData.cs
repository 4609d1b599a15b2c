// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData: a touch or click, with its screen position in pixels.
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }
	}
}
