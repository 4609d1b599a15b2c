// Stand-in for PlayFab SDK's ClientModels: requests and results for login, account linking, account info and display names.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class LoginWithCustomIDRequest { public string TitleId; public bool? CreateAccount; public string CustomId; }
	public class LoginWithGameCenterRequest { public string TitleId; public bool? CreateAccount; public string PlayerId; }
	public class LoginWithGoogleAccountRequest { public string TitleId; public bool? CreateAccount; public string AccessToken; }
	/// <summary>
	/// This request has no TitleId here, unlike the SDK's LoginWithFacebookRequest, which has one
	/// like the other login requests.
	/// </summary>
	public class LoginWithFacebookRequest { public bool? CreateAccount; public string AccessToken; }
	/// <summary>
	/// Only PlayFabId is kept here; the SDK's LoginResult also carries the session ticket and
	/// whether the account was newly created.
	/// </summary>
	public class LoginResult { public string PlayFabId; }

	public class LinkGameCenterAccountRequest { public string GameCenterId; }
	public class LinkGameCenterAccountResult { }
	public class LinkGoogleAccountRequest { public string AccessToken; }
	public class LinkGoogleAccountResult { }
	public class LinkFacebookAccountRequest { public string AccessToken; }
	public class LinkFacebookAccountResult { }

	public class UnlinkGameCenterAccountRequest { }
	public class UnlinkGameCenterAccountResult { }
	public class UnlinkGoogleAccountRequest { }
	public class UnlinkGoogleAccountResult { }
	public class UnlinkFacebookAccountRequest { }
	public class UnlinkFacebookAccountResult { }

	public class GetAccountInfoRequest { public string TitleDisplayName; }
	public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
	public class UserAccountInfo { public string PlayFabId; public UserTitleInfo TitleInfo; }
	public class UserTitleInfo { public string DisplayName; }

	public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
	public class UpdateUserTitleDisplayNameResult { public string DisplayName; }

	public class GetPlayFabIDsFromFacebookIDsRequest { public List<string> FacebookIDs; }
	public class GetPlayFabIDsFromFacebookIDsResult { public List<FacebookPlayFabIdPair> Data; }
	public class FacebookPlayFabIdPair { public string FacebookId; public string PlayFabId; }

	public class AndroidDevicePushNotificationRegistrationRequest { public string DeviceToken; }
	public class AndroidDevicePushNotificationRegistrationResult { }
}
