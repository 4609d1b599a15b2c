// Stand-in for Unity's UnityEngine.AudioClip: a sound asset with no samples; always loaded, zero seconds long.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }

		public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
	}
}
