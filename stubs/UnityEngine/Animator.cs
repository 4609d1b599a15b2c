// Stand-in for Unity's UnityEngine.Animator: holds its speed and whether it is in playback mode; nothing animates.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public float speed = 1f;

		public bool isInPlayback { get; private set; }

		public void StartPlayback() { isInPlayback = true; }

		public void StopPlayback() { isInPlayback = false; }
	}
}
