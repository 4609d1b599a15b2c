using UnityEngine;

namespace IdleEngine.Modules
{
	/// <summary>
	/// Random ids, e.g. the 7-character friend code.
	/// </summary>
	public static class RandomIdGenerator
	{
		private const string BASE36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

		/// <summary>
		/// A random string of length characters from 0-9 and A-Z.
		/// </summary>
		public static string GetBase36(int length)
		{
			char[] id = new char[length];
			for (int i = 0; i < length; i++)
			{
				id[i] = BASE36[Random.Range(0, BASE36.Length)];
			}
			return new string(id);
		}
	}
}
