// Stand-in for Unity's UnityEngine.QualitySettings: holds the vsync setting; nothing is drawn.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
