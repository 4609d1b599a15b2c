// Stand-in for the BreakInfinity big-number library's BreakInfinity namespace: the game imports it
// and uses none of it, so the namespace only has this empty marker.
namespace BreakInfinity
{
	public static class BreakInfinityStandIn
	{
	}
}
