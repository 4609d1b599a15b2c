/*
 * Runs a prize-wheel dialog in which watching a rewarded video ad earns a spin, and the slice the
 * wheel stops on starts a timed boost whose multiplier and countdown the dialog then shows. State
 * moves from Inactive or Active to WatchingAd in ShowAd, to Ready in AdWatched, to Transitioning
 * in SpinTheWheel and back to Active in SetWinningSlotSlice; if the state is still WatchingAd when
 * the ad closes, AdClosed drops it back. The boost is found in the boost manager by its identifier
 * prefix, and the winning slice index is kept between angle brackets in that identifier so
 * LoadWinningSlot can restore the wheel on a later Start. SlowUpdate refreshes the countdown each
 * second, and Update falls back to Inactive once the boost runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class SpinnerDialog : MonoBehaviour
{
    /// <summary>
    /// Ready means an ad was watched and a spin is owed, Transitioning covers the spin and the
    /// settle onto a slice, and Active means a boost from this wheel is running.
    /// </summary>
    private enum State
    {
        None,
        Inactive,
        WatchingAd,
        Ready,
        Transitioning,
        Active,
    }

    /// <summary>
    /// kTickSlice is the width in degrees of the window in which the ticker bends as the wheel
    /// passes it; buttonAngle is the last part of that window, where the ticker springs back to
    /// rest.
    /// </summary>
    private const float kTickSlice = 26f;
	private const float buttonAngle = 3f;

    public Text bonusText, durationText;
    public Button actionButton, closeButton;
    public Image tickerImage;
    public Color goldColor, silverColor, normalColor;
    public RectTransform rectTransform, slotMachineContainer;
    public GameObject slotSlice;
    public RectTransform sliceContainer, wheelContainer;
    public Animator innerLightsAnimator, outerLightsAnimator;
    public GameObject twinkleEmitter;
    public RectTransform fireworksLayer;
    public List<SkeletonGraphic> fireworks;
	public Image innerLights, outerLights;
    /// <summary>
    /// Captured in Start and put back through overrideSprite whenever a ring of lights stops
    /// blinking.
    /// </summary>
    private Sprite innerLightsOffSprite, outerLightsOffSprite;

    /// <summary>
    /// Cached boost from this wheel, or null; BoostRunning checks it before searching the boost
    /// manager.
    /// </summary>
    FiniteBoost runningBoost;

    List<double> bonusValues;
    List<SlotSlice> slots;
    public List<Sprite> slotImages;
    public GameObject wheel;
    bool adAvailable;
    public int adsWatched;
    /// <summary>
    /// Four rotated copies of the wheel used as motion blur, created on the first spin and reused
    /// on later ones.
    /// </summary>
    List<GameObject> motionBlurWheels = new List<GameObject>();

    State state;
    
    Coroutine ringCoRoutinePtr;
    GoTweenChain ringingTween;
    bool ringing;

    /// <summary>
    /// Angle covered by one slice, 360 / 8 = 45 with the eight bonus values.
    /// </summary>
    float rotationSliceAngle;

    void Start ()
    {
        adAvailable = Singleton<AdManager>.instance.canShowVideoAd(null);

        if (innerLights != null)
        {
            // Taken here, before SetBlinkingLightStatus can clear overrideSprite.
            innerLightsOffSprite = innerLights.overrideSprite;
        }

        if (outerLights != null)
        {
            outerLightsOffSprite = outerLights.sprite;
        }

        // Runs before LoadWinningSlot and any spin, because both read slots by index.
        LoadSlots();

        runningBoost = GetRunningBoost();

        UpdateTimer();

        if (BoostRunning())
        {
            state = State.Active;

            LoadWinningSlot();

            SetActionButtonStatus();
        }
        else
        {
            SetInactive();

            // With no boost, the ticker pose comes from the dialog's own z rotation: for z = 0 the
            // window starts at -10, the transition point is -10 + 26 - 3 = 13, bend is 1 - 13/23,
            // about 0.43, and the ticker rests at about -23 degrees.
            float z = transform.localRotation.eulerAngles.z;

            SetTickerRotation(z, TickWindowStart(z));
        }

        // Keeps adAvailable current while the dialog is open and refreshes the button label to
        // match.
        Singleton<AdManager>.instance.availabilityChangedCallback += (available) =>
        {
            adAvailable = available;

            SetActionButtonStatus();
        };


        SetBlinkingLightStatus();

        Rect insideRect = slotMachineContainer.rect;

        // We want the slot machine dimensions to match our dialogs. make it so.
        float scale = rectTransform.rect.height / insideRect.height;

        // Clamping to 1 lets the machine shrink to fit the dialog height but never grow: a
        // 1000-high machine in an 800-high dialog gets scale 0.8, while a 600-high one keeps scale
        // 1.
        scale = Mathf.Min(scale, 1f);

        slotMachineContainer.localScale = Vector3.one * scale;
    }

    void Update()
    {
        // Catches the boost expiring while the dialog is open, turning off the effects and the
        // winning text.
        if (state == State.Active && !BoostRunning())
            SetInactive();
    }

    void OnEnable ()
    {
        // Counted per opening and reported to analytics when the dialog is closed.
        adsWatched = 0;

        // Started by name so OnDisable can stop it by the same name.
        StartCoroutine("SlowUpdate");

        UpdateTimer();
    }

    void OnDisable ()
    {
        StopCoroutine("SlowUpdate");
    }

    public void BackButtonPressed()
    {
        CloseButtonClicked();
    }
    
    void SetInactive()
    {
        state = State.Inactive;

        runningBoost = null;

        fireworksLayer.gameObject.SetActive(false);
        twinkleEmitter.GetComponent<ParticleSystem>().Stop();
        twinkleEmitter.gameObject.SetActive(false);

        SetWinningSlotSlice(null);
    }

    IEnumerator SlowUpdate()
    {
        while (true)
        {
            UpdateTimer();

            yield return new WaitForSeconds(1f);
        }
    }

    void UpdateTimer()
    {
        // During a spin the timer shows zero even though runningBoost may still be set; Ceiling
        // makes 0.2 seconds left show as 1 second.
        if (runningBoost != null && state != State.Transitioning)
        {
            int secs = (int)Math.Ceiling(runningBoost.GetCurrentDuration());

            durationText.text = GameManager.TimeStringForSeconds(secs);
        }
        else
            durationText.text = GameManager.TimeStringForSeconds(0);
    }

    public void SetBonusText(Text bonusText, double bonus)
    {
        // The bonus is truncated, and only 2, 3 and 4 change the colour; any other value keeps the
        // text's current colour.
        int integralBonus = (int)bonus;

        bonusText.text = integralBonus.ToString() + "x";

        switch (integralBonus)
        {
            case 2:
                bonusText.color = normalColor;
                break;
            case 3:
                bonusText.color = silverColor;
                break;
            case 4:
                bonusText.color = goldColor;
                break;
        }
    }

    void LoadSlots()
    {
        // Each value picks its sprite as slotImages[value - 2], so values must stay within 2 to 4
        // and slotImages needs at least three entries.
        bonusValues = new List<double> { 3, 2, 3, 2, 4, 2, 3, 2 };
        
        bool bonusesDoubled = false;

        slots = new List<SlotSlice>();

        rotationSliceAngle = 360f / bonusValues.Count;
        // Slices start half a slice in, so their centres fall at 22.5, 67.5, ... 337.5 degrees,
        // which the spin's winner search compares against.
        float euler = rotationSliceAngle / 2;

        for (int i = 0; i < bonusValues.Count; i++)
        {
            int bonus = (int)bonusValues[i];

            RectTransform slot = Instantiate(slotSlice).transform as RectTransform;

            SlotSlice slice = new SlotSlice();

            slice.slot = slot;
            slice.slotImage = slot.GetComponent<Image>();
            slice.text = slot.GetComponentInChildren<Text>();
            slot.gameObject.SetActive(true);

            int index = bonus - 2;

            slice.slotImage.sprite = slotImages[index];

            if (bonusesDoubled)
                bonus++;

            slice.value = bonus;
            slice.text.text = string.Format("{0}x", bonus);

            slot.localRotation = Quaternion.Euler(new Vector3(0, 0, euler));
            euler += rotationSliceAngle;

            // Passing false keeps the local rotation just set instead of preserving the world
            // pose.
            slot.SetParent(sliceContainer, false);

            slot.localPosition = Vector3.zero;

            slice.index = i;

            slots.Add(slice);
        }
    }

    void LoadWinningSlot()
    {
        FiniteBoost boost = GetRunningBoost();

        if (boost != null)
        {
            // Pulls the text between "<" and ">"; if either is missing, end is not greater than
            // start and the fallback "None" fails TryParse, showing the wheel at zero with no winner.
            int start = boost.identifier.IndexOf("<") + 1;

            int end = boost.identifier.IndexOf(">");

            string slotIndexText = end > start ? boost.identifier.Substring(start, end - start) : "None";

            int slotIndex = 0;

            float euler = 0f;

            if (int.TryParse(slotIndexText, out slotIndex))
            {
                SlotSlice slice = slots[slotIndex];

                Vector3 slotEuler = slice.slot.localRotation.eulerAngles;

                // Uses the same 180-degree flip as the end of the spin, so a slice centred at 67.5
                // puts the wheel at 112.5, the pose it had when that slice won.
                euler = 180 - slotEuler.z;

                slotEuler.Set(0, 0, euler);

                wheelContainer.localRotation = Quaternion.Euler(slotEuler);

                SetWinningSlotSlice(slice);
            }
            else
            {
                wheelContainer.localRotation = Quaternion.Euler(Vector3.zero);

                SetWinningSlotSlice(null);
            }

            SetTickerRotation(euler, TickWindowStart(euler));
        }
    }

    void SetWinningSlotSlice(SlotSlice slotSlice)
    {
        // A slice sets Active and picks effects by value: 2 shows none, 3 adds the twinkle
        // particles, 4 adds fireworks too; null only sets the text and leaves the state as it is.
        if (slotSlice != null)
        {
            SetBonusText(bonusText, slotSlice.value);

            // Replaces the text SetBonusText wrote but keeps the colour it picked.
            bonusText.text = slotSlice.value + "x STAFF BONUS";

            state = State.Active;

            closeButton.interactable = true;

            int switchIndex = slotSlice.value - 2;
            switch (switchIndex)
            {
                case 0:
                    fireworksLayer.gameObject.SetActive(false);
                    twinkleEmitter.GetComponent<ParticleSystem>().Stop();
                    twinkleEmitter.gameObject.SetActive(false);
                    break;
                case 1:
                    fireworksLayer.gameObject.SetActive(false);
                    twinkleEmitter.GetComponent<ParticleSystem>().Play();
                    twinkleEmitter.gameObject.SetActive(true);
                    break;
                case 2:
                    fireworksLayer.gameObject.SetActive(true);
                    twinkleEmitter.GetComponent<ParticleSystem>().Play();
                    twinkleEmitter.gameObject.SetActive(true);
                    break;
            }

            SetActionButtonStatus();

            SetBlinkingLightStatus();
        }
        else
        {
            bonusText.text = "None";
            SetActionButtonStatus();
            SetBlinkingLightStatus();
        }

    }

    void SetActionButtonStatus()
    {
        // The sprites are reloaded and the whole button rebuilt on every call, so each state
        // starts from the purple look.
        SpriteState spriteState = new SpriteState ();

        spriteState.pressedSprite = Resources.Load("Images/button-purple-highlighted@2x", typeof(Sprite)) as Sprite;
        spriteState.disabledSprite = Resources.Load("Images/button-gray@2x", typeof(Sprite)) as Sprite; // It's not explicitly defined in the design for he spinner dialog

        actionButton.image.sprite = Resources.Load("Images/button-purple@2x", typeof(Sprite)) as Sprite;

        Text buttonText = actionButton.GetComponentInChildren<Text>();

        if (state == State.Active || state == State.Inactive)
        {
			if (adAvailable)
			{
				actionButton.interactable = true;
				
				if (state == State.Active)buttonText.text = "WATCH VIDEO TO RESPIN";
				else buttonText.text = "WATCH VIDEO TO SPIN";

			}else{
				actionButton.interactable = false;
				buttonText.text = "No videos available";
			}
        }
        else if (state == State.Ready)
        {
            buttonText.text = "SPIN IT!";

			actionButton.image.sprite = Resources.Load("Images/button-gold@2x", typeof(Sprite)) as Sprite;

            spriteState.pressedSprite = Resources.Load("Images/button-gold-highlighted@2x", typeof(Sprite)) as Sprite;
        }
        else if (state == State.Transitioning)
        {
            actionButton.interactable = false;
            buttonText.text = "GOOD LUCK!";
        }
        else
        {
           actionButton.interactable = false;
        }

        actionButton.spriteState = spriteState;
    }

    public void ActionButtonClicked()
    {
        // Only Ready spins; any other click shows an ad, which the button allows only in Active or
        // Inactive with an ad available.
        if (state == State.Ready)
        {
            SpinTheWheel();
			// Shrinks the button almost to nothing; the end of the spin scales it back from 0 to
			// 1.
			StartCoroutine(ScaleButton(1f, .0001f));
        }
        else
        {
            ShowAd();
        }
    }

    public void CloseButtonClicked()
    {
        Go.killAllTweensWithTarget(transform);

        // Unhooked here so a closed dialog no longer answers the back button.
        Singleton<GameController>.instance.OnBackButtonPressed -= BackButtonPressed;

        Singleton<AnalyticsManager>.instance.TagEvent("ad_opportunity", new Dictionary<string, object>() { { "ads_watched", adsWatched }, { "screen", "political_spot" } });

        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);

		GoTweenConfig config = new GoTweenConfig();
		
		// Slides the dialog up by its own height over 0.8 seconds, then deactivation runs
		// OnDisable and stops SlowUpdate.
		config.localPosition(new Vector3(0, rectTransform.rect.height));
		config.setEaseType(GoEaseType.QuadInOut);
		config.onComplete((x) =>
		{
            gameObject.SetActive(false);
		});

		Go.to(rectTransform, 0.8f, config);
    }

	public IEnumerator ScaleButton(float scaleStart, float scaleEnd, float duration = .5f)
	{
		float elapsed = 0;

		// The scale eases with smoothstep, t*t*(3-2t), so it starts and ends slowly. t is clamped
		// to 1, so the last frame lands on scaleEnd.
		Vector3 vStart = scaleStart * Vector3.one;
		Vector3 vEnd = scaleEnd * Vector3.one;
		
		while(elapsed < duration)
		{
			elapsed += Time.deltaTime;
			
			float t = Mathf.Clamp01(elapsed / duration);
			
			// https://en.wikipedia.org/wiki/Smoothstep#Variations
			t = t * t * (3 - 2 * t);
			
			actionButton.transform.localScale = Vector3.Lerp(vStart, vEnd, t);
			
			yield return null;
		}
	}

    void ShowAd()
    {        
        // The orientation lock is lifted while the ad plays and restored in AdClosed.
        DeviceBridge.SetOrientationLock(false);

        // Subscribed for each ad; AdClosed removes both handlers so repeated ads don't stack them.
        Singleton<AdManager>.instance.adWatchedCallback += AdWatched;
        Singleton<AdManager>.instance.adClosedCallback += AdClosed;

        if (Singleton<AdManager>.instance.showVideoAd(null))
        {
            state = State.WatchingAd;
            SetActionButtonStatus();
        }
        else
            AdClosed();
    }

    void AdClosed()
    {
        Singleton<AdManager>.instance.adWatchedCallback -= AdWatched;
        Singleton<AdManager>.instance.adClosedCallback -= AdClosed;

        DeviceBridge.SetOrientationLock(true);

        // If AdWatched has already moved the state to Ready, the close leaves the earned spin in
        // place.
        if (state == State.WatchingAd)
        {
            state = BoostRunning() ? State.Active : State.Inactive;
            SetActionButtonStatus();
            SetBlinkingLightStatus();
        }
    }

    void AdWatched(string placement, string currency, int amount)
    {
        // The reroll flag in the event is true when a boost was already running, meaning the spin
        // will replace it.
        adsWatched++;

        
        Singleton<AnalyticsManager>.instance.TagEvent("political_spot_play", new Dictionary<string, object>(){
			{"reroll", BoostRunning()}});

        state = State.Ready;
        actionButton.interactable = true;
        closeButton.interactable = false;

        SetActionButtonStatus();
       
        SetBlinkingLightStatus();
		
		// Started by name so SpinTheWheel can stop it by name.
		StartCoroutine("PulseButton");
    }

    public IEnumerator PulseButton()
    {
        Vector3 start = Vector3.one;
        Vector3 end = Vector3.one * 1.08f;

        float elapsed = 0f;

        while (true)
        {
            elapsed += Time.deltaTime;

            // t follows a sine with a 2-second period, starting at 0.5 (scale 1.04), reaching 1
            // (scale 1.08) at 0.5 seconds and 0 (scale 1) at 1.5 seconds, and it loops until
            // stopped.
            float t = Mathf.Sin(elapsed * Mathf.PI) * 0.5f + 0.5f;

            actionButton.transform.localScale = Vector3.Lerp(start, end, t);

            yield return null;
        }
    }

    public void SpinTheWheel()
    {
        // A respin zeroes the old boost before the new result creates another.
        if (BoostRunning())
            CancelBoost();

        state = State.Transitioning;
        durationText.text = GameManager.TimeStringForSeconds(0);
        bonusText.text = "Spinning...";
        bonusText.color = new Color(22 / 255f, 22 / 255f, 22 / 255f);

        fireworksLayer.gameObject.SetActive(false);
        twinkleEmitter.GetComponent<ParticleSystem>().Stop();
        twinkleEmitter.gameObject.SetActive(false);

        StartCoroutine(SpinningWheelCoroutine());

        StopCoroutine("PulseButton");
        
        SetActionButtonStatus();
        
        SetBlinkingLightStatus();
    }

    void SetBlinkingLightStatus()
    {
        // The inner lights blink while a spin is owed or a boost runs; the outer lights only while
        // a boost runs.
        bool blink = (state == State.Ready || state == State.Active);
		bool outerBlink = state == State.Active;
		
		if(blink)
		{
			if (!innerLightsAnimator.enabled)
			{
				innerLightsAnimator.enabled = true;
			}

			// Clearing overrideSprite lets the animated sprite show; the off sprite covers it
			// again when playback stops.
			innerLights.overrideSprite = null;
			innerLightsAnimator.StartPlayback ();
			innerLightsAnimator.speed = 1;

		}else{
			innerLightsAnimator.StopPlayback();
			innerLights.overrideSprite = innerLightsOffSprite;
		}

		if(outerBlink)
		{
			if(!outerLightsAnimator.enabled)
			{
				outerLightsAnimator.enabled = true;
			}

			outerLights.overrideSprite = null;
			outerLightsAnimator.StartPlayback ();
			outerLightsAnimator.speed = 1;
			
		}else{
			outerLightsAnimator.StopPlayback();
			outerLights.overrideSprite = outerLightsOffSprite;
		}

    }

    float TickWindowStart(float wheelRotation)
    {
        // For rotation 100 this gives 100 + 10 - 10 = 100; for 0 it gives -10.
        return wheelRotation + (wheelRotation % 45) - 10;
    }

    public IEnumerator SpinningWheelCoroutine()
    {
        // Total spin lasts 7.5 to 9.5 seconds, at full speed for the first half and slowing over
        // the second.
        float spinDuration = UnityEngine.Random.Range(7.5f, 9.5f);

        float startSlowingThreshold = spinDuration * 0.5f;

        Quaternion slotsRotation = wheelContainer.localRotation;

        float elapsed = 0;

        float rotation = slotsRotation.eulerAngles.z;

        Vector3 eulerRotation = new Vector3(0, 0, rotation);

        float initialVelocity = 620; // Some number in units/sec.

        float velocity = initialVelocity;

        float tickWindowStart = TickWindowStart(rotation);

        bool ticking = false;
        
        Vector3 tickRotation = Vector3.zero;

        AudioClip spinStartSFX = Singleton<AudioManager>.instance.spinStarted;
        AudioClip spinLoopSFX = Singleton<AudioManager>.instance.spinLoop;
        AudioClip spinEndSFX = Singleton<AudioManager>.instance.spinFinished;

        AudioSource spinnerLoop = null;
        AudioSource spinnerEnd = null;

        // The loop sound starts inside the spin loop once this start sound stops playing.
        AudioSource spinnerStart = Singleton<AudioManager>.instance.PlaySound(spinStartSFX);
       
        // MOTION BLUR SETUP

        bool motionBlurActive = false;
        bool motionBlurStarted = false;
        bool motionBlurEnded = false;
        Vector3 blurRotate = new Vector3();
        float blurAlpha = 0.3f;
        float rotationBuffer = 5f;

        // The copies are offset by 5, 10, 15 and 20 degrees with outlines turned off; they exist
        // only after the first spin.
        while (motionBlurWheels.Count < 4)
        {
            GameObject newWheel = Instantiate(wheel);
            newWheel.transform.SetParent(wheel.transform.parent, false);
            blurRotate.Set(0, 0, rotationBuffer);
            rotationBuffer += 5f;
            newWheel.transform.localRotation = Quaternion.Euler(blurRotate);

            Outline[] outlines = newWheel.GetComponentsInChildren<Outline>();
            for (int i = outlines.Length - 1; i >= 0; --i)
            {
                outlines[i].enabled = false;
            }
            motionBlurWheels.Add(newWheel);
        }

        List<float> blurAlphas = new List<float>();

        // Alphas step down by 0.06 from 0.3, so the farther copies are fainter; all stay hidden
        // until 0.1 seconds into the spin.
        for (int i = 0; i < motionBlurWheels.Count; i ++)
        {
            motionBlurWheels[i].GetComponent<CanvasGroup>().alpha = blurAlpha;
            motionBlurWheels[i].SetActive(false);
            blurAlphas.Add(blurAlpha);
            blurAlpha -= 0.06f;
        }

        // Over the eased slow-down progress t, the blur fades from t = 0.6 to t = 0.8 and the
        // copies are hidden after that.
        float mbDeactivate = 0.8f;
        float mbStop = 0.6f;

        // Gives the start sound half a second before the wheel moves.
        yield return new WaitForSeconds(0.5f);

        while (elapsed < spinDuration)
        {
            elapsed += Time.deltaTime;

            if (elapsed > startSlowingThreshold)
            {
                // For an 8-second spin slowing starts at 4; at 6 seconds t is 0.5, eased to about
                // 0.707, so velocity is (1 - 0.985 * 0.707) * 620, about 188 degrees per second,
                // ending near 9.3.
                float t = (elapsed - startSlowingThreshold) / (spinDuration - startSlowingThreshold);

                t = Mathf.Sin(t * Mathf.PI * 0.5f);

                velocity = Mathf.Lerp(1, 0.015f, t) * initialVelocity;

                // Pitch stays at 1 until t reaches 0.5, then falls towards 0.5.
                spinnerLoop.pitch = Mathf.Min(1, Mathf.Lerp(1.5f, 0.5f, t));

                if(motionBlurActive && !motionBlurEnded && t < mbDeactivate)
                {
                    // Below t = 0.6 blurT is negative and Lerp clamps it, so the copies keep full
                    // blur alpha until then.
                    float blurT = (t - mbStop) / (mbDeactivate - mbStop);
                    for (int i = 0; i < motionBlurWheels.Count; i ++)
                    {
                        motionBlurWheels[i].GetComponent<CanvasGroup>().alpha = Mathf.Lerp(blurAlphas[i], 0, blurT);
                    }
                }
                else if (motionBlurActive && !motionBlurEnded)
                {
                    for (int i = 0; i < motionBlurWheels.Count; i++)
                    {
                        motionBlurWheels[i].SetActive(false);
                    }
                    motionBlurActive = false;
                    motionBlurEnded = true;
                }
            }

            float delta = velocity * Time.deltaTime;

            rotation += delta;

            eulerRotation.Set(0, 0, rotation);
            wheelContainer.localRotation = Quaternion.Euler(eulerRotation);

            // The ticker bends while the wheel is within the 26-degree window; past it the window
            // moves on one slice (45 degrees) and the ticker resets, e.g. a window at 100 covers
            // 100 to 126 and the next starts at 145.
            if (rotation > tickWindowStart && rotation < tickWindowStart + kTickSlice)
            {
				ticking = true;

				SetTickerRotation(rotation, tickWindowStart);
            }
            else if (ticking || rotation > tickWindowStart + kTickSlice)
            {
				tickWindowStart += 45;

				ticking = false;

				SetTickerRotation(rotation, tickWindowStart);
            }

            if (!spinnerStart.isPlaying && spinnerLoop == null)
            {
                spinnerLoop = Singleton<AudioManager>.instance.PlaySound(spinLoopSFX, AudioPriority.General, true);
            }
            
            // Happens once per spin: motionBlurStarted stops it from coming back after the fade
            // has ended it.
            if (elapsed > 0.1f && !motionBlurActive && !motionBlurStarted)
            {
                for (int i = 0; i < motionBlurWheels.Count; i ++)
                {
                    if (!motionBlurWheels[i].activeInHierarchy)
                        motionBlurWheels[i].SetActive(true);
                }
                motionBlurActive = true;
                motionBlurStarted = true;
            }

            yield return null;
        }

        spinnerLoop.Stop();
        spinnerEnd = Singleton<AudioManager>.instance.PlaySound(spinEndSFX);

        // Worked example: rotation 3000 gives 3000 % 360 = 120, flipped to 60, which lies in the
        // slice centred at 67.5 (45 to 90); the delta is -7.5, and moving the wheel back 7.5
        // degrees puts that centre at the flipped angle.
        float finalRotation = rotation % 360;

        // flip it to avoid conditional below
        finalRotation = 180 - finalRotation;

        if (finalRotation < 0)
            finalRotation += 360;

        SlotSlice winningSlice = null;

        float finalRotationDelta = 0f;

        for (int i = 0; i < slots.Count; i++)
        {
            SlotSlice slotSlice = slots[i];

            float slotAngleCenter = slotSlice.slot.localRotation.eulerAngles.z;

            float slotAngleMin = slotAngleCenter - 0.5f * rotationSliceAngle;

            float slotAngleMax = slotAngleCenter + 0.5f * rotationSliceAngle;

            if (finalRotation > slotAngleMin && finalRotation < slotAngleMax)
            {
                winningSlice = slotSlice;

                finalRotationDelta = -(slotAngleCenter - finalRotation);

                break;
            }
        }

        yield return new WaitForSeconds(0.1f);

        elapsed = 0;

        float adjustDuration = 1f;

        // Constant speed covers the delta in about adjustDuration seconds; the ticker can still
        // bend here, but its window no longer advances.
        velocity = finalRotationDelta / adjustDuration;

        while (elapsed < adjustDuration)
        {
            float delta = velocity * Time.deltaTime;
            
			rotation += delta;

            eulerRotation.Set(0, 0, rotation);
            wheelContainer.localRotation = Quaternion.Euler(eulerRotation);

            if (rotation > tickWindowStart && rotation < tickWindowStart + kTickSlice)
            {
				ticking = true;

				SetTickerRotation(rotation, tickWindowStart);
            
			}

            elapsed += Time.deltaTime;
            
			yield return null;
        }

        // The boost is created before the result is shown, so runningBoost and the timer already
        // point at the new boost.
        CreateWinningBoost(winningSlice);

        SetWinningSlotSlice(winningSlice);

        // Brings the button back from the near-zero scale set when the spin began.
        StartCoroutine(ScaleButton(0, 1f, 0.3f));
    }

    void SetTickerRotation(float wheelRotation, float tickWindowStart)
    {
        float tickerAngle;
		float bend = 0;
        // Worked with a window starting at 100: transition is 123, so 100 gives bend 0 (0
        // degrees), 111.5 gives 0.5 (-26.5), 123 gives 1 (-53), 124.5 springs back to 0.5, and
        // from 126 on it rests at 0; below 100 bend is negative and Lerp clamps it to 0.
        float transition = tickWindowStart + kTickSlice - buttonAngle;
        if (wheelRotation < transition)
        {
            float distance = transition - wheelRotation;
            bend = distance / (kTickSlice - buttonAngle);
            bend = 1f - bend;
        }
        else if (wheelRotation < transition + buttonAngle)
        {
			bend = (tickWindowStart + kTickSlice - wheelRotation) / buttonAngle;
        }
        else
            bend = 0;

        tickerAngle = Mathf.Lerp(0f, -53, bend);

        Vector3 tickRotation = new Vector3(0, 0, tickerAngle);
        tickerImage.transform.localRotation = Quaternion.Euler(tickRotation);
    }

    public IEnumerator TickerTicked(float speedMod = 1)
    {
        // Swings the ticker to -46 degrees and back, each half taking 0.25 seconds of time scaled
        // by speedMod, then snaps it to rest.
        float elapsed = 0;

        float duration = 0.5f;

        float maxRotation = -46;

        Vector3 rotationVector = Vector3.zero;

        float durHalf = duration * 0.5f;

        while (elapsed < durHalf)
        {
            float t = elapsed / durHalf;
            
			float rotation = Mathf.Lerp(0, maxRotation, t);
            
			rotationVector.Set(0, 0, rotation);

            tickerImage.transform.localRotation = Quaternion.Euler(rotationVector);

            elapsed += Time.deltaTime * speedMod;

            yield return null;
        }

        rotationVector.Set(0, 0, maxRotation);
        tickerImage.transform.localRotation = Quaternion.Euler(rotationVector);

        elapsed = 0;

        while (elapsed < durHalf)
        {
            float t = elapsed / durHalf;
            
			float rotation = Mathf.Lerp(maxRotation, 0, t);
            
			rotationVector.Set(0, 0, rotation);
            
			tickerImage.transform.localRotation = Quaternion.Euler(rotationVector);

            elapsed += Time.deltaTime * speedMod;

            yield return null;
        }

        rotationVector.Set(0, 0, 0);
        tickerImage.transform.localRotation = Quaternion.Euler(rotationVector);
    }
    
    public FiniteBoost GetRunningBoost()
    {
        // Returns the first running boost whose identifier starts with the prefix
        // CreateWinningBoost gives, or null.
        List<FiniteBoost> runningBoosts = Singleton<BoostManager>.instance.runningFiniteBoosts;

        foreach (FiniteBoost boost in runningBoosts)
        {
            if (boost.identifier.StartsWith("political-spot"))
                return boost;
        }

        return null;
    }

    bool BoostRunning()
    {
        // With a cached boost, only its remaining duration counts; without one, finding any
        // matching boost is enough.
        if (runningBoost != null)
            return runningBoost.GetCurrentDuration() > 0f;

        return GetRunningBoost() != null;
    }

    void CancelBoost()
    {
        // Zeroing currentDuration ends the boost; with nothing cached, every matching boost in the
        // manager is zeroed.
        if (runningBoost != null)
        {
            runningBoost.currentDuration = 0;

            runningBoost = null;
        }
        else
        {
            List<FiniteBoost> runningBoosts = Singleton<BoostManager>.instance.runningFiniteBoosts;

            foreach (FiniteBoost boost in runningBoosts)
            {
                if (boost.identifier.StartsWith("political-spot"))
                    boost.currentDuration = 0;
            }
        }
    }

    void CreateWinningBoost(SlotSlice slotSlice)
    {
        // The first argument is the slice value minus one (3 for a 4x slice) and the duration
        // argument is 60 * 60 * 4 = 14400.
        FiniteBoost boost = new FiniteBoost((slotSlice.value - 1), "votes", 60 * 60 * 4, true);

        // The slice index sits between angle brackets for LoadWinningSlot to parse, and the prefix
        // matches what GetRunningBoost and CancelBoost search for.
        boost.identifier = string.Format("political-spot-boost-<{0}>-{1}", slotSlice.index, DateTime.Now.ToString());

        boost.clearOnPrestige = false;

        Singleton<BoostManager>.instance.RunBoost(boost);

        runningBoost = boost;
    }
}
