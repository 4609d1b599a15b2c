// Stand-in for Unity's UnityEngine.Application: an Android player whose data folder is the setting GAME_DATA_DIR
// (default ./GameData); Quit asks the host to quit, OpenURL prints the address.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static bool isEditor { get { return false; } }

		public static int targetFrameRate { get; set; } = -1;

		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = "GameData";
				dir = Path.GetFullPath(dir);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }

		public static void Quit() { Player.QuitRequested = true; }
	}
}
