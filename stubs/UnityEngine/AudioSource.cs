// Stand-in for Unity's UnityEngine.AudioSource: holds clip, volume, pitch and loop and plays nothing;
// a sound counts as playing until its clip's length has passed (placeholder clips are 0 s), or until stopped if it loops.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public int priority = 128;

		bool playing;
		float startTime;

		public bool isPlaying
		{
			get
			{
				if (!playing)
					return false;
				if (loop)
					return true;
				return clip != null && Time.time - startTime < clip.length;
			}
		}

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		public void Stop() { playing = false; }
	}
}
