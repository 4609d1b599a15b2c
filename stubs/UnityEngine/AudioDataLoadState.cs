// Stand-in for Unity's UnityEngine.AudioDataLoadState: how far an audio clip's data has loaded.
namespace UnityEngine
{
	public enum AudioDataLoadState
	{
		Loaded = 2
	}
}
