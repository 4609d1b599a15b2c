/*
 * Drives a Spine SkeletonGraphic character inside UI. On Start it readies the animation state,
 * tints body slots from the inspector colours and starts BehaviorCoroutine, which picks a random
 * idle animation and loops it. Activate and Deactivate guard that coroutine with the running flag
 * and are tied to OnEnable and OnDisable. Pause and Unpause act through the animation time scale,
 * which is stored so it is applied once an animation state exists. Flip mirrors the character and
 * its walk range.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System.Collections.Generic;
using System.Collections;

public class SceneCharacter : MonoBehaviour
{
    public enum CharacterState { Idle, Walking };

    public bool flipped { get; protected set; }

    [System.NonSerialized]
    public RectTransform rectTransform;

    public Vector2 walkRange; // makes sense to make this relative to skeleton width

    public float idleTime;
    public float idleVariability; // when deciding to pick new idle animation, how much variability
    public float walkUnitPerSecond;

    public List<string> idleAnimationNames;
    public List<string> walkAnimationNames;

    public Color skinColor;
    public Color sleevesColor;
    public Color pantsColor;
    public Color legColor;

    SkeletonGraphic _skeleton;
    Spine.AnimationState _animationState;

    bool running;
    bool paused;

    CharacterState state;

    float timeScale = 1f;

    /// <summary>
    /// Falls back to GetComponent when the cached field is not set yet, for example before Awake
    /// has run.
    /// </summary>
    public RectTransform RectTransform
    {
        get
        {
            if (rectTransform != null) return rectTransform;
            else return GetComponent<RectTransform>();
        }
    }

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        flipped = false;

        _skeleton = GetComponentInChildren<SkeletonGraphic>();
    }

    void Start()
    {
        VerifySkeleton();
        SetColors2();
        Activate();
    }

    /// <summary>
    /// Keeps retrying on each call until the skeleton yields a non-null AnimationState. On that
    /// first success it resets to the setup pose and applies the stored time scale.
    /// </summary>
    private void VerifySkeleton()
    {
        if(_animationState == null) {
            _animationState = _skeleton.AnimationState;
            if (_animationState != null) {
                _skeleton.Skeleton.SetToSetupPose();
                _animationState.TimeScale = timeScale;
            }
        }
    }

    void Update()
    {

    }

    public void Activate() {
        if(!running) {
            running = true;
            StartCoroutine("BehaviorCoroutine");
        }
    }

    public void Deactivate() {
        if(running) {
            running = false;
            StopCoroutine("BehaviorCoroutine");
        }
    }

    public IEnumerator BehaviorCoroutine() {
        state = CharacterState.Idle;

        string idleAnim = idleAnimationNames.GetRandom();
        ResetAndStartAnimation(idleAnim, true);
        // The coroutine ends after one frame; the looping idle animation carries on by itself.
        yield return null;
    }

    public void Flip() {
        // Negating the x scale mirrors the graphic. walkRange is negated as well so it stays on
        // the facing side, and flipped toggles on each call.
        rectTransform.localScale = new Vector3(rectTransform.localScale.x * -1, rectTransform.localScale.y, rectTransform.localScale.z);
        walkRange *= -1;
        flipped = !flipped;
    }

    /// <summary>
    /// Does nothing when there is no skeleton or no animation state yet. Otherwise it clears the
    /// track and resets the bones to the setup pose before setting the new animation, so no pose
    /// from the previous animation lingers.
    /// </summary>
    void ResetAndStartAnimation(string animation, bool loop, int track = 0) {
        if (_skeleton == null) return;
        VerifySkeleton();
        if (_animationState == null) return;
        _animationState.ClearTrack(track);
        _skeleton.Skeleton.SetBonesToSetupPose();
        _animationState.SetAnimation(track, animation, loop);
        _animationState.TimeScale = timeScale;
    }

    public void Pause() {
        paused = true;
        SetTimeScale(0f);
    }

    public void Unpause() {
        paused = false;
        SetTimeScale(1f);
    }

    public bool IsPaused() {
        return paused;
    }

    public void OnDisable()
    {
        if (running) Deactivate();
    }

    public void OnEnable()
    {
        if (!running) Activate();
    }

    /// <summary>
    /// Stored even when no animation state exists, so that VerifySkeleton and
    /// ResetAndStartAnimation can apply it later.
    /// </summary>
    public void SetTimeScale(float timescale) {
        timeScale = timescale;
        if (_animationState != null)
            _animationState.TimeScale = timescale;
    }

    public void SetGrayscale() {
        _skeleton.material = InvestmentCell.grayscaleMaterial;
    }

    public void RemoveGrayscale() {
        // Assigning null returns the Graphic to its default material.
        _skeleton.material = null;
    }

    /// <summary>
    /// Tints skin and hair slots named in one naming scheme; slots the skeleton lacks are skipped
    /// by AttemptSetColor.
    /// </summary>
    public void SetColors(Color hairColor, Color skinColor) {
        if (_skeleton == null || _skeleton.Skeleton == null) return;

        AttemptSetColor("arm-left-01", skinColor);
        AttemptSetColor("arm-right-01", skinColor);
        AttemptSetColor("arm-left-02", skinColor);
        AttemptSetColor("arm-right-02", skinColor);
        AttemptSetColor("arm-left-03", skinColor);
        AttemptSetColor("arm-right-03", skinColor);
        AttemptSetColor("arm-left-04", skinColor);
        AttemptSetColor("arm-right-04", skinColor);
        AttemptSetColor("arm-left-05", skinColor);
        AttemptSetColor("arm-right-05", skinColor);
        AttemptSetColor("leg_left-01", skinColor);
        AttemptSetColor("leg_right-01", skinColor);
        AttemptSetColor("head", skinColor);

        AttemptSetColor("hair-back-01", hairColor);
        AttemptSetColor("hair-back-02", hairColor);
        AttemptSetColor("hair-base-01", hairColor);
        AttemptSetColor("hair-base-02", hairColor);
    }

    /// <summary>
    /// Uses a second slot-naming scheme, where a colour with alpha 0 means those slots are left
    /// alone. The leg slots get skinColor first, and legColor overrides it when it is set.
    /// </summary>
    public void SetColors2() {
        if(_skeleton == null || _skeleton.Skeleton == null) return;

        if(skinColor.a > 0) {
            AttemptSetColor("left arm 1", skinColor);
            AttemptSetColor("left arm 2", skinColor);
            AttemptSetColor("right arm 1", skinColor);
            AttemptSetColor("right arm2", skinColor);
            AttemptSetColor("right arm 2", skinColor);
            AttemptSetColor("left leg", skinColor);
            AttemptSetColor("right leg", skinColor);
            AttemptSetColor("head", skinColor);
        }

        if(sleevesColor.a > 0) {
            //sleeves
            AttemptSetColor("left arm sleeve", sleevesColor);
            AttemptSetColor("right arm sleeve", sleevesColor);
        }

        if(pantsColor.a > 0) {
            //pants
            AttemptSetColor("bottom", pantsColor);
        }

        if(legColor.a > 0) {
            AttemptSetColor("left leg", legColor);
            AttemptSetColor("right leg", legColor);
        }
    }

    /// <summary>
    /// FindSlot returns null for an unknown name, so absent slots are ignored. Callers must check
    /// _skeleton.Skeleton beforehand.
    /// </summary>
    public void AttemptSetColor(string slotName, Color color) {
        var s = _skeleton.Skeleton.FindSlot(slotName);
        if(s != null) {
            s.SetColor(color);
        }
    }
}
