// Stand-in for PlayFab SDK's SimpleJson JsonArray: a JSON array as a list of objects.
using System.Collections.Generic;

namespace PlayFab
{
	public class JsonArray : List<object>
	{
	}
}
