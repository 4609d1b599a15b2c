/*
 * Signs the player in to PlayFab with a device identifier or a linked Game Center or Google Play
 * account. It then loads title data and friends, checks the game version against title data,
 * downloads a CSV manifest of config files and A/B experiment variants, and fetches asset bundles.
 * LoadingCoRoutine drives this sequence: it starts each asynchronous call and polls the loggingIn,
 * loadingTitleData and loadingFriends flags, which the calls clear in both their success and error
 * callbacks. Experiment groups, the linked platform id and account info are kept in PlayerPrefs so
 * later launches reuse them. Downloads live in persistentDataPath under names built from base
 * name, scope and schema version; the GetLatestVersion methods pick the newest by sorted name, and
 * LoadAsset resolves assets through the bundle maps before falling back to Resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

using GooglePlayGames;

using PlayFab;
using PlayFab.ClientModels;

using SimpleJson = PlayFab.SimpleJson;

using System.Text;
using System.IO;

using UnityEngine.SceneManagement;
using GooglePlayGames.BasicApi;

/// <summary>
/// Holds the login, loading and file state shared by the methods below. The public flags let other
/// code see how far loading got once the LoginAndLoad callback has fired.
/// </summary>
public class BackendManager : Singleton<BackendManager>
{
	public const string SAVE_DATA_KEY = "CloudSaveV1";
	private const string TITLE_ID = "YOUR_PLAYFAB_TITLE_ID";
	/// <summary>
	/// Compared with the title data values min_version and max_version as a plain string, so the
	/// fixed-width date layout keeps the order. For example, against "2016.10.01.0" it compares
	/// lower and counts as below.
	/// </summary>
	public const string GAME_VERSION = "2016.09.01.1";
	/// <summary>
	/// Part of both the manifest file name and every config file name prefix, so changing it makes
	/// earlier downloaded configs stop matching and be ignored.
	/// </summary>
	public const string SCHEMA_VERSION = "11";
	/// <summary>
	/// Prefix component for downloaded asset bundle files, used in GetLatestVersionOfAssetBundle.
	/// </summary>
	public const string ASSET_SCHEMA_VERSION = "10";
	/// <summary>
	/// Combined with SCOPE into the title data key of the live events JSON, e.g.
	/// "live_events_production2".
	/// </summary>
	public const string LIVE_EVENTS_SCHEMA_VERSION = "2";
	/// <summary>
	/// Appears in the manifest name, in the config and bundle file prefixes and in the live events
	/// key.
	/// </summary>
	public const string SCOPE = "production";

	/// <summary>
	/// The manifest is fetched from here as "manifest-" + SCOPE + "-" + SCHEMA_VERSION + ".csv".
	/// </summary>
	public const string BASE_URL = "https://midania.s3.amazonaws.com/test/politicats/";
	
	/// <summary>
	/// Receives the UI prompts: platform nag, platform mismatch, version warnings and game reset.
	/// It must be assigned before login or the version checks reach those calls, since they use it
	/// directly.
	/// </summary>
	public IBackendDelegate backendDelegate;

	public string playfabID;

	/// <summary>
	/// Each of these is set when an asynchronous request starts and cleared in both its success and
	/// error callbacks; LoadingCoRoutine polls them once per frame to wait.
	/// </summary>
	private bool loggingIn;
	private bool loadingTitleData;
	private bool loadingPlayerSave;
	private bool loadingFriends;

	/// <summary>
	/// Set only after a PlayFab login succeeds, including after a fallback to device login.
	/// </summary>
	public bool loggedIn;
	public bool titleDataLoaded;
	public bool playerSaveLoaded;

	/// <summary>
	/// Set by LoadingCoRoutine when GAME_VERSION sorts below min_version or max_version
	/// respectively.
	/// </summary>
	public bool belowMinVersion;
	public bool belowNewestVersion;

	/// <summary>
	/// Raw title key/value data from PlayFab; stays null until the first successful LoadTitleData.
	/// </summary>
	public Dictionary<string, string> titleData;
	/// <summary>
	/// Keyed by bundle name, which is the part of the downloaded file name before the first '-'.
	/// </summary>
	public Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

	/// <summary>
	/// Shared by DownloadFiles and DownloadFile: set to the batch size, then decremented once per
	/// finished download, whether it failed or not.
	/// </summary>
	public int configFilesRemaining;

	/// <summary>
	/// Maps a config csv base name to its experiment; filled by ProcessManifest or restored by
	/// LoadExpDataFromPrefs.
	/// </summary>
	public Dictionary<string, string> csvToExpMap;
	/// <summary>
	/// Maps an experiment to the player's assigned group; it is always filled alongside csvToExpMap
	/// so every experiment found there has an entry here.
	/// </summary>
	public Dictionary<string, string> experimentToGroupMap;
	/// <summary>
	/// Built from the "assets" config by ProcessAssets: file base name to bundle name, and file
	/// base name to a Resources path used when the bundle lacks the asset.
	/// </summary>
	public Dictionary<string, string> fileToBundleMap;
	public Dictionary<string, string> fileToFallbacksMap;

	/// <summary>
	/// A copy of the last dictionary given to SetPublicInfo.
	/// </summary>
	public Dictionary<string, string> publicInfo;

	/// <summary>
	/// Last user data fetched by LoadRemote.
	/// </summary>
	public Dictionary<string, UserDataRecord> playfabUserData;
	/// <summary>
	/// When set, the next SaveRemote also removes the admin edits key; it is cleared only after
	/// that save succeeds.
	/// </summary>
	public bool clearAdminEdits;

	public delegate void BackendCallback<T>(T obj);

	#region Initial methods

	/// <summary>
	/// base.Awake runs first. The Play Games platform is configured and activated before anything
	/// touches Social.localUser, and the PlayFab title id is set before any PlayFab request.
	/// </summary>
	protected override void Awake()
	{

		base.Awake();
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().RequireGooglePlus().Build();
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.DebugLogEnabled = true;

		PlayGamesPlatform.Activate();
		PlayFabSettings.TitleId = TITLE_ID;

	}

	#endregion

	#region Device system info

	/// <summary>
	/// This device identifier is the CustomId for device logins, so the same device returns to the
	/// same PlayFab account.
	/// </summary>
	public string UniqueId()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	/// <summary>
	/// Returns at once. The callback fires later with false only when the game is below
	/// min_version; otherwise it fires with true, even if login failed.
	/// </summary>
	public void LoginAndLoad(BackendCallback<bool> callback)
	{
		StartCoroutine(LoadingCoRoutine(callback));
	}

	/// <summary>
	/// In the scene with this name, login, the manifest and bundle downloads are all skipped.
	/// </summary>
	public bool IsMainScene() {
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "CatClicker";
	}

	#endregion
	
	#region Login stuff

	/// <summary>
	/// Keeps a JSON object in PlayerPrefs "accountInfo" mapping PlayFab ID to the identifier used
	/// to log in. A missing or unparsable value starts a fresh object. A value that parses but is
	/// not an object leaves accountInfo null, and then nothing is written. Nothing is written while
	/// playfabID is empty. PlayerPrefs.Save is not called here.
	/// </summary>
	private void SaveAccountInfo(string identifier) {
		string accountInfoRaw = PlayerPrefs.GetString("accountInfo");
		IDictionary<string, object> accountInfo;
		object parsed;

		if (!String.IsNullOrEmpty(accountInfoRaw) && SimpleJson.TryDeserializeObject(accountInfoRaw, out parsed)) {
			accountInfo = parsed as IDictionary<string, object>;
		} else {
			accountInfo = new Dictionary<string, object>();
		}

		if (accountInfo != null && !String.IsNullOrEmpty(playfabID)) {
			accountInfo[playfabID] = identifier;
			PlayerPrefs.SetString("accountInfo", SimpleJson.SerializeObject(accountInfo));
		}
	}

	/// <summary>
	/// Order of checks: main scene, then a pending Facebook unlink, then the stored platform id.
	/// With no stored id it uses device login; with an unauthenticated user it authenticates first;
	/// a different user triggers the mismatch prompt; a matching user uses platform login.
	/// </summary>
	public void Login(BackendCallback<bool> callback)
	{
		loggingIn = true;

		// Login is skipped and reported as failure, so LoadingCoRoutine skips title data and
		// friends.
		if (IsMainScene()) {
			loggingIn = false;
			if (callback != null)
				callback(false);
			return;
		}

		string fbTokenToUnlink = PlayerPrefs.GetString("unlinkFacebookToken", null);
		if (!String.IsNullOrEmpty(fbTokenToUnlink)) {
			Debug.Log("FB token detected, attempting to log in to unlink");
			// The key is removed and saved before the unlink so the recursive Login below does not
			// find the same token again. A failed unlink is recorded under "unlinkFBError".
			PlayerPrefs.DeleteKey("unlinkFacebookToken");
			PlayerPrefs.Save();

			Singleton<FriendManager>.instance.UnlinkFacebookAccount(fbTokenToUnlink, delegate(bool unlinkResult) {
				if (!unlinkResult) {
					PlayerPrefs.SetString("unlinkFBError", fbTokenToUnlink);
				}
				Login (callback);
			});

			return;
		}

		// gamePlatformId is written only after a successful link or after the player picks
		// "switch" on a mismatch.
		string prefId = PlayerPrefs.GetString("gamePlatformId", null);
		if (String.IsNullOrEmpty(prefId)) {
			Debug.Log("No game platform found in PlayerPrefs, logging in with device");
			LoginWithCustomId(callback);
		} else if (Social.localUser == null || !Social.localUser.authenticated) {
			Debug.Log("Game platform found in PlayerPrefs and user is NOT logged in, attempting to auth...");
			// A failed authentication falls back to device login instead of failing the login.
			Social.localUser.Authenticate(delegate(bool authResult) {
				if (!authResult) {
					LoginWithCustomId(callback);
				} else if (Social.localUser.id != prefId) {
					// Only the "keep" answer reaches this callback, and it continues with device
					// login; the "switch" answer resets the game instead.
					GamePlatformMismatch(delegate(bool keep) { LoginWithCustomId(callback); });
				} else {
					LoginWithPlatform(callback);
				}
			});
		} else if (Social.localUser.id != prefId) {
			GamePlatformMismatch(delegate(bool keep) { LoginWithCustomId(callback); });
		} else {
			Debug.Log("Game platform found in PlayerPrefs, logging in with it...");
			LoginWithPlatform(callback);
		}
	}

	
	/// <summary>
	/// Runs after a device login. It links right away when the platform user is already
	/// authenticated. Otherwise it asks once while "gamePlatformNag" is 1, and in every other case
	/// it continues with true.
	/// </summary>
	private void CheckForGamePlatform(BackendCallback<bool> callback)
	{
		if (Social.localUser != null && Social.localUser.authenticated)
		{
			Debug.Log("Checking for game platform: user is already logged into service. Linking...");

			LinkGamePlatform(callback);
			
		}
		else if (!Application.isEditor && PlayerPrefs.GetInt("gamePlatformNag") == 1 && Social.localUser != null && !Application.isEditor)
		{
			// The flag is cleared and saved before the prompt, so the question is not repeated on
			// later logins whatever the answer.
			PlayerPrefs.SetInt("gamePlatformNag", 0);
			PlayerPrefs.Save();

			// Declining the prompt or failing authentication still reports true, so login goes on
			// unlinked.
			backendDelegate.AskForGamePlatformLogin(delegate(bool result) {
				if (result)
				{
					Social.localUser.Authenticate(delegate(bool authResult) {
						if (authResult)
						{
							LinkGamePlatform(callback);
						}
						else
						{
							if (callback != null)
								callback(true);
						}
					});
				}
				else
				{
					if (callback != null)
						callback(true);
				}
			});
		}
		else {
			Debug.Log("Checking for game platform: User is not logged into platform, can sync in settings.");
			if (callback != null)
				callback(true);
		}
	}
	
	/// <summary>
	/// Links the authenticated platform account to the current PlayFab account. On success it
	/// stores the platform id, so the next Login takes the LoginWithPlatform path.
	/// </summary>
	public void LinkGamePlatform(BackendCallback<bool> callback)
	{
		if (Social.Active is GameCenterPlatform)
		{
			LinkGameCenterAccountRequest request = new LinkGameCenterAccountRequest
			{
				GameCenterId = Social.localUser.id, 
			};
			PlayFabClientAPI.LinkGameCenterAccount(request, result => {
				Debug.Log("Successfully linked game center account to playfab account");
				PlayerPrefs.SetString("gamePlatformId", Social.localUser.id);
				PlayerPrefs.Save();
				if (callback != null)
					callback(true);
			}, delegate(PlayFabError error) {
				LinkGamePlatformError(error, callback);
			});
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			// Google linking needs an access token, which may not be ready yet, hence the polling
			// coroutine.
			StartCoroutine (GetGoogleAccessToken(delegate (string accessToken) {
				if (accessToken != null) {
					Debug.Log ("Attempting to link with Google play access token");
					LinkGoogleAccountRequest request = new LinkGoogleAccountRequest () {
						AccessToken = accessToken,
					};
					PlayFabClientAPI.LinkGoogleAccount (request, result => {
						Debug.Log ("Successfully linked google account to playfab account");
						PlayerPrefs.SetString ("gamePlatformId", Social.localUser.id);
						PlayerPrefs.Save ();
						if (callback != null)
							callback (true);
					}, delegate(PlayFabError error) {
						LinkGamePlatformError (error, callback);
					});
				} else {
					Debug.Log ("Google Access token is null. Aborting....");
					if (callback != null)
						callback (false);
				}
			}));
		}
		else
		{
			// Other platforms cannot be linked and report false.
			Debug.Log("Unsupported social platform: " + Social.Active.GetType().Name);
			callback(false);
		}
	}

	/// <summary>
	/// Polls for the Play Games token up to six more times, 0.5 s apart, so about 3 s at most, then
	/// passes the token or null.
	/// </summary>
	private IEnumerator GetGoogleAccessToken(BackendCallback<string> callback)
	{
		string accessToken = null;
		int tries = 0;
		accessToken = PlayGamesPlatform.Instance.GetAccessToken();
		while (accessToken == null && tries < 6)
		{
			yield return new WaitForSeconds(0.5f);
			tries +=1;
			accessToken = PlayGamesPlatform.Instance.GetAccessToken();
		};
		callback(accessToken);
	}

	
	/// <summary>
	/// AccountAlreadyLinked leads to the mismatch prompt. LinkedAccountAlreadyClaimed reports true
	/// so login continues without a link. Any other error reports false.
	/// </summary>
	private void LinkGamePlatformError(PlayFabError error, BackendCallback<bool> callback)
	{
		if (error.Error == PlayFabErrorCode.AccountAlreadyLinked)
		{
			Debug.Log("Playfab account already linked to another platform account");
			GamePlatformMismatch(callback);

		}
		else if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
		{
			Debug.Log("Platform account already linked to another playfab account");
			if (callback != null)
				callback(true);
		}
		else
		{
			Debug.Log("LinkPlatformError: " + error.ErrorMessage);
			if (callback != null)
				callback(false);
		}
	}

	/// <summary>
	/// Switch stores the platform id and resets to load its cloud save; keep forgets the platform
	/// id and goes on through keepCallback, so loading does not wait forever.
	/// </summary>
	private void GamePlatformMismatch(BackendCallback<bool> keepCallback)
	{
		// The delegate passes true for "switch" and false for "keep".
		backendDelegate.GameLinkedToDifferentPlatformId(delegate(bool result) {
			if (result)
			{
				PlayerPrefs.SetString("gamePlatformId", Social.localUser.id);
				// "remoteOverride" is set for the code that runs after ResetGame; keepCallback is
				// not called on this path.
				PlayerPrefs.SetInt("remoteOverride", 1);
				PlayerPrefs.Save();
				backendDelegate.ResetGame();
			}
			else
			{
				PlayerPrefs.DeleteKey("gamePlatformId");
				PlayerPrefs.Save();
				PlayerPrefs.SetInt("localOverride", 1);
				if (keepCallback != null)
					keepCallback(true);
			}
		});
	}

	/// <summary>
	/// Uses CreateAccount, so a device seen for the first time gets a new PlayFab account. loggedIn
	/// is set only after CheckForGamePlatform finishes, and the link result is not passed on: a
	/// successful login reports true either way.
	/// </summary>
	private void LoginWithCustomId(BackendCallback<bool> callback)
	{
		LoginWithCustomIDRequest request = new LoginWithCustomIDRequest
		{
			TitleId = TITLE_ID,
			CreateAccount = true,
			CustomId = UniqueId()
		};
		Debug.Log("Logging in with ID " + UniqueId());
		PlayFabClientAPI.LoginWithCustomID(request, result =>
		{
			playfabID = result.PlayFabId;
			SaveAccountInfo(UniqueId());
			Debug.Log("Successfully logged in. PlayFab ID: " + playfabID);
			
			// Check for game platform
			CheckForGamePlatform(delegate(bool linkResult) {
				loggedIn = true;
				loggingIn = false;
				if (callback != null)
					callback(true);
			});
		},
		delegate(PlayFabError error)
		{
			Debug.Log("ERROR logging in player:");
			Debug.Log(error.ErrorMessage);
			// loggingIn must be cleared on failure too, or LoadingCoRoutine would wait forever.
			loggingIn = false;
			if (callback != null)
				callback(false);
		});
	}

	/// <summary>
	/// Any PlayFab error here falls back to device login, so a failed platform login can still end
	/// logged in under the device account.
	/// </summary>
	private void LoginWithPlatform(BackendCallback<bool> callback)
	{
		if (Social.Active is GameCenterPlatform)
		{
			Debug.Log("Logging in with GameCenter ID " + Social.localUser.id);
			LoginWithGameCenterRequest request = new LoginWithGameCenterRequest
			{
				TitleId = TITLE_ID,
				CreateAccount = true,
				PlayerId = Social.localUser.id
			};
			PlayFabClientAPI.LoginWithGameCenter(request, result =>
			{
				playfabID = result.PlayFabId;
				// Game Center stores the player id as the account identifier.
				SaveAccountInfo(Social.localUser.id);
				Debug.Log("Successfully logged in through Game Center. PlayFab ID: " + playfabID);
				loggedIn = true;
				loggingIn = false;
				if (callback != null)
					callback(true);
			},
			delegate(PlayFabError error)
			{
				Debug.Log("ERROR logging in player:");
				Debug.Log(error.ErrorMessage);
				LoginWithCustomId(callback);
			});
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			Debug.Log("Logging in with GooglePlay ID " + Social.localUser.id);
			StartCoroutine (GetGoogleAccessToken (delegate (string accessToken) {
				if (accessToken != null) {
					Debug.Log ("Google access token acquired");
					LoginWithGoogleAccountRequest request = new LoginWithGoogleAccountRequest () {
						TitleId = TITLE_ID,
						CreateAccount = true,
						AccessToken = accessToken
					};
					PlayFabClientAPI.LoginWithGoogleAccount (request, result => {
						playfabID = result.PlayFabId;
						// On Android the identifier stored for this account is the access token,
						// not the player id.
						SaveAccountInfo(accessToken);
						Debug.Log ("Successfully logged in through Google Play. PlayFab ID: " + playfabID);
						loggedIn = true;
						loggingIn = false;
						if (callback != null)
							callback (true);
					},
						delegate(PlayFabError error) {
					Debug.Log ("ERROR logging in player:");
					Debug.Log (error.ErrorMessage);
					LoginWithCustomId (callback);
				});
				} else {
					Debug.Log ("Failed to acquired Google access token. Logging in with device");
					LoginWithCustomId (callback);
				}
			}));
		}
		else
		{
			Debug.Log("Unsupported social platform: " + Social.Active.GetType().Name);
			callback(false);
		}
	}
	
	/// <summary>
	/// The stored platform id is removed first, without PlayerPrefs.Save. Later logins then use the
	/// device path even if the unlink request fails.
	/// </summary>
	public void UnlinkGamePlatform(BackendCallback<bool> callback)
	{
		PlayerPrefs.DeleteKey("gamePlatformId");

		if (Social.Active is GameCenterPlatform)
		{
			UnlinkGameCenterAccountRequest request = new UnlinkGameCenterAccountRequest();
			PlayFabClientAPI.UnlinkGameCenterAccount(request, result =>
			{
				Debug.Log("Successfully unlinked Game Center account");
				if (callback != null)
					callback(true);
			},
			delegate(PlayFabError error)
			{
				Debug.Log("ERROR unlinking account:");
				Debug.Log(error.ErrorMessage);
				if (callback != null)
					callback(false);
			});
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			UnlinkGoogleAccountRequest request = new UnlinkGoogleAccountRequest();
			PlayFabClientAPI.UnlinkGoogleAccount(request, result =>
			{
				Debug.Log("Successfully unlinked Google account");
				if (callback != null)
					callback(true);
			},
			delegate(PlayFabError error)
			{
				Debug.Log("ERROR unlinking account:");
				Debug.Log(error.ErrorMessage);
				if (callback != null)
					callback(false);
			});
		}
		else
		{
			callback(false);
		}
	}
	#endregion
	
	#region Title Data stuff
	/// <summary>
	/// On success titleData is replaced wholesale. On failure an earlier titleData and
	/// titleDataLoaded stay as they were.
	/// </summary>
	public void LoadTitleData(BackendCallback<bool> callback)
	{
		loadingTitleData = true;
		GetTitleDataRequest request = new GetTitleDataRequest();
		PlayFabClientAPI.GetTitleData(request, result =>
		{
			Debug.Log("Title data loaded successfully");
			titleData = result.Data;
			titleDataLoaded = true;
			loadingTitleData = false;
			if (callback != null)
				callback(true);
		},
		delegate(PlayFabError error)
		{
			Debug.Log("ERROR getting titleData:");
			Debug.Log(error.ErrorMessage);
			loadingTitleData = false;
			if (callback != null)
				callback(false);
		});
	}
	#endregion

	#region Friends stuff

	/// <summary>
	/// Passes FriendManager's result straight through and clears loadingFriends either way.
	/// </summary>
	public void LoadFriends(BackendCallback<bool> callback)
	{
		loadingFriends = true;
		
		Singleton<FriendManager>.instance.GetFriendData(delegate(bool result) {
			loadingFriends = false;
			if (result)
			{
				if (callback != null)
					callback(true);
			}
			else
			{
				if (callback != null)
					callback(false);
			}
		});
	}

	#endregion

	#region Downloading stuff
	
		
	/// <summary>
	/// Runs the whole startup: login, title data with friends, live events, version gates, manifest
	/// and configs, then asset bundles. The callback gets false only at the min_version gate.
	/// </summary>
	private IEnumerator LoadingCoRoutine(BackendCallback<bool> callback)
	{
		// Login is given no callback; progress is read from loggingIn, which every login path
		// clears when it finishes.
		Login(null);
		while (loggingIn)
			yield return null;
		
		if (loggedIn)
		{
			// Both requests run at once, and the loop waits until both have cleared their flags.
			LoadTitleData(null);
			LoadFriends(null);
			
			while (loadingTitleData || loadingFriends)
				yield return null;

			object eventsObj;
			string eventJson;

			// The JSON under "live_events_production2" is handed to LiveEventsManager; a value
			// that is not a JSON object arrives there as null.
			if ((titleData != null) && titleData.TryGetValue("live_events_" + SCOPE + LIVE_EVENTS_SCHEMA_VERSION, out eventJson) && SimpleJson.TryDeserializeObject(eventJson, out eventsObj))
			{
			    Singleton<LiveEventsManager>.instance.ProcessLiveEvents(eventsObj as JsonObject);
			}
		}
		
		Debug.Log("Finished logging in and loading manifest...");

		bool useLocal = false;
		
		// Version gates run only when title data loaded; without it the game proceeds unchecked.
		if (titleDataLoaded)
		{
			string gameVersion = GetVersion();
			Debug.Log("Game version is: " + gameVersion);
			string versionStr;
			if (titleData.TryGetValue("min_version", out versionStr))
			{
				// Below the minimum, nothing is downloaded and the coroutine ends here.
				if (gameVersion.CompareTo(versionStr) < 0)
				{
					belowMinVersion = true;
					backendDelegate.GameBelowMinVersion();
					if (callback != null)
						callback(false);
					// DO NOT ALLOW CATCLICKER TO PROCEED IN THIS CASE
					yield break;
				}
			}
			if (titleData.TryGetValue("max_version", out versionStr))
			{
				// Below the newest version, it waits for the player to answer the delegate and
				// then continues whatever the answer.
				if (gameVersion.CompareTo(versionStr) < 0)
				{
					belowNewestVersion = true;
					bool waitingForResponse = true;
					backendDelegate.GameBelowNewestVersion(delegate(bool result) {
						waitingForResponse = false;
					});
					while (waitingForResponse)
						yield return null;
				}
			}
		}
		
		if (!useLocal && !IsMainScene())
		{
			// With the constants above the manifest name is "manifest-production-11.csv".
			string manifestUrl = BASE_URL + "manifest-" + SCOPE + "-" + SCHEMA_VERSION + ".csv";
			WWW www = new WWW(manifestUrl);
			yield return www;

			// A failed manifest leaves csvToExpMap null, which sends the code to the PlayerPrefs
			// restore below.
			if (www.error != null) 
			{
				Debug.Log("Error downloading manifest. " + www.error);
			} 
			else 
			{
				List<string> filesToDownload = ProcessManifest(www.text);
				yield return StartCoroutine(DownloadFiles(filesToDownload));
			}
		}
		// Null here means no manifest was processed on this run. Restoring the saved groups keeps
		// config lookups on the same experiment variants as before.
		if (csvToExpMap == null) {
			LoadExpDataFromPrefs();
		}
		
		List<string> requiredUrls;
		List<string> backgroundUrls;

		ProcessAssets(out requiredUrls, out backgroundUrls);

		// Required bundles are awaited before the callback. Background bundles are only started,
		// so they may still be downloading when the callback fires.
		if (!IsMainScene()) {
			Debug.Log("Downloading required asset bundles...");
			yield return StartCoroutine(DownloadFiles(requiredUrls));

			Debug.Log("Downloading non-required asset bundles...");
			StartCoroutine(DownloadFiles(backgroundUrls));
		}

		if (callback != null)
			callback(true);
	}
	
	/// <summary>
	/// Reads the "assets" config: each row gives a file, its bundle, the bundle link, an optional
	/// fallback and a required flag. Links are de-duplicated, and a link counts as required if any
	/// row using it is required. Links already on disk are loaded into loadedBundles; missing ones
	/// are returned for download as required or background.
	/// </summary>
	private void ProcessAssets(out List<string> requiredUrls, out List<string> backgroundUrls)
	{

		fileToBundleMap = new Dictionary<string, string>();
		fileToFallbacksMap = new Dictionary<string, string>();
		Dictionary<string, bool> urlDict = new Dictionary<string, bool>();
		List<string> urlList = new List<string>();

		CSVLoader.ReadCSVFromFile("assets", delegate(Dictionary<string, string> lineDict)
		    {
		        string file = Path.GetFileNameWithoutExtension(lineDict["file"]);
		        string bundle = lineDict["bundle"];
		        string bundleLink = lineDict["bundle_link"];
				string fallback = lineDict["fallback"];
		        // bool.Parse accepts only "true" or "false" (any case) and throws on anything
		        // else.
		        bool required = bool.Parse(lineDict["required"]);

				// "_PLATFORM_" in a link becomes "Android" on Android and "iOS" everywhere else.
				if (Application.platform == RuntimePlatform.Android) {
					bundleLink = bundleLink.Replace("_PLATFORM_", "Android");
				} else {
					bundleLink = bundleLink.Replace("_PLATFORM_", "iOS");
				}

		        fileToBundleMap[file] = bundle;
				if (fallback != null && fallback.Length > 0) {
					fileToFallbacksMap[file] = fallback;
				}
		        if (bundleLink.Length > 0)
		        {
		            bool currentRequired;
		            if (!urlDict.TryGetValue(bundleLink, out currentRequired))
		            {
		                // Not in dictionary
		                urlList.Add(bundleLink);
		            }
		            // currentRequired is false when the link is new. For example, rows with
		            // required false and then true for one link leave it true.
		            urlDict[bundleLink] = required || currentRequired;
		        }

		    }
		    );

		requiredUrls = new List<string>();
		backgroundUrls = new List<string>();
		for (int i=0, icount=urlList.Count; i<icount; ++i) {
			string newFileLink = urlList[i];
			// The local name is the last segment of the URL path, so any query string is ignored.
			string newFilename = Path.GetFileName(new Uri(newFileLink).AbsolutePath);

			if (!File.Exists(Application.persistentDataPath + Path.DirectorySeparatorChar + newFilename)) {
				Debug.Log("File does not exist: " + Application.persistentDataPath + Path.DirectorySeparatorChar + newFilename);
				if (urlDict[newFileLink]) {
					requiredUrls.Add(newFileLink);
				} else {
					backgroundUrls.Add(newFileLink);
				}
			} else {
				AssetBundle bundle = AssetBundle.LoadFromFile (Application.persistentDataPath + Path.DirectorySeparatorChar + newFilename);
				// A file such as "cats-production-10-3" is cached under the key "cats", matching
				// the bundle names in fileToBundleMap.
				string fileBase = newFilename.Split ('-')[0];
				loadedBundles[fileBase] = bundle;
			}
		}
	}

	/// <summary>
	/// The manifest has csv, experiment, link, group and weight columns. Rows without an experiment
	/// are shared files downloaded as they are. Experiment rows register a link per csv and group
	/// and a weighted bag of groups per experiment; each csv then gets its group, and only links
	/// missing from disk are returned.
	/// </summary>
	private List<string> ProcessManifest(string manifest)
	{
		List<string> urlList = new List<string>();

		csvToExpMap = new Dictionary<string, string>();
		experimentToGroupMap = new Dictionary<string, string>();

		Dictionary<string, List<string>> expToGroupBagMap = new Dictionary<string, List<string>>();
		Dictionary<string, string> csvAndGroupToLinkMap = new Dictionary<string, string>();

		CSVLoader.ReadCSVFromString(manifest, delegate(Dictionary<string, string> lineDict)
		{
			// "prices.csv" becomes "prices", the base name used by GetLatestVersionOfConfigFile.
			string csv = lineDict["csv"].Replace(".csv", String.Empty);
			string exp = lineDict["experiment"];
			string link = lineDict["link"];

			// If experiment field is empty, attach link (file is shared)
			if (exp == null || exp.Length == 0)
			{
				urlList.Add(link);
			}
			// Otherwise, add everything to maps
			else
			{
				string group = lineDict["group"];
				// Int32.Parse throws on an empty or non-numeric weight. A weight of 0 adds no bag
				// entries, so that group is never drawn.
				int weight = Int32.Parse(lineDict["weight"]);
				
				csvToExpMap[csv] = exp;

				csvAndGroupToLinkMap[csv + "_" + group] = link;

				// Experiment already exists. Add this group to the end.
				List<string> groupBag;
				if (!expToGroupBagMap.TryGetValue(exp, out groupBag))
				{
					groupBag = new List<string>();
					expToGroupBagMap[exp] = groupBag;
				}
				// Add this many extra instances of this group to the list, which
				// in effect weights some groups more than others
				for (int i=0; i<weight; ++i)
					groupBag.Add(group);
			}
			
		});
		List<string> csvKeyList = new List<string>(csvToExpMap.Keys);
		StringBuilder expCsvs = new StringBuilder();

		for (int i=0, icount=csvKeyList.Count; i<icount;i++) {
			string csv = csvKeyList[i];
			string exp = csvToExpMap[csv];
			// A stored group keeps the player in the same test group across launches; one is
			// assigned by the first manifest seen for an experiment, or again when the manifest no
			// longer lists the stored group for this csv.
			string group = PlayerPrefs.GetString("experiment-" + exp + "-group", null);
			// Records which experiment the csv belongs to so LoadExpDataFromPrefs can rebuild
			// csvToExpMap without a manifest.
			PlayerPrefs.SetString("csv-" + csv + "-experiment", exp);
			if (group == null || group.Length == 0 || !csvAndGroupToLinkMap.ContainsKey(csv + "_" + group))
			{
				List<string> groupBag = expToGroupBagMap[exp];
				groupBag.Shuffle();
				group = groupBag[0];
				PlayerPrefs.SetString("experiment-" + exp + "-group", group);
				PlayerPrefs.Save();
				Debug.Log("Experiment " + exp + " not found in Prefs, randomly assigning to " + group);
			}
			else
			{
				Debug.Log("Experiment " + exp + " found in Prefs, assigned to " + group);
			}

			string link  = csvAndGroupToLinkMap[csv + "_" + group];

			urlList.Add(link); 

			expCsvs.Append(csv);

			if (i != icount-1) {
				expCsvs.Append(",");
			}

			experimentToGroupMap[exp] = group;
		}
		Debug.Log("Saving list of csvs to PlayerPrefs: " + expCsvs.ToString());
		// A comma-separated list such as "prices,levels", read back by LoadExpDataFromPrefs.
		PlayerPrefs.SetString("experiment_csvs", expCsvs.ToString());
		PlayerPrefs.Save();

		List<string> filesToDownload = new List<string>();
		// Check what files don't exist
		for (int i=0, icount=urlList.Count; i<icount; ++i)
		{
			string fileLink = urlList[i];
			string filename = Path.GetFileName(new Uri(fileLink).AbsolutePath);

			if (!File.Exists(Application.persistentDataPath + Path.DirectorySeparatorChar + filename)) {
				Debug.Log("File does not exist: " + Application.persistentDataPath + Path.DirectorySeparatorChar + filename);
				filesToDownload.Add(fileLink);
			}
		}

		return filesToDownload;
	}

	/// <summary>
	/// Rebuilds both experiment maps from the keys ProcessManifest wrote. A csv without a stored
	/// experiment or group is skipped, and its config lookups then use the plain, non-experiment
	/// prefix.
	/// </summary>
	private void LoadExpDataFromPrefs()
	{
		Debug.Log("Loading exp data from Prefs...");

		csvToExpMap = new Dictionary<string, string>();
		experimentToGroupMap = new Dictionary<string, string>();

		string expCsvs = PlayerPrefs.GetString("experiment_csvs", null);

		if (expCsvs != null && expCsvs.Length > 0) {
			Debug.Log("Found the following CSVs: " + expCsvs);
			string[] csvs = expCsvs.Split(',');
			foreach (string csv in csvs) {
				string exp = PlayerPrefs.GetString("csv-" + csv + "-experiment", null);
				if (exp == null || exp.Length == 0) {
					continue;
				}
				string group = PlayerPrefs.GetString("experiment-" + exp + "-group", null);
				if (group == null || group.Length == 0) {
					continue;
				}
				Debug.Log("For " + csv + " found exp " + exp + " in group " + group);

				csvToExpMap[csv] = exp;
				experimentToGroupMap[exp] = group;
			}
		}
	}

	/// <summary>
	/// Keeps at most four downloads in flight. After starting file i, those in flight are
	/// configFilesRemaining minus the N-i-1 not yet started. With N = 10, starting i = 3 gives 10 -
	/// 6 = 4, so it waits for one to finish. It then waits for all of them; an empty list returns
	/// at once.
	/// </summary>
	private IEnumerator DownloadFiles(List<string> filesToDownload)
	{
		Debug.Log("Total of " + filesToDownload.Count + " files to be downloaded...");
		if (filesToDownload.Count > 0)
		{
			configFilesRemaining = filesToDownload.Count;
			for (int i=0; i<filesToDownload.Count; ++i)
			{
				StartCoroutine(DownloadFile(filesToDownload[i]));

				while (configFilesRemaining - (filesToDownload.Count - i - 1) >= 4)
					yield return null;
			}
			
			while (configFilesRemaining > 0)
				yield return null;
		}
		Debug.Log("File downloading finished");
	}
	
	/// <summary>
	/// Saves the file under its URL file name, then prunes older versions through the matching
	/// GetLatestVersion method; their return values are not used here.
	/// </summary>
	private IEnumerator DownloadFile(string fileUrl)
	{
		string filename = Path.GetFileName(new Uri(fileUrl).AbsolutePath);
		Debug.Log("Downloading " + filename + "...");
		WWW www = new WWW(fileUrl);
		yield return www;
		
		if (www.error != null) 
		{
			Debug.Log("Error downloading " + filename + ". " + www.error);
		}
		else 
		{
		   	File.WriteAllBytes(Application.persistentDataPath + Path.DirectorySeparatorChar + filename, www.bytes);
		    // The base name is the text before the first '-' or '.', e.g.
		    // "prices-production-11-exp1-B-3.csv" gives "prices".
		    string fileBase = filename.Split('-', '.')[0];
		    // LoadingCoRoutine downloads manifest files before ProcessAssets builds
		    // fileToBundleMap, so on a first load those files take the config branch.
		    if ((fileToBundleMap != null) && new List<string>(fileToBundleMap.Values).Contains(fileBase))
		      GetLatestVersionOfAssetBundle(fileBase, true);
		    else
		      GetLatestVersionOfConfigFile(fileBase, true);
		}
		// Decremented on errors too, so the wait loops in DownloadFiles always get past this file.
		configFilesRemaining--;
		Debug.Log("Finished downloading " + filename + ". " + configFilesRemaining + " files left");
	}
	
	// Get latest version of an asset, using the mapping of csvs to experiments + groups
	public string GetLatestVersionOfConfigFile(string filename, bool deletePreviousVersions = false)
	{
		// For "prices" the prefix is "prices-production-11". With experiment "exp1" in group "B"
		// it becomes "prices-production-11-exp1-B", so each group's files are kept apart.
		string partialFilename = filename + "-" + SCOPE + "-" + SCHEMA_VERSION;
		string experimentName = null;
		// Check for an experiment from csv-to-exp mapping
		if ((csvToExpMap != null) && csvToExpMap.TryGetValue(filename, out experimentName))
		{
			string group = experimentToGroupMap[experimentName];
			partialFilename = partialFilename + "-" + experimentName + "-" + group;
		}
		
		// No file with the prefix means nothing was downloaded, and the copy in Resources "Data/"
		// is used instead.
		string[] files = Directory.GetFiles(Application.persistentDataPath + Path.DirectorySeparatorChar, partialFilename + "*");

		bool useLocal = (files.Length == 0);
		
		if (useLocal)
		{
			TextAsset csv = Resources.Load<TextAsset>("Data/" + filename);

			return csv.text;
		}
		else
		{
			// Names are sorted as text and the last one is taken, e.g. "...-2.csv" before
			// "...-3.csv" gives "...-3.csv".
			Array.Sort(files);
			string filenameToUse = files[files.Length - 1];
			
			if (deletePreviousVersions && files.Length > 0)
			{
				string[] allFiles = Directory.GetFiles(Application.persistentDataPath + Path.DirectorySeparatorChar, partialFilename + "*");
				
				// The same listing as files (this scope, schema and group), so every version but
				// the newest is deleted and other configs and groups are left alone.
				for (int i=0, icount=files.Length; i<icount; ++i)
				{
					if (allFiles[i] != filenameToUse)
					{
						Debug.Log("Deleting old version: " + allFiles[i]);
						File.Delete(allFiles[i]);
					}
				}
			}
			
			// Returns the file contents, whereas the asset bundle variant returns a path.
			return File.ReadAllText(filenameToUse);
		}
	}

	// Get latest version of assetbundle: no A/B experimentation features, just last downloaded version
	// Should only be used for assetbundle downloads
	public string GetLatestVersionOfAssetBundle(string bundle, bool deletePreviousVersions = false)
	{
		// For "cats" the prefix is "cats-production-10". The method returns the full path of the
		// last file by sorted name, or null when none exists.
		string partialBundle = bundle + "-" + SCOPE + "-" + ASSET_SCHEMA_VERSION;
		
		string[] files = Directory.GetFiles(Application.persistentDataPath + Path.DirectorySeparatorChar, partialBundle + "*");
		
		if (files.Length > 0)
		{
			Debug.Log("Found " + files.Length + " downloaded version(s) of " + bundle + ": " + files[files.Length - 1]);
			
			Array.Sort(files);
			string filenameToUse = files[files.Length - 1];
			
			if (deletePreviousVersions && files.Length > 0)
			{
				string[] allFiles = Directory.GetFiles(Application.persistentDataPath + Path.DirectorySeparatorChar, partialBundle + "*");
				
				for (int i=0, icount=files.Length; i<icount; ++i)
				{
					if (allFiles[i] != filenameToUse)
					{
						Debug.Log("Deleting old version: " + allFiles[i]);
						File.Delete(allFiles[i]);
					}
				}
			}
			
			return filenameToUse;
		}
		return null;
	}

	/// <summary>
	/// Resolution order: the asset's bundle, then its fallback Resources path, then Resources at
	/// assetPath itself. Only the file name without extension, e.g. "cat" for "Sprites/cat.png", is
	/// used for the bundle map and the bundle lookup.
	/// </summary>
	public T LoadAsset<T>(string assetPath) where T : UnityEngine.Object {
		T asset = null;

		// Check if we're trying to load an asset that's a part of an asset bundle.
		string assetFileBase = Path.GetFileNameWithoutExtension(assetPath);
		string bundle;
	    if ((fileToBundleMap != null) && fileToBundleMap.TryGetValue(assetFileBase, out bundle)) {
			
			AssetBundle loadedBundle = null;

			if (!loadedBundles.TryGetValue(bundle, out loadedBundle)) {
				// if we didn't download the AssetBundle file on this run, it won't be in loadedBundles and should be loaded from
				// persistent memory
				string assetBundlePath = GetLatestVersionOfAssetBundle(bundle);
				if (assetBundlePath != null) {
					loadedBundle = AssetBundle.LoadFromFile(assetBundlePath);
					// Cached so later assets from the same bundle reuse it instead of loading it
					// from disk again.
					loadedBundles[bundle] = loadedBundle;
				}
			}
			if (loadedBundle != null) {
				asset = loadedBundle.LoadAsset<T>(assetFileBase);
			}

			// If we couldn't load this asset from the bundle, see if we should use a fallback
			string fallback;
			if (asset == null && fileToFallbacksMap != null && fileToFallbacksMap.TryGetValue(assetFileBase, out fallback)) {
				asset = Resources.Load<T>(fallback);
			}

		}
		// If no asset has been loaded, fall back to Resources
		if (asset == null) {
			asset = Resources.Load<T>(assetPath);
		}

		return asset;
	}
	#endregion

	#region Player save stuff
	/// <summary>
	/// On success the data is cached and passed on. On failure the callback gets null and
	/// playerSaveLoaded is reset to false.
	/// </summary>
	public void LoadRemote(BackendCallback<Dictionary<string, UserDataRecord>> callback)
	{
		loadingPlayerSave = true;
		GetUserDataRequest request = new GetUserDataRequest();
		PlayFabClientAPI.GetUserData(request, result =>
		{
			playfabUserData = result.Data;
			playerSaveLoaded = true;
			loadingPlayerSave = false;
			if (callback != null)
				callback(result.Data);
		},
		delegate(PlayFabError error)
		{
			Debug.Log("ERROR loading remote savegame:");
			Debug.Log(error.ErrorMessage);
			playerSaveLoaded = false;
			loadingPlayerSave = false;
			if (callback != null)
				callback(null);
		});
	}
	
	/// <summary>
	/// Writes only the given keys. Because clearAdminEdits is cleared only on success, a failed
	/// save retries the key removal on the next save.
	/// </summary>
	public void SaveRemote(Dictionary<string,string> data, BackendCallback<bool> callback)
	{
		UpdateUserDataRequest request = new UpdateUserDataRequest();

		request.Data = data;

		if (clearAdminEdits) {
			request.KeysToRemove = new List<string>() {SaveManager.ADMIN_EDITS_KEY};
		}

		PlayFabClientAPI.UpdateUserData(request, 
		result =>
		{
			Debug.Log("SAVED remote data.");
			clearAdminEdits = false;
			if (callback != null)
				callback(true);
		},
		delegate(PlayFabError error)
		{
			Debug.Log("ERROR pushing remote savegame:");
			Debug.Log(error.ErrorMessage);
			if (callback != null)
				callback(false);
		});
	}

	/// <summary>
	/// Runs the cloud script function "sendPushNotif" with Id, Subject and Msg. True means the
	/// PlayFab call returned; the script's own result is not examined here.
	/// </summary>
	public void PushNotify(string playerId, string subject, string message, BackendCallback<bool> callback)
	{
		PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest() {
			FunctionName = "sendPushNotif",
			FunctionParameter = new Dictionary<string, string>() {
				{ "Id", playerId },
				{ "Subject", subject },
				{ "Msg", message }
			}
		}, result =>
		{
			Debug.Log("Sent push notification");
			if (callback != null)
				callback(true);
		},
		delegate (PlayFabError error)
		{
			Debug.Log("ERROR sending push notification:");
			Debug.Log(error.ErrorMessage);
			if (callback != null)
				callback(false);
		});
	}

	#endregion

	#region Misc stuff
	public string GetVersion()
	{
		return GAME_VERSION;
	}

	/// <summary>
	/// Always keeps a copy locally. It pushes the JSON under "publicInfo" with Public permission
	/// only when push is set and the player is logged in; otherwise the callback is never called.
	/// </summary>
	public void SetPublicInfo(Dictionary<string, string> publicInfo, bool push = false, BackendCallback<bool> callback = null) {
		this.publicInfo = new Dictionary<string, string>(publicInfo);

		if (push && loggedIn) {
			PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest() 
			    { Data = new Dictionary<string, string>() {
			    	{ "publicInfo", SimpleJson.SerializeObject(publicInfo)}
			    }, Permission = UserDataPermission.Public}, 
			    result =>
			    {
			        Debug.Log("SAVED public data.");
			        if (callback != null)
			            callback(true);
			    },
			    delegate(PlayFabError error)
			    {
			        Debug.Log("ERROR pushing public data:");
			        Debug.Log(error.ErrorMessage);
			        if (callback != null)
			            callback(false);
			    });
		}
	}

	/// <summary>
	/// Treats a null FunctionResult as failure. It logs the script error and its logs, tags an
	/// analytics event named "&lt;call&gt;_error" when an error is present, and returns true; any
	/// non-null result returns false.
	/// </summary>
	public bool CheckCloudscriptError(string call, ExecuteCloudScriptResult csResult) {
		// Check for error first
		if (csResult.FunctionResult == null) {
			Debug.Log("No result from " + call);
			if (csResult.Error != null) {
				Debug.Log(call + ": ScriptExecutionError: " + csResult.Error.Message);
				Debug.Log(csResult.Error.StackTrace);
				Singleton<AnalyticsManager>.instance.TagEvent(call + "_error", new Dictionary<string, object>() {
					{ "context", "cloudscript_execution_error"},
					{ "error", csResult.Error.Message }
				});
			}
			if (csResult.Logs != null) {
				for (int i = 0; i < csResult.Logs.Count; ++i) {
					Debug.Log(csResult.Logs[i].Level + ": " + csResult.Logs[i].Message);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Title data "news" holds JSON with "ts" and "msg". The message is returned once per
	/// timestamp: when ts is later than the stored last view, the current time is stored, so the
	/// next call returns null until news with a later ts arrives.
	/// </summary>
	public string GetMessageOfTheDay() {
		string news;
		object newsObj = null;

		if (!loggedIn || titleData == null || !titleData.TryGetValue("news", out news) || String.IsNullOrEmpty(news) || !SimpleJson.TryDeserializeObject(news, out newsObj)) {
			return null;
		}

		// newsObj is reused below as the out target, first for "ts" and then for "msg".
		JsonObject newsMsgObj = newsObj as JsonObject;
		DateTime newsTime;
		DateTime lastSeenNewsTime;

		string lastViewedNewsStr = PlayerPrefs.GetString("lastViewedNews");
		if (String.IsNullOrEmpty(lastViewedNewsStr) || !DateTime.TryParse(lastViewedNewsStr, out lastSeenNewsTime)) {
			// MinValue makes any parsable ts count as unseen on the first view.
			lastSeenNewsTime = DateTime.MinValue;
		}

		if (newsMsgObj.TryGetValue("ts", out newsObj) && DateTime.TryParse((string) newsObj, out newsTime) && newsTime > lastSeenNewsTime
				&& newsMsgObj.TryGetValue("msg", out newsObj) && !String.IsNullOrEmpty((string) newsObj)) {
			PlayerPrefs.SetString("lastViewedNews", DateTime.Now.ToString());
			PlayerPrefs.Save();

			return (string) newsObj;
		} else {
			return null;
		}
	}

	#endregion
}
