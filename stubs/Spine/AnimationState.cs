// Stand-in for Spine's Spine.AnimationState: the animations playing on a skeleton, one a track.
// Animations are set, queued and cleared by track; Update advances them with game time (times the
// state's TimeScale). Start is raised when an entry begins, Complete each time an animation's run
// ends (every loop of a looping one), End when an entry is replaced, cleared or followed by the next.
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		public event TrackEntryDelegate Start;
		public event TrackEntryDelegate End;
		public event TrackEntryDelegate Complete;

		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public AnimationStateData Data { get; private set; }

		public float TimeScale { get; set; }

		public AnimationState(AnimationStateData data)
		{
			Data = data;
			TimeScale = 1f;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return SetAnimation(trackIndex, Data.SkeletonData.FindAnimation(animationName), loop);
		}

		// Replaces what plays on the track (and anything queued there).
		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			if (animation == null)
				throw new System.ArgumentNullException("animation", "animation cannot be null.");
			ClearTrack(trackIndex);
			TrackEntry entry = NewEntry(trackIndex, animation, loop, 0f);
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			tracks[trackIndex] = entry;
			Raise(Start, entry);
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			return AddAnimation(trackIndex, Data.SkeletonData.FindAnimation(animationName), loop, delay);
		}

		// Queues an animation after the last one on the track: delay seconds after that one starts,
		// or, for a delay of 0 or less, when its run ends (plus delay). On an empty track it starts now.
		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			if (animation == null)
				throw new System.ArgumentNullException("animation", "animation cannot be null.");
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
				return SetAnimation(trackIndex, animation, loop);
			while (last.next != null)
				last = last.next;
			TrackEntry entry = NewEntry(trackIndex, animation, loop, delay > 0f ? delay : last.Animation.Duration + delay);
			last.next = entry;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			TrackEntry entry = GetCurrent(trackIndex);
			if (entry == null)
				return;
			tracks[trackIndex] = null;
			Raise(End, entry);
		}

		public void ClearTracks()
		{
			for (int i = 0; i < tracks.Count; i++)
				ClearTrack(i);
		}

		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry entry = tracks[i];
				if (entry == null)
					continue;
				entry.TrackTime += delta;
				Advance(i, entry);
			}
		}

		// Raises the ends of runs the entry has passed and moves on to queued entries that are due.
		// A handler may change the track; then the rest is left to the next update.
		void Advance(int trackIndex, TrackEntry entry)
		{
			while (entry != null)
			{
				float duration = entry.Animation.Duration;
				while (duration > 0f && entry.TrackTime >= (entry.completedRuns + 1) * duration && (entry.Loop || entry.completedRuns == 0))
				{
					entry.completedRuns++;
					Raise(Complete, entry);
					if (GetCurrent(trackIndex) != entry)
						return;
				}
				TrackEntry next = entry.next;
				if (next == null || entry.TrackTime < next.Delay)
					return;
				next.TrackTime = entry.TrackTime - next.Delay;
				tracks[trackIndex] = next;
				Raise(End, entry);
				if (GetCurrent(trackIndex) != next)
					return;
				Raise(Start, next);
				if (GetCurrent(trackIndex) != next)
					return;
				entry = next;
			}
		}

		TrackEntry NewEntry(int trackIndex, Animation animation, bool loop, float delay)
		{
			return new TrackEntry { Animation = animation, TrackIndex = trackIndex, Loop = loop, Delay = delay };
		}

		void Raise(TrackEntryDelegate handler, TrackEntry entry)
		{
			if (handler != null)
				handler(entry);
		}
	}
}
