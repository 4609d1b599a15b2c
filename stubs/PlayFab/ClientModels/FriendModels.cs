// Stand-in for PlayFab SDK's ClientModels: requests and results for the friends list and friend tags.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	/// <summary>
	/// Fewer fields than the SDK: friends are added only by PlayFabId, and FriendInfo has no names.
	/// </summary>
	public class GetFriendsListRequest { public bool? IncludeFacebookFriends; }
	public class GetFriendsListResult { public List<FriendInfo> Friends; }
	public class FriendInfo { public string FriendPlayFabId; public List<string> Tags; public UserFacebookInfo FacebookInfo; }
	public class UserFacebookInfo { public string FacebookId; public string FullName; }

	public class AddFriendRequest { public string FriendPlayFabId; }
	public class AddFriendResult { public bool Created; }
	public class RemoveFriendRequest { public string FriendPlayFabId; }
	public class RemoveFriendResult { }
	public class SetFriendTagsRequest { public string FriendPlayFabId; public List<string> Tags; }
	public class SetFriendTagsResult { }
}
