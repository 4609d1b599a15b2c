// Stand-in for the Facebook SDK's Facebook.Unity.Utilities dictionary helper: a typed look-up.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class Utilities
	{
		// True, with the value, when the key is there and its value is a T.
		public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
		{
			object found;
			if (dictionary.TryGetValue(key, out found) && found is T)
			{
				value = (T)found;
				return true;
			}
			value = default(T);
			return false;
		}
	}
}
