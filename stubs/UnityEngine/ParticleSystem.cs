// Stand-in for Unity's UnityEngine.ParticleSystem: holds whether it is playing; emits nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }

		public void Stop() { isPlaying = false; }

		public void Pause() { isPlaying = false; }
	}
}
