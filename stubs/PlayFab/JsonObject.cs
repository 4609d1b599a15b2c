// Stand-in for PlayFab SDK's SimpleJson JsonObject: a JSON object as a string-keyed dictionary (missing keys throw on the indexer, as the game expects).
using System.Collections.Generic;

namespace PlayFab
{
	public class JsonObject : Dictionary<string, object>
	{
	}
}
