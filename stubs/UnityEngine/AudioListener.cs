// Stand-in for Unity's UnityEngine.AudioListener: the scene's ears; only enabled or not.
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
	}
}
