/*
 * Drives one Spine-animated crowd member on a UI canvas. It picks a random hair style from static
 * tables that all instances share, walks the member on and off with smoothstep easing, and chooses
 * idle or cheer animations from GameController.secondsClicking. Each kind of work runs in its own
 * coroutine: movement, emotion polling (started only after arrival), cheering, and the bloop's
 * lifetime. Starting a new one of a kind stops the previous one. The tappable bloop bubble pops in
 * and out with GoTweenChain tweens held in _activeTween, and OnBloopPopped reports each pop.
 * ForceExcitement locks the emotion for a while, and constant bloop mode keeps re-showing the
 * bloop for a set time.
 */
using UnityEngine;
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine.UI;
using System.Collections.Generic;

public class AudienceMember : MonoBehaviour {

    public enum AudienceMemberState
    {
        Arriving,
        Leaving,
        Standing
    }

    public enum EmotionalState
    {
        Idle,
        Active,
        Excited
    }

    /// <summary>
    /// Callback run after a walk finishes.
    /// </summary>
    public delegate void OnComplete();

    public GameObject spineContainer;
    public AudienceMemberState state = AudienceMemberState.Standing;

    public delegate void BloopPoppedDelegate(AudienceMember member);
    /// <summary>
    /// Raised by BloopTapped, which also covers the timeout path when grantCashOnHide is set.
    /// </summary>
    public BloopPoppedDelegate OnBloopPopped;
    
    private SkeletonGraphic skeleton;
    private Spine.AnimationState animationState;
    private Spine.Animation activeAnim;
    private Spine.Animation idleAnim;

    public Vector2 destinationPos;
    public Vector2 originalPos;

    /// <summary>
    /// These names are passed to SetAnimation as strings, so they must match animations in the
    /// skeleton data.
    /// </summary>
    private List<string> activeOptions = new List<string> { "Cheer 01", "Cheer 02", "Cheer 03" };
    private List<string> excitedOptions = new List<string> { "Cheer 04", "Cheer 05" };
    public EmotionalState emotionalState = EmotionalState.Idle;

    private Coroutine currentCoroutine;
    private Coroutine emotionalStateCo;
    private Coroutine animCo;
    private Coroutine activeBloopCoroutine;

    /// <summary>
    /// Static tables shared by every instance. The first Awake fills them, and later instances skip
    /// filling because of the Count and null checks.
    /// </summary>
    private static List<string> baseHairs = new List<string>();
    private static List<Skin> headSkins;
    private static Dictionary<string, List<string>> frontHairs;
    private static Dictionary<string, List<string>> backHairs;

    /// <summary>
    /// _frontHair and _backHair stay null when the chosen base has no option list.
    /// </summary>
    private string _baseHair;
    private string _frontHair;
    private string _backHair;

    public RectTransform bloopTransform;
    public Image bloopIcon;
    public Button bloopButton;
    public bool bloopShowing = false;
    /// <summary>
    /// While set, UpdateEmotionalState returns at once, so clicking doesn't change the animation.
    /// </summary>
    private bool fixedEmotion = false;
    /// <summary>
    /// Seconds of forced excitement left. ForceEmotionCountdown counts it down.
    /// </summary>
    private float fixedEmotionTime = 0;

    private GoTweenChain _activeTween;

    /// <summary>
    /// How long a shown bloop stays up before timing out, and how long it sways.
    /// </summary>
    public float bloopDuration;
    /// <summary>
    /// When set, the timeout pops the bloop as if tapped (raising OnBloopPopped) instead of just
    /// hiding it.
    /// </summary>
    private bool grantCashOnHide;

    private void Awake()
    {
        // Initialize our skeleton
        skeleton = this.spineContainer.GetComponentInChildren<SkeletonGraphic>();

        if (baseHairs.Count == 0)
        {
            // Produces "hair-base-01" through "hair-base-12" through the "00" format.
            for (int i = 1; i <= 12; i++)
            {
                baseHairs.Add("hair-base-" + i.ToString("00"));
            }
        }

        if (frontHairs == null)
        {
            frontHairs = new Dictionary<string, List<string>>();
            // Only bases 01, 02, 04, 11 and 12 have front options, and only base 01 has back
            // options. Other bases get no front or back attachment name.
            frontHairs["hair-base-01"] = new List<string>() { "hair-front-01", "hair-front-02", "hair-front-03", "hair-front-04" };
            frontHairs["hair-base-02"] = new List<string>() { "hair-front-01" };
            frontHairs["hair-base-04"] = new List<string>() { "hair-front-01", "hair-front-02", "hair-front-03" };
            frontHairs["hair-base-11"] = new List<string>() { "hair-front-01", "hair-front-02", "hair-front-03" };
            frontHairs["hair-base-12"] = new List<string>() { "hair-front-01", "hair-front-02", "hair-front-04" };
        }

        if (backHairs == null)
        {
            backHairs = new Dictionary<string, List<string>>();
            backHairs["hair-base-01"] = new List<string>() { "hair-back-01", "hair-back-02", "hair-back-03", "hair-back-04" };
        }
    }

    void Start () {
        this.SetAnimationInfo();
        // This default is overridden by ActivateConstantBloopMode and restored by
        // DeactivateConstantBloopMode.
        this.bloopDuration = (float)Singleton<BoostManager>.instance.GetConstantValue("bloop_duration", 0);
        // Make sure to remove this thing from being visible until needed
        HideBloop (false);
        bloopButton.onClick.AddListener(delegate {BloopTapped ();});

        // The base is picked first because the front and back option lists are keyed by it.
        _baseHair = baseHairs.GetRandom();
        List<string> frontHairOptions;
        frontHairs.TryGetValue(_baseHair, out frontHairOptions);
        List<string> backHairOptions;
        backHairs.TryGetValue(_baseHair, out backHairOptions);
        if (frontHairOptions != null)
        {
            _frontHair = frontHairOptions.GetRandom();
        } 

        if (backHairOptions != null)
        {
            _backHair = backHairOptions.GetRandom();
        } 

        this.SetHairAttachments();
    }
	
	void Update () {
	
       
	}

    private void OnDisable()
    {
        // Kills a pending pop or hide tween when the member is disabled, as happens at the end of
        // WalkAwayAsync.
        if (_activeTween != null)
        {
            _activeTween.destroy();
        }
    }

    private void SetAnimationInfo()
    {
        // WalkToStageAsync keeps calling this every frame until AnimationState is available.
        this.animationState = skeleton.AnimationState;
        this.activeAnim = this.animationState.Data.SkeletonData.FindAnimation("Cheer 01");
        this.idleAnim = this.animationState.Data.SkeletonData.FindAnimation("Idle");
    }

    /// <summary>
    /// Tints four slot groups: hair, skin, shirt and pants. Each slot is looked up by name on every
    /// call.
    /// </summary>
    public void SetColors(Color hairColor, Color skinColor, Color shirtColor, Color pantsColor)
    {
        skeleton.Skeleton.FindSlot("hair-back").SetColor(hairColor);
        skeleton.Skeleton.FindSlot("hair-base").SetColor(hairColor);
        skeleton.Skeleton.FindSlot("hair-front").SetColor(hairColor);      
        skeleton.Skeleton.FindSlot("arm-right-01").SetColor(skinColor);
        skeleton.Skeleton.FindSlot("arm-left-01").SetColor(skinColor);
        skeleton.Skeleton.FindSlot("ears").SetColor(skinColor);
        skeleton.Skeleton.FindSlot("head").SetColor(skinColor);
        skeleton.Skeleton.FindSlot("body top").SetColor(shirtColor);
        skeleton.Skeleton.FindSlot("arm_sleeve-right").SetColor(shirtColor);
        skeleton.Skeleton.FindSlot("arm_sleeve-left").SetColor(shirtColor);
        skeleton.Skeleton.FindSlot("body bottom").SetColor(pantsColor);
        skeleton.Skeleton.FindSlot("leg-left-01").SetColor(pantsColor);
        skeleton.Skeleton.FindSlot("leg-right-01").SetColor(pantsColor);
    }

    /// <summary>
    /// Stops any walk in progress. The new walk starts from wherever the member is now.
    /// </summary>
    public void WalkToStage(float time, OnComplete whenFinished = null)
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }

        currentCoroutine = StartCoroutine(WalkToStageAsync(time, whenFinished));
    }

    public void WalkAway(float time, OnComplete whenFinished = null)
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }

        currentCoroutine = StartCoroutine(WalkAwayAsync(time, whenFinished));

        // Leaving also hides a showing bloop, with the animation.
        if (bloopShowing)
        {
            HideBloop(true);
        }
    }

    private IEnumerator WalkToStageAsync(float time, OnComplete whenFinished = null)
    {
        // Make sure our state is set
        while (this.animationState == null)
        {
            this.SetAnimationInfo();
            yield return null;
        }

        // Captured at the start so an interrupted walk continues from its current point.
        Vector2 orig = transform.localPosition;
        float elapsed = 0;

        this.state = AudienceMemberState.Arriving;
        // In the Arriving state this drops any non-idle emotion back to a cleared track, unless
        // the emotion is forced. The Walk loop starts right after.
        this.UpdateEmotionalState();

        this.ResetAndStartAnimation("Walk", true);

        while (elapsed < time)
        {
            float t = elapsed / time;
            // Smoothstep t²(3 − 2t). For example, t = 0.25 gives 0.156 and t = 0.5 gives 0.5.
            t = t * t * (3f - 2f * t); // EaseInOutCubic?
            transform.localPosition = Vector2.Lerp(orig, destinationPos, t);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Snaps to the exact target, because the loop exits before t reaches 1.
        transform.localPosition = destinationPos;

        this.state = AudienceMemberState.Standing;
        this.currentCoroutine = null;

        // Drops the walk cycle and starts idling from the setup pose.
        this.ResetAndStartAnimation("Idle");

        if (whenFinished != null)
        {
            whenFinished();
        }

        // Start checking for any emotion updates
        this.emotionalStateCo = StartCoroutine(CheckEmotionalState());
    }

    private IEnumerator WalkAwayAsync(float time, OnComplete whenFinished = null)
    {
        Vector2 orig = transform.localPosition;
        float elapsed = 0;

        // Emotion polling stops before leaving so it can't restart cheering on the way out.
        if (this.emotionalStateCo != null)
        {
            StopCoroutine(this.emotionalStateCo);
            this.emotionalStateCo = null;
        }

        this.state = AudienceMemberState.Leaving;
        this.UpdateEmotionalState();

        while (elapsed < time)
        {
            float t = elapsed / time;
            t = t * t * (3f - 2f * t); // EaseInOutCubic?
            transform.localPosition = Vector2.Lerp(orig, originalPos, t);
            elapsed += Time.deltaTime;
            yield return null;
        }

        transform.localPosition = originalPos;

        this.state = AudienceMemberState.Standing;
        // The lines after SetActive(false) still run before the coroutine's next yield, so
        // currentCoroutine is cleared and whenFinished still fires.
        this.gameObject.SetActive(false);
        this.currentCoroutine = null;

        if (whenFinished != null)
        {
            whenFinished();
        }
    }

    private Vector2 ApplyWalkBounce(Vector2 srcVec, float elapsed, float bouncePeriod = 0.025f, float bounceDist = 6)
    {
        // NOTE: Bounces the object, not currently used
        return new Vector2(srcVec.x, srcVec.y + (Mathf.Sin(elapsed / bouncePeriod) * bounceDist));
    }

    /// <summary>
    /// The random start delay keeps members from changing animation in lockstep. After it, the
    /// emotion is re-checked every 0.5s.
    /// </summary>
    private IEnumerator CheckEmotionalState()
    {
        // Add a random delay of up to one idle animation length
        yield return new WaitForSeconds(Random.Range(0f,this.idleAnim.Duration));    

        while (true)
        {
            this.UpdateEmotionalState();
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Maps state and secondsClicking to an emotion. Not Standing gives idle. While Standing, 0
    /// gives Idle, more than 5 gives Excited, and anything in between gives Active. For example, 3s
    /// gives Active, 6s gives Excited, and dropping back to 3s returns to Active.
    /// </summary>
    private void UpdateEmotionalState()
    {
        if (this.fixedEmotion)
        {
            return;
        }

        if (this.state != AudienceMemberState.Standing && this.emotionalState != EmotionalState.Idle)
        {
            if (this.animCo != null)
            {
                StopCoroutine(this.animCo);
            }

            this.emotionalState = EmotionalState.Idle;
            // Clears track 0 without starting a new animation.
            this.animationState.ClearTrack(0);
            this.skeleton.Skeleton.SetBonesToSetupPose();
        }
        else if (this.state == AudienceMemberState.Standing)
        {
            if (Singleton<GameController>.instance.secondsClicking == 0f && this.emotionalState != EmotionalState.Idle)
            {
                // If the member was already doing an animation, stop it and go back to idle
                if (this.animCo != null)
                {
                    StopCoroutine(this.animCo);
                }

                this.emotionalState = EmotionalState.Idle;
                this.ResetAndStartAnimation("Idle");
            }
            else if (Singleton<GameController>.instance.secondsClicking > 5f)
            {
                if (this.emotionalState != EmotionalState.Excited)
                {
                    this.BeginExcitedAnimation();
                }
            }
            else if (Singleton<GameController>.instance.secondsClicking > 0f && this.emotionalState != EmotionalState.Active)
            {
                this.emotionalState = EmotionalState.Active;
                // Only Active runs a coroutine. animCo is kept so the other transitions can stop
                // it.
                this.animCo = StartCoroutine(this.ActiveAnimation());
            }
        }
    }

    private void BeginExcitedAnimation()
    {
        this.emotionalState = EmotionalState.Excited;

        if (this.animCo != null)
        {
            StopCoroutine(this.animCo);
        }

        // The excited cheer loops, because loop defaults to true.
        this.ResetAndStartAnimation(this.excitedOptions.GetRandom());
    }


    /// <summary>
    /// When a forced period is already running, it is extended to the larger of the remaining time
    /// and the new duration, not summed. For example, 2s left and 5 requested gives 5, while 8s
    /// left and 5 requested stays 8.
    /// </summary>
    public void ForceExcitement(float duration)
    {
        this.fixedEmotion = true;

        if (this.fixedEmotionTime > 0)
        {
            this.fixedEmotionTime = Mathf.Max(this.fixedEmotionTime, duration);
        }
        else
        {
            this.BeginExcitedAnimation();
            this.fixedEmotionTime = duration;
            StartCoroutine(this.ForceEmotionCountdown(duration));
        }
    }

    /// <summary>
    /// Zeroing the time ends the countdown loop on its next check, which then unlocks the emotion
    /// and re-evaluates it.
    /// </summary>
    public void CancelForcedEmotions()
    {
        this.fixedEmotionTime = 0;
    }

    private IEnumerator ForceEmotionCountdown(float duration)
    {
        while (this.fixedEmotionTime > 0)
        {
            this.fixedEmotionTime -= Time.deltaTime;
            yield return null;
        }

        this.fixedEmotion = false;
        this.UpdateEmotionalState();
    }

    private IEnumerator ActiveAnimation()
    {
        // First, wait up to one cheer animation length, so the members aren't always started the same
        yield return new WaitForSeconds(Random.Range(0f, activeAnim.Duration));

        // Ends as soon as the member leaves Standing or the emotion changes.
        while (this.state == AudienceMemberState.Standing && this.emotionalState == EmotionalState.Active)
        {
            // 1 in 5 chance for random cheering
            if (Random.Range(0, 5) == 0)
            {
                this.ResetAndStartAnimation(this.activeOptions.GetRandom(), false);
            }          

            // Waits one Cheer 01 length between rolls.
            yield return new WaitForSeconds(activeAnim.Duration);
        }
    }

    /// <summary>
    /// Does nothing until animationState exists. Clearing the track and resetting to the setup pose
    /// keeps bone poses from the previous animation from leaking into the new one.
    /// </summary>
    private void ResetAndStartAnimation(string animation, bool loop = true, int track = 0)
    {
        if (this.animationState == null)
        {
            return;
        }

        this.animationState.ClearTrack(track);
        skeleton.Skeleton.SetBonesToSetupPose();

        this.animationState.SetAnimation(track, animation, loop);
    }

    private void SetHairAttachments()
    {
        skeleton.Skeleton.SetAttachment("hair-base", _baseHair);
        skeleton.Skeleton.SetAttachment("hair-front", _frontHair);
        skeleton.Skeleton.SetAttachment("hair-back", _backHair);
    }

    /// <summary>
    /// Checks the field, which _ShowBloop set from the argument, rather than the parameter.
    /// </summary>
    private IEnumerator ShowBloopCrt(bool grantCashOnHide = false)
    {
        _ShowBloop(true, grantCashOnHide);
        yield return new WaitForSeconds(bloopDuration);
        if (this.grantCashOnHide)
        {
            BloopTapped();
        } else
        {
            HideBloop(true);
        }
    }

    public void ShowBloop(bool grantCashOnHide = false)
    {
        // Restarting resets the timeout. If the bloop is already up, _ShowBloop only updates
        // grantCashOnHide, so the lifetime is extended without replaying the pop.
        if (activeBloopCoroutine != null) StopCoroutine(activeBloopCoroutine);
        activeBloopCoroutine = StartCoroutine(ShowBloopCrt(grantCashOnHide));
    }

    private void _ShowBloop(bool animated, bool grantCashOnHide = false)
    {
        this.grantCashOnHide = grantCashOnHide;

        // The flag is stored before this early return, so a repeat call still changes the timeout
        // behaviour.
        if (bloopShowing) { return; }

        Vector3 fullSize = new Vector3(1, 1, 1);

        if (animated)
        {
            _activeTween = new GoTweenChain();
            // animate pop
            _activeTween.append(new GoTween(bloopTransform, 0.12f, new GoTweenConfig().scale(new Vector3(1f, 1.2f, 1f))
                                            .setEaseType(GoEaseType.SineOut)));
            _activeTween.append(new GoTween(bloopTransform, 0.03f, new GoTweenConfig().scale(fullSize)
                                            .setEaseType(GoEaseType.SineInOut)));
            _activeTween.autoRemoveOnComplete = true;

            _activeTween.setOnCompleteHandler(delegate { StartCoroutine ("BloopIdle"); 
                        _activeTween = null; // force of habit
                    });

            _activeTween.play();
        }
        else {
            bloopTransform.localScale = fullSize; // animate without any transition
        }

        bloopShowing = true;
    }

    private IEnumerator BloopIdle()
    {
        float timeActive = 0;
        Vector3 leftAngle = new Vector3(0, 0, -10);
        Vector3 rightAngle = new Vector3(0, 0, 10);

        while (timeActive <= bloopDuration)
        {
            // sin(timeActive·π) has a 2s period. It is mapped to 0..1 and then to −10°..+10°. For
            // example, at 0.5s the angle is +10° and at 1.5s it is −10°.
            float lerpIndex = (Mathf.Sin((timeActive) * Mathf.PI) + 1) * 0.5f;
            float eulerZ = Vector3.Lerp(leftAngle, rightAngle, lerpIndex).z;

            bloopTransform.localRotation = Quaternion.Euler(0, 0, eulerZ);

            timeActive += Time.deltaTime;
            yield return null;
        }
    }

    private void StopBloopIdle()
    {
        // Stopping by string matches the string-started coroutine. The rotation is reset so the
        // next pop starts upright.
        StopCoroutine("BloopIdle");
        bloopTransform.localRotation = Quaternion.identity;
    }

    public void HideBloop(bool animated)
    {
        if (activeBloopCoroutine != null) StopCoroutine(activeBloopCoroutine);
        StopBloopIdle();

        // The bloop is hidden by squashing Y to 0 rather than by deactivating it. X and Z stay at
        // 1.
        Vector3 zeroScale = new Vector3(1, 0, 1);

        // Destroys a pop that is still running so two chains don't fight over the scale.
        if (_activeTween != null)
        {
            _activeTween.destroy();
        }

        if (animated)
        {
            _activeTween = new GoTweenChain();
            //animate pop
            _activeTween.append(new GoTween(bloopTransform, 0.03f, new GoTweenConfig().scale(new Vector3 (1f, 1.2f, 1f))
                                            .setEaseType(GoEaseType.SineOut)));
            _activeTween.append(new GoTween(bloopTransform, 0.12f, new GoTweenConfig().scale(zeroScale)
                                            .setEaseType(GoEaseType.SineInOut)));

            _activeTween.setOnCompleteHandler(delegate { _activeTween = null;
            });
            _activeTween.autoRemoveOnComplete = true;

            _activeTween.play();
        }
        else
        {
            bloopTransform.localScale = zeroScale;
        }

        // Cleared at once, even though the animated shrink still runs for about 0.15s.
        bloopShowing = false;
    }

    public void BloopTapped()
    {
        // The listener is notified before the hide starts.
        if (OnBloopPopped != null)
        {
            OnBloopPopped(this);
        }

        this.HideBloop(true);
        this.grantCashOnHide = false;
    }

    private bool alwaysBloop = false;
    public void ActivateConstantBloopMode(float duration = 10)
    {
        this.alwaysBloop = true;
        // Each bloop outlives the mode by a second, so none time out during it. At the end,
        // DeactivateConstantBloopMode pops any bloop still showing.
        this.bloopDuration = duration + 1;
        StartCoroutine(this.AlwaysBloopRoutine(duration));
    }

    public void DeactivateConstantBloopMode()
    {
        this.alwaysBloop = false;
        this.BloopTapped();
        this.bloopDuration = (float)Singleton<BoostManager>.instance.GetConstantValue("bloop_duration", 0);
    }

    private IEnumerator AlwaysBloopRoutine(float duration)
    {
        float elapsed = 0;
        float wait = 0.4f;
        float waiting = 0;
        // Counts time only while the bloop is hidden. After 0.4s hidden it re-shows a bloop that
        // pops itself on timeout. Once elapsed passes duration, deactivation clears alwaysBloop
        // and the loop ends after its yield.
        while (this.alwaysBloop)
        {
            if (!this.bloopShowing)
            {
                waiting += Time.deltaTime;
                if (waiting > wait)
                {
                    this.ShowBloop(true);
                    waiting = 0;
                }
            }

            elapsed += Time.deltaTime;
            if (elapsed > duration)
            {
                this.DeactivateConstantBloopMode();
            }

            yield return null;
        }
    }
}
