// Stand-in for Unity's UnityEngine.Input: a key named by the host is down for one frame; a shake makes the
// accelerometer jump for one frame. The device otherwise lies still, face up.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly Vector3 Resting = new Vector3(0f, 0f, -1f);
		static readonly Vector3 Shaken = new Vector3(3f, 3f, -1f);

		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static bool shakePending;
		static bool shaking;

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

		public static Vector3 acceleration { get { return shaking ? Shaken : Resting; } }

		internal static void Press(KeyCode key) { pressed.Add(key); }

		internal static void ShakeNextFrame() { shakePending = true; }

		internal static void BeginFrame()
		{
			down.UnionWith(pressed);
			pressed.Clear();
			shaking = shakePending;
			shakePending = false;
		}

		internal static void EndFrame()
		{
			down.Clear();
			shaking = false;
		}

		internal static void Reset()
		{
			pressed.Clear();
			down.Clear();
			shakePending = false;
			shaking = false;
		}
	}
}
