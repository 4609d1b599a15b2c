// Stand-in for Unity's UnityEngine.KeyCode: the keys the game and the host name (Escape is Android's back button).
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Return = 13,
		Escape = 27,
		Space = 32
	}
}
