// Stand-in for PlayFab SDK's PlayFabClientAPI: each call is done when sent by this machine's stand-in backend
// (StandInStore), which reloads the shared store file, does the call's work on it and writes it back; the answer
// (the callback) comes on a later frame.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine.StandIn;

namespace PlayFab
{
	/// <summary>
	/// Every public call hands a small work delegate to Call, which loads the store, finds the
	/// logged-in player through the static session, runs the work, saves when the call writes, and
	/// posts the answer a frame later. The login methods set session, so other calls fail with
	/// NotAuthenticated until one succeeds. Unlike the SDK, nothing goes over the network.
	/// </summary>
	public static class PlayFabClientAPI
	{
		// The daily check-in currencies the title defines: rd (check-ins available) recharges to 1 each new UTC day,
		// rw (days passed in the check-in window) goes up by one each new UTC day.
		const string kRechargeCurrency = "rd";
		const string kDayCounterCurrency = "rw";

		/// <summary>The PlayFabId this process is logged in as.</summary>
		static string session;

		internal class StandInError : Exception
		{
			public PlayFabError error;
			public StandInError(PlayFabErrorCode code, string message) : base(message) { error = new PlayFabError(code, message); }
		}

		delegate TResult Work<TResult>(StandInStore store, StandInPlayer me);

		/// <summary>
		/// Only StandInError reaches errorCallback; any other exception from the work escapes the
		/// public method at once, whereas the SDK reports request failures through the error
		/// callback.
		/// </summary>
		static void Call<TResult>(bool needsLogin, bool writes, Work<TResult> work, Action<TResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			// The request reaches the backend when it is sent (so a save sent as the app leaves is kept); only the
			// answer waits for a later frame.
			TResult result = default(TResult);
			PlayFabError error = null;
			try {
				var store = StandInStore.Load();
				StandInPlayer me = store.Player(session);
				if (needsLogin && me == null)
					throw new StandInError(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
				result = work(store, me);
				if (writes)
					store.Save();
			} catch (StandInError e) {
				error = e.error;
			}
			Player.RunNextFrame(() => {
				if (error != null) {
					if (errorCallback != null)
						errorCallback(error);
				} else if (resultCallback != null) {
					resultCallback(result);
				}
			});
		}

		#region Login and linking

		/// <summary>
		/// The login id string itself is stored and matched, so the same token always finds the
		/// same player; the SDK checks Google and Facebook tokens with those services. The result
		/// holds only PlayFabId, without the SDK's SessionTicket or NewlyCreated.
		/// </summary>
		static LoginResult Login(StandInStore store, string id, bool? createAccount, Func<StandInPlayer, string> idOf, Action<StandInPlayer> assign)
		{
			if (String.IsNullOrEmpty(id))
				throw new StandInError(PlayFabErrorCode.AccountNotFound, "No login id given");
			string playFabId = store.FindPlayerId(p => idOf(p) == id);
			if (playFabId == null) {
				if (createAccount != true)
					throw new StandInError(PlayFabErrorCode.AccountNotFound, "User not found");
				playFabId = store.NewPlayerId();
				var player = new StandInPlayer { created = DateTime.UtcNow.ToString("o") };
				assign(player);
				store.players[playFabId] = player;
			}
			session = playFabId;
			return new LoginResult { PlayFabId = playFabId };
		}

		/// <summary>
		/// There is no ForceLink here: an id held by another player always fails, where the SDK can
		/// move it when ForceLink is set.
		/// </summary>
		static T Link<T>(StandInStore store, StandInPlayer me, string id, Func<StandInPlayer, string> idOf, Action<StandInPlayer, string> assign) where T : new()
		{
			if (String.IsNullOrEmpty(id))
				throw new StandInError(PlayFabErrorCode.AccountNotFound, "No account id given");
			string owner = store.FindPlayerId(p => idOf(p) == id);
			if (owner != null && owner != session)
				throw new StandInError(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "That account is already linked to another player");
			if (idOf(me) != null && idOf(me) != id)
				throw new StandInError(PlayFabErrorCode.AccountAlreadyLinked, "This player is already linked to another account of that kind");
			assign(me, id);
			return new T();
		}

		static T Unlink<T>(StandInPlayer me, Func<StandInPlayer, string> idOf, Action<StandInPlayer, string> assign) where T : new()
		{
			if (idOf(me) == null)
				throw new StandInError(PlayFabErrorCode.AccountNotLinked, "No account of that kind is linked to this player");
			assign(me, null);
			return new T();
		}

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(false, true, (store, me) => Login(store, request.CustomId, request.CreateAccount, p => p.customId, p => p.customId = request.CustomId), resultCallback, errorCallback);
		}

		public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(false, true, (store, me) => Login(store, request.PlayerId, request.CreateAccount, p => p.gameCenterId, p => p.gameCenterId = request.PlayerId), resultCallback, errorCallback);
		}

		public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(false, true, (store, me) => Login(store, request.AccessToken, request.CreateAccount, p => p.googleId, p => p.googleId = request.AccessToken), resultCallback, errorCallback);
		}

		public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(false, true, (store, me) => Login(store, request.AccessToken, request.CreateAccount, p => p.facebookId, p => p.facebookId = request.AccessToken), resultCallback, errorCallback);
		}

		public static void LinkGameCenterAccount(LinkGameCenterAccountRequest request, Action<LinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => Link<LinkGameCenterAccountResult>(store, me, request.GameCenterId, p => p.gameCenterId, (p, id) => p.gameCenterId = id), resultCallback, errorCallback);
		}

		public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => Link<LinkGoogleAccountResult>(store, me, request.AccessToken, p => p.googleId, (p, id) => p.googleId = id), resultCallback, errorCallback);
		}

		public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => Link<LinkFacebookAccountResult>(store, me, request.AccessToken, p => p.facebookId, (p, id) => p.facebookId = id), resultCallback, errorCallback);
		}

		public static void UnlinkGameCenterAccount(UnlinkGameCenterAccountRequest request, Action<UnlinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => Unlink<UnlinkGameCenterAccountResult>(me, p => p.gameCenterId, (p, id) => p.gameCenterId = id), resultCallback, errorCallback);
		}

		public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request, Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => Unlink<UnlinkGoogleAccountResult>(me, p => p.googleId, (p, id) => p.googleId = id), resultCallback, errorCallback);
		}

		public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => Unlink<UnlinkFacebookAccountResult>(me, p => p.facebookId, (p, id) => p.facebookId = id), resultCallback, errorCallback);
		}

		#endregion

		#region Account

		/// <summary>
		/// Only TitleDisplayName picks another player; the SDK's PlayFabId, Username and Email
		/// lookups are not handled, and the answer holds only the id and display name.
		/// </summary>
		public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, false, (store, me) => {
				string playFabId = session;
				if (request.TitleDisplayName != null) {
					playFabId = store.FindPlayerId(p => p.displayName != null && String.Equals(p.displayName, request.TitleDisplayName, StringComparison.OrdinalIgnoreCase));
					if (playFabId == null)
						throw new StandInError(PlayFabErrorCode.AccountNotFound, "User not found");
				}
				return new GetAccountInfoResult {
					AccountInfo = new UserAccountInfo {
						PlayFabId = playFabId,
						TitleInfo = new UserTitleInfo { DisplayName = store.players[playFabId].displayName }
					}
				};
			}, resultCallback, errorCallback);
		}

		/// <summary>
		/// No length check on the name, unlike PlayFab, which requires 3 to 25 characters.
		/// </summary>
		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => {
				string owner = store.FindPlayerId(p => p.displayName != null && String.Equals(p.displayName, request.DisplayName, StringComparison.OrdinalIgnoreCase));
				if (owner != null && owner != session)
					throw new StandInError(PlayFabErrorCode.UsernameNotAvailable, "Name not available");
				me.displayName = request.DisplayName;
				return new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName };
			}, resultCallback, errorCallback);
		}

		public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, false, (store, me) => {
				var pairs = new List<FacebookPlayFabIdPair>();
				if (request.FacebookIDs != null) {
					foreach (var facebookId in request.FacebookIDs)
						pairs.Add(new FacebookPlayFabIdPair { FacebookId = facebookId, PlayFabId = store.FindPlayerId(p => p.facebookId != null && p.facebookId == facebookId) });
				}
				return new GetPlayFabIDsFromFacebookIDsResult { Data = pairs };
			}, resultCallback, errorCallback);
		}

		public static void AndroidDevicePushNotificationRegistration(AndroidDevicePushNotificationRegistrationRequest request, Action<AndroidDevicePushNotificationRegistrationResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => {
				me.pushToken = request.DeviceToken;
				return new AndroidDevicePushNotificationRegistrationResult();
			}, resultCallback, errorCallback);
		}

		#endregion

		#region Title and user data

		/// <summary>
		/// Every title data key is returned; the SDK applies the request's Keys filter.
		/// </summary>
		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, false, (store, me) => new GetTitleDataResult { Data = StandInStore.TitleData() }, resultCallback, errorCallback);
		}

		/// <summary>A player's own data in full; another player's (by PlayFabId) only its Public records.</summary>
		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			// Keys and IfChangedFromDataVersion are not applied, and records carry only Value,
			// without the SDK's LastUpdated and Permission.
			Call(true, false, (store, me) => {
				var target = request.PlayFabId == null ? me : store.Player(request.PlayFabId);
				if (target == null)
					throw new StandInError(PlayFabErrorCode.AccountNotFound, "User not found");
				var data = new Dictionary<string, UserDataRecord>();
				foreach (var pair in target.data) {
					if (target == me || pair.Value.permission == UserDataPermission.Public.ToString())
						data[pair.Key] = new UserDataRecord { Value = pair.Value.value };
				}
				return new GetUserDataResult { Data = data };
			}, resultCallback, errorCallback);
		}

		/// <summary>Sets each key with the request's permission (Private unless given); a null value or a key in KeysToRemove removes it.</summary>
		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => {
				if (request.Data != null) {
					foreach (var pair in request.Data) {
						if (pair.Value == null)
							me.data.Remove(pair.Key);
						else
							StandInCloudScript.SetData(me, pair.Key, pair.Value, request.Permission ?? UserDataPermission.Private);
					}
				}
				if (request.KeysToRemove != null) {
					foreach (var key in request.KeysToRemove)
						me.data.Remove(key);
				}
				return new UpdateUserDataResult();
			}, resultCallback, errorCallback);
		}

		#endregion

		#region Friends

		/// <summary>The native friends list with the tags set on each; a friend linked to Facebook carries its Facebook id when asked for.</summary>
		public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			// Only native friends are listed, with FacebookInfo added to them; with
			// IncludeFacebookFriends the SDK also lists Facebook friends who play the title.
			// FullName is never set.
			Call(true, false, (store, me) => {
				var friends = new List<FriendInfo>();
				foreach (var pair in me.friends) {
					var friend = store.Player(pair.Key);
					if (friend == null)
						continue;
					var info = new FriendInfo { FriendPlayFabId = pair.Key, Tags = new List<string>(pair.Value) };
					if (request.IncludeFacebookFriends == true && friend.facebookId != null)
						info.FacebookInfo = new UserFacebookInfo { FacebookId = friend.facebookId };
					friends.Add(info);
				}
				return new GetFriendsListResult { Friends = friends };
			}, resultCallback, errorCallback);
		}

		public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => {
				if (store.Player(request.FriendPlayFabId) == null || request.FriendPlayFabId == session)
					throw new StandInError(PlayFabErrorCode.AccountNotFound, "User not found");
				if (me.friends.ContainsKey(request.FriendPlayFabId))
					return new AddFriendResult { Created = false };
				me.friends[request.FriendPlayFabId] = new List<string>();
				return new AddFriendResult { Created = true };
			}, resultCallback, errorCallback);
		}

		public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => {
				me.friends.Remove(request.FriendPlayFabId);
				return new RemoveFriendResult();
			}, resultCallback, errorCallback);
		}

		public static void SetFriendTags(SetFriendTagsRequest request, Action<SetFriendTagsResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => {
				if (request.FriendPlayFabId == null || !me.friends.ContainsKey(request.FriendPlayFabId))
					throw new StandInError(PlayFabErrorCode.AccountNotFound, "That player is not on the friends list");
				me.friends[request.FriendPlayFabId] = request.Tags == null ? new List<string>() : new List<string>(request.Tags);
				return new SetFriendTagsResult();
			}, resultCallback, errorCallback);
		}

		#endregion

		#region Virtual currency

		static void Recharge(StandInPlayer me)
		{
			DateTime today = DateTime.UtcNow.Date;
			if (me.currencyDay == null) {
				me.currency[kRechargeCurrency] = 1;
				me.currency[kDayCounterCurrency] = 1;
			} else {
				int days = (int) (today - DateTime.Parse(me.currencyDay, System.Globalization.CultureInfo.InvariantCulture)).TotalDays;
				if (days > 0) {
					me.currency[kRechargeCurrency] = 1;
					me.currency[kDayCounterCurrency] = Balance(me, kDayCounterCurrency) + days;
				}
			}
			me.currencyDay = today.ToString("yyyy-MM-dd");
		}

		static int Balance(StandInPlayer me, string currency)
		{
			int balance;
			me.currency.TryGetValue(currency, out balance);
			return balance;
		}

		/// <summary>
		/// Only VirtualCurrency is filled; the SDK also answers Inventory and recharge times.
		/// </summary>
		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => {
				Recharge(me);
				return new GetUserInventoryResult { VirtualCurrency = new Dictionary<string, int>(me.currency) };
			}, resultCallback, errorCallback);
		}

		/// <summary>
		/// PlayFab also reports the new Balance and refuses this client call unless the title
		/// allows it; here any amount is added.
		/// </summary>
		public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => {
				Recharge(me);
				me.currency[request.VirtualCurrency] = Balance(me, request.VirtualCurrency) + request.Amount;
				return new ModifyUserVirtualCurrencyResult { BalanceChange = request.Amount };
			}, resultCallback, errorCallback);
		}

		public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => {
				Recharge(me);
				int balance = Balance(me, request.VirtualCurrency);
				if (balance < request.Amount)
					throw new StandInError(PlayFabErrorCode.InsufficientFunds, "Insufficient " + request.VirtualCurrency);
				me.currency[request.VirtualCurrency] = balance - request.Amount;
				return new ModifyUserVirtualCurrencyResult { BalanceChange = -request.Amount };
			}, resultCallback, errorCallback);
		}

		#endregion

		#region Cloud script

		public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call(true, true, (store, me) => StandInCloudScript.Run(store, session, request.FunctionName, request.FunctionParameter), resultCallback, errorCallback);
		}

		#endregion
	}
}
