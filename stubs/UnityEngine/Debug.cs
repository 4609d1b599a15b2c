// Stand-in for Unity's UnityEngine.Debug: the game's log, printed to standard output.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(Text(message)); }

		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }

		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + Text(message)); }

		public static void LogError(object message) { Console.Out.WriteLine("Error: " + Text(message)); }

		// As Unity's console shows it: the exception's type and message, then its stack.
		public static void LogException(Exception exception)
		{
			Console.Out.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message);
			if (exception.StackTrace == null)
				return;
			// The stand-in's own reflection frames are left out; the game's frames remain.
			foreach (string line in exception.StackTrace.Split('\n'))
			{
				string frame = line.TrimEnd('\r');
				if (frame.Contains(" System.Reflection.") || frame.Contains(" InvokeStub_"))
					continue;
				Console.Out.WriteLine(frame);
			}
		}

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}
}
