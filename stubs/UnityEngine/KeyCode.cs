// Stand-in for Unity's UnityEngine.KeyCode: the key the game checks (Escape, Android's back button).
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27
	}
}
