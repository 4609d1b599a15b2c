// Stand-in for Unity's UnityEngine.Time: game time advanced by the stand-in player, 1/30 s a frame scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameSeconds = 1f / 30f;
		internal static double timeExact;
		static float _timeScale = 1f;
		static int _frameCount;

		public static float time { get { return (float)timeExact; } }

		public static float deltaTime { get { return FrameSeconds * _timeScale; } }

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value < 0f ? 0f : value; }
		}

		public static int frameCount { get { return _frameCount; } }

		internal static void Advance()
		{
			timeExact += FrameSeconds * _timeScale;
			_frameCount++;
		}

		internal static void Reset()
		{
			timeExact = 0;
			_timeScale = 1f;
			_frameCount = 0;
		}
	}
}
