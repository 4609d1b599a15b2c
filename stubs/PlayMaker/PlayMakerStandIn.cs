// Stand-in for the PlayMaker plugin's HutongGames.PlayMaker namespace: the game imports it and uses
// none of it, so the namespace only has this empty marker.
namespace HutongGames.PlayMaker
{
	public static class PlayMakerStandIn
	{
	}
}
