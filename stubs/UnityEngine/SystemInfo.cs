// Stand-in for Unity's UnityEngine.SystemInfo: the device id is made once and kept in the data folder,
// so one data folder is one device.
using System;
using System.IO;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "device-id.txt");
				if (File.Exists(path))
				{
					string id = File.ReadAllText(path).Trim();
					if (id.Length > 0)
						return id;
				}
				string made = Guid.NewGuid().ToString("N");
				File.WriteAllText(path, made);
				return made;
			}
		}
	}
}
