// Stand-in for the fastJSON library's fastJSON namespace: the game imports it and uses none of it,
// so the namespace only has this empty marker.
namespace fastJSON
{
	public static class FastJsonStandIn
	{
	}
}
