// Stand-in for Unity's UnityEngine.RuntimePlatform: the platforms the game tells apart.
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		IPhonePlayer = 8,
		Android = 11
	}
}
