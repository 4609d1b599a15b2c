/*
 * Runs the loading scene: it plays a layered splash animation, answers backend prompts through an
 * error panel and a yes/no dialog, and waits for the game to report that it has loaded. Update
 * combines two flags before dropping a curtain: the splash coroutine sets splashFinished and the
 * OnGameLoaded handler sets loadingFinished. Once the curtain covers the view, the game scene
 * loads additively. When Update sees that scene loaded, this object moves into it, slides its
 * background away and destroys itself along with the loading scene. Backend callbacks are kept in
 * one field and answered by the two error-panel buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Opencoding.CommandHandlers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour, IBackendDelegate
{
	/// <summary>
	/// Values double as indices into splashImages and splashFinalLocations, so both lists must
	/// follow this order. The animation reads entries up to CatsLow by index, so the list must hold
	/// at least that many.
	/// </summary>
	public enum SplashLayers
	{
		Background,
		Rays,
		Stars2,
		Stars1,
		Glow,
		CatsHigh,
		CatsMid,
		CatsLow,
		Globe
	}

	public RectTransform BackgroundRect;

	public RectTransform LogoRect;

	public Image R2Logo;

	public Image CylaTecLogo;

	public Text LoadingText;

	public GameObject eventSystemMgr;

	public GameObject errorPanel;

	public Text errorText;

	public Button updateButton;

	public Button acceptButton;

	public GameObject dialog;

	public Text dialogLabel;

	public Button okButton;

	public Button cancelButton;

	public RectTransform curtainTransform;

	public RectTransform splashContainer;

	public List<Image> splashImages;

	public List<Vector3> splashFinalLocations;

	private bool animating;

	private bool loadingFinished;

	private bool splashFinished;

	private bool sceneSwapped;

	private bool curtainDropping;

	private ErrorPanelState errorPanelState;

	/// <summary>
	/// Pending backend answer. AcceptButtonPressed passes false and UpdateButtonPressed passes
	/// true; the field is not cleared after use.
	/// </summary>
	private BackendManager.BackendCallback<bool> callback;

	void IBackendDelegate.GameBelowMinVersion()
	{
		errorPanel.SetActive(true);
		// Hiding the accept button leaves only the update button on the panel, which in MinVersion
		// state opens a store page. No callback is stored here.
		acceptButton.gameObject.SetActive(false);
		errorText.text = "This version of the game is no longer supported. Please update to the latest version.";
		errorPanelState = ErrorPanelState.MinVersion;
	}

	void IBackendDelegate.GameBelowNewestVersion(BackendManager.BackendCallback<bool> callback)
	{
		this.callback = callback;
		errorPanel.SetActive(true);
		errorText.text = "A newer version of this game is available. Would you like to update?";
		errorPanelState = ErrorPanelState.MinVersion;
	}

	void IBackendDelegate.GameLinkedToDifferentPlatformId(BackendManager.BackendCallback<bool> callback)
	{
		errorPanel.SetActive(true);
		// Any platform other than iPhone, the editor included, gets the second service name.
		string platformName = ((Application.platform == RuntimePlatform.IPhonePlayer) ? "Game Center" : "Google Play");
		errorText.text = "This savegame is linked to a different " + platformName + " account. Hit Cancel to continue or click Switch to load the savegame associated with the current account";
		// After relabelling, the update button becomes the switch choice (callback gets true) and
		// the accept button the quit choice (callback gets false).
		updateButton.GetComponentInChildren<Text>().text = "Switch";
		acceptButton.GetComponentInChildren<Text>().text = "Quit";
		this.callback = callback;
		errorPanelState = ErrorPanelState.PlatformMismatch;
	}

	void IBackendDelegate.ResetGame()
	{
		Singleton<GameManager>.instance.ResetGame(true);
	}

	void IBackendDelegate.AskForGamePlatformLogin(BackendManager.BackendCallback<bool> callback)
	{
		string platformName = ((Application.platform == RuntimePlatform.IPhonePlayer) ? "Game Center" : "Google Play");
		dialog.gameObject.SetActive(true);
		dialogLabel.text = "Would you like to sign into " + platformName + " to backup your saved game in the cloud?";
		// Each dialog button passes its answer to the callback if one was given, then hides the
		// dialog.
		okButton.onClick.AddListener(delegate
		{
			if (callback != null)
			{
				callback(true);
			}
			dialog.gameObject.SetActive(false);
		});
		cancelButton.onClick.AddListener(delegate
		{
			if (callback != null)
			{
				callback(false);
			}
			dialog.gameObject.SetActive(false);
		});
	}

	public LoadingScreen()
	{
	}

	private void Awake()
	{
		// Registered in Awake so backend prompts during loading come to this screen; the
		// OnGameLoaded handler unregisters it whichever way loading ends.
		Singleton<BackendManager>.instance.backendDelegate = this;
		Singleton<GameManager>.instance.OnGameLoaded += delegate(bool success)
		{
			Singleton<BackendManager>.instance.backendDelegate = null;
			if (success)
			{
				loadingFinished = true;
			}
			else
			{
				// On failure loadingFinished stays false, so Update never drops the curtain and
				// the screen stays up showing this text.
				LoadingText.text = "An error occurred...";
			}
		};
		AdjustForScreenSize();
	}
	
	private void AdjustForScreenSize()
	{
		// Shrinks the splash to fit short screens but never enlarges it. A 960-high background
		// over a 1280-high splash gives 0.75; 1920 over 1280 clamps to 1; 400 over 1280 clamps to
		// 0.5.
		float scale = Mathf.Clamp(BackgroundRect.rect.height / splashContainer.rect.height, 0.5f, 1f);
		Debug.LogFormat("Screen {0} Splash {1} Ratio {2}", BackgroundRect.rect.height, splashContainer.rect.height, scale);
		splashContainer.localScale = Vector3.one * scale;
	}

	private void Start()
	{
		AnimateSplashScreen();
	}

	private void Update()
	{
		if (loadingFinished && splashFinished && !curtainDropping)
		{
			// curtainDropping stays true from here on, so CurtainFall starts once rather than
			// every frame.
			curtainDropping = true;
			eventSystemMgr.SetActive(false);
			CurtainFall();
		}
		// The additive load completes at the end of the frame it is asked for in, so the curtain
		// rises only once the game scene is there to move this canvas into.
		if (sceneSwapped && SceneManager.GetSceneByName("CatClicker").isLoaded)
		{
			// Cleared on the first frame the scene reports loaded, so CurtainRise runs once.
			sceneSwapped = false;
			CurtainRise();
		}
	}

	private void LoadGameScene()
	{
		// Set before the load request so Update starts polling for the game scene.
		sceneSwapped = true;
		eventSystemMgr.SetActive(false);
		SceneManager.LoadScene("CatClicker", LoadSceneMode.Additive);
	}

	private void CurtainFall()
	{
		LoadingText.text = "Ready!";
		float height = curtainTransform.rect.height;
		// The curtain is placed one curtain height above its layout position and tweens back down
		// to it over 0.6 s. For a 1920-high curtain it starts at (0, 1920).
		Vector2 raisedPosition = new Vector2(0f, height);
		Vector2 restPosition = curtainTransform.transform.localPosition;
		curtainTransform.localPosition = raisedPosition;
		curtainTransform.gameObject.SetActive(true);
		GoTweenConfig goTweenConfig = new GoTweenConfig();
		goTweenConfig.localPosition(restPosition, false);
		goTweenConfig.setEaseType(GoEaseType.SineInOut);
		goTweenConfig.onComplete(delegate
		{
			// The game scene loads additively while the curtain hides it, then Update lifts the
			// curtain to reveal it.
			LoadGameScene();
		});
		Go.to(curtainTransform.transform, 0.6f, goTweenConfig);
	}

	private void CurtainRise()
	{
		Scene gameScene = SceneManager.GetSceneByName("CatClicker");
		// Moving this object into the game scene keeps it from being destroyed when the loading
		// scene is unloaded in the completion handler below.
		SceneManager.MoveGameObjectToScene(base.gameObject, gameScene);
		Canvas canvas = GetComponent<Canvas>();
		canvas.worldCamera.GetComponent<AudioListener>().enabled = false;
		canvas.renderMode = RenderMode.WorldSpace;
		float height = BackgroundRect.rect.height;
		// Target is the background's current position raised by one background height, reached
		// over 1.2 s after a 0.2 s delay.
		Vector2 anchoredPosition = BackgroundRect.localPosition + new Vector3(0f, height);
		GoTweenConfig goTweenConfig = new GoTweenConfig();
		goTweenConfig.delay = 0.2f;
		goTweenConfig.anchoredPosition(anchoredPosition, false);
		goTweenConfig.setEaseType(GoEaseType.SineInOut);
		goTweenConfig.onComplete(delegate
		{
			UnityEngine.Object.Destroy(base.gameObject);
			SceneManager.UnloadScene("LoadingScene");
		});
		Go.to(BackgroundRect.transform, 1.2f, goTweenConfig);
	}

	public void AcceptButtonPressed()
	{
		errorPanel.SetActive(false);
		if (callback != null)
		{
			callback(false);
		}
	}

	public void UpdateButtonPressed()
	{
		// In MinVersion state this opens a store page on Android or iPhone, or a web page in the
		// macOS editor; other platforms open nothing, and the panel stays up. In any other state
		// it only hides the panel. Either way, a stored callback then receives true.
		if (errorPanelState == ErrorPanelState.MinVersion)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				Application.OpenURL("https://play.google.com/store/apps/details?id=GOOGLE_PLAY_APP_ID");
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				Application.OpenURL("https://itunes.apple.com/app/idAPP_STORE_ID");
			}
			else if (Application.platform == RuntimePlatform.OSXEditor)
			{
				Application.OpenURL("http://www.studio.example");
			}
		}
		else
		{
			errorPanel.SetActive(false);
		}
		if (callback != null)
		{
			callback(true);
		}
	}

	public void AnimateSplashScreen()
	{
		PrepareForSplashAnimation();
		StartCoroutine(_AnimateSplashScreen());
	}

	public void PrepareForSplashAnimation()
	{
		// Existing entries are kept, and only missing indices are filled with each image's current
		// anchored position, so positions set in the inspector take precedence over the layout.
		if (splashFinalLocations == null)
		{
			splashFinalLocations = new List<Vector3>();
		}
		for (int i = 0; i < splashImages.Count; i++)
		{
			RectTransform rectTransform = splashImages[i].transform as RectTransform;
			if (splashFinalLocations.Count <= i)
			{
				splashFinalLocations.Add(rectTransform.anchoredPosition);
			}
			// Background and Globe stay as laid out. Glow, Stars2 and Rays start transparent,
			// Stars1 starts at zero scale, and the three cat layers start one container height
			// below their final place.
			if (i != (int)SplashLayers.Background && i != (int)SplashLayers.Globe)
			{
				if (i == (int)SplashLayers.Glow || i == (int)SplashLayers.Stars2 || i == (int)SplashLayers.Rays)
				{
					rectTransform.GetComponent<CanvasRenderer>().SetAlpha(0f);
				}
				else if (i == (int)SplashLayers.Stars1)
				{
					rectTransform.transform.localScale = Vector3.zero;
				}
				else
				{
					rectTransform.anchoredPosition += Vector2.down * splashContainer.rect.height;
				}
			}
		}
	}

	public IEnumerator _AnimateSplashScreen()
	{
		// Each step waits 0.3 s (0.2 duration plus 0.1 delay). After a 0.3 s hold, CatsLow,
		// CatsMid and CatsHigh rise 0.3 s apart, the fade starts about 1.2 s in, and the splash
		// finishes near 1.6 s.
		float standardDuration = 0.2f;
		float standardDelay = 0.1f;
		Vector2 logoEnd = LogoRect.anchoredPosition;
		// The logo starts at (0, its own height) and returns to its layout position during the
		// fade step.
		Vector2 logoStart = new Vector2(0f, LogoRect.rect.height);
		LogoRect.anchoredPosition = logoStart;
		yield return new WaitForSeconds(standardDuration + standardDelay);
		RectTransform trans = splashImages[(int)SplashLayers.CatsLow].rectTransform;
		Vector2 start = trans.anchoredPosition;
		Vector2 end = (Vector2)splashFinalLocations[(int)SplashLayers.CatsLow];
		StartCoroutine(SlideUp(trans, start, end, standardDuration));
		yield return new WaitForSeconds(standardDuration + standardDelay);
		trans = splashImages[(int)SplashLayers.CatsMid].rectTransform;
		start = trans.anchoredPosition;
		end = (Vector2)splashFinalLocations[(int)SplashLayers.CatsMid];
		StartCoroutine(SlideUp(trans, start, end, standardDuration));
		yield return new WaitForSeconds(standardDuration + standardDelay);
		trans = splashImages[(int)SplashLayers.CatsHigh].rectTransform;
		start = trans.anchoredPosition;
		end = (Vector2)splashFinalLocations[(int)SplashLayers.CatsHigh];
		StartCoroutine(SlideUp(trans, start, end, standardDuration));
		yield return new WaitForSeconds(standardDuration + standardDelay);
		RectTransform glowTrans = splashImages[(int)SplashLayers.Glow].rectTransform;
		RectTransform star1Trans = splashImages[(int)SplashLayers.Stars1].rectTransform;
		RectTransform star2Trans = splashImages[(int)SplashLayers.Stars2].rectTransform;
		RectTransform raysTrans = splashImages[(int)SplashLayers.Rays].rectTransform;
		CanvasRenderer glowRdr = glowTrans.GetComponent<CanvasRenderer>();
		CanvasRenderer star2Rdr = star2Trans.GetComponent<CanvasRenderer>();
		CanvasRenderer rayRdr = raysTrans.GetComponent<CanvasRenderer>();
		float elapsed = 0f;
		float t = 0f;
		while (elapsed < standardDuration)
		{
			t = elapsed / standardDuration;
			// Smoothstep easing: a linear 0.25 becomes 0.15625 and 0.5 stays 0.5, so motion starts
			// and ends slowly.
			t = t * t * (3f - 2f * t);
			glowRdr.SetAlpha(t);
			star2Rdr.SetAlpha(t);
			rayRdr.SetAlpha(t);
			star1Trans.localScale = t * Vector3.one;
			LogoRect.anchoredPosition = Vector2.Lerp(logoStart, logoEnd, t);
			elapsed += Time.deltaTime;
			yield return null;
		}
		// The loop exits before t reaches 1, so the final alpha, scale and logo position are set
		// explicitly here.
		glowRdr.SetAlpha(1f);
		star2Rdr.SetAlpha(1f);
		rayRdr.SetAlpha(1f);
		star1Trans.localScale = Vector3.one;
		LogoRect.anchoredPosition = logoEnd;
		yield return new WaitForSeconds(0.2f);
		animating = false;
		splashFinished = true;
	}

	public IEnumerator SlideUp(RectTransform transform, Vector2 start, Vector2 end, float duration = 0.2f)
	{
		float elapsed = 0f;
		// The image rises to 10 units above end for duration minus 0.02 s, then moves toward end
		// for 0.02 s. The closing assignment snaps it exactly to end whatever the last frame
		// reached. With the 0.2 s default the rise lasts 0.18 s, and its linear t tops out near
		// 0.9.
		Vector2 highEnd = end + Vector2.up * 10f;
		while (elapsed < duration - 0.02f)
		{
			float t = elapsed / duration;
			t = t * t * (3f - 2f * t);
			transform.anchoredPosition = Vector2.Lerp(start, highEnd, t);
			elapsed += Time.deltaTime;
			yield return null;
		}
		elapsed = 0f;
		while (elapsed < 0.02f)
		{
			float t = elapsed / duration;
			t = t * t * (3f - 2f * t);
			transform.anchoredPosition = Vector2.Lerp(highEnd, end, t);
			elapsed += Time.deltaTime;
			yield return null;
		}
		transform.anchoredPosition = end;
	}

	private enum ErrorPanelState
	{
		MinVersion,
		PlatformMismatch,
		PlatformNag
	}
}
