// Stand-in for PlayFab SDK's ClientModels: requests and results for title data and user data.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public enum UserDataPermission { Private, Public }

	public class GetTitleDataRequest { }
	public class GetTitleDataResult { public Dictionary<string, string> Data; }

	public class GetUserDataRequest { public string PlayFabId; }
	public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
	public class UserDataRecord { public string Value; }

	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
		public UserDataPermission? Permission;
	}
	public class UpdateUserDataResult { }
}
