// Stand-in for Spine's Spine.TrackEntry: one animation playing (or queued) on a track of an
// animation state: which animation, whether it loops, and how far it has run.
namespace Spine
{
	public class TrackEntry
	{
		public Animation Animation { get; internal set; }
		public int TrackIndex { get; internal set; }
		public bool Loop { get; set; }
		// Seconds this entry has run (scaled by the state's time scale).
		public float TrackTime { get; set; }
		// For a queued entry: seconds after the previous entry starts that this one starts.
		public float Delay { get; internal set; }

		// The entry queued to follow this one on the same track.
		internal TrackEntry next;
		// How many runs of the animation have ended (each raises Complete).
		internal int completedRuns;
	}
}
