/*
 * Runs a one-shot promotion popup. A random passive task is promoted through the gild manager,
 * then the dialog fills its labels and staff scene and drives the animation with coroutines.
 * PresentPromotion works out the tier pair and threshold, resets the layout, then starts the
 * spinning starburst and AnimatePromotion side by side. AnimatePromotion fades in, fills the
 * progress bar, shows the tier-up label and fireworks when a threshold is hit, fades out and
 * destroys its own GameObject. Fireworks come from a per-dialog pool and take skins in an order
 * shared by every dialog through static fields.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using IdleEngine;
using UnityEngine;
using UnityEngine.UI;

public class NewPromotionDialog : MonoBehaviour
{
	/// <summary>
	/// Marks the case with no next tier. PresentPromotion keeps this value when the tier is past
	/// the threshold list, and AnimatePromotion skips the progress bar and tier-up steps when it
	/// sees it.
	/// </summary>
	private const float kMaxTier = 1000000;
	
	public Image overlay;
    public Image starburst;
	public Image progressBar;
	public RectTransform sceneContainer;
	public RectTransform staffContainer;
	public RectTransform textContainer;
	public RectTransform progressContainer;
	public RectTransform fireworksContainer;
	
	private InvestmentScene staffScene;
    #region Labels
	public Text mainLabel;
	public Text lowTierLabel;
	public Text highTierLabel;
	public Text progressLabel;
	public Text tierUpLabel;
    #endregion
    
    #region Effects
	public ParticleSystem twinkleEmitter;
    #endregion
    
    #region Fireworks
	public SkeletonGraphic fireworkPrefab;
	public List<SkeletonGraphic> fireworkPool = new List<SkeletonGraphic>();
    /// <summary>
    /// The skin list and its cursor are static, so the cycle carries on across dialogs. AddFirework
    /// reshuffles the list and resets the cursor once every name has been used.
    /// </summary>
    private static List<string> fireworkTypes = new List<string>{"firework-cat", "firework-small", "firework-large"};
    private static int fireworkIndex = 0;
    	
    #endregion

	void Awake()
	{
		// Puts the dialog in its hidden start state before its first frame.
		PrepareForAnimation();
	}
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
    public void GrantAndPresentRandomPromotion()
    {
        // Boosts are rebuilt right after gilding, so they reflect the new gild level before the
        // dialog shows it. The analytics event carries the promoted task's identifier.
        PassiveTask promotedStaff = GildManager.instance.GildRandomPassiveTask();
        GildManager.instance.GenerateBoostsFromGildLevels();
        
        AnalyticsManager.instance.TagEvent("StaffPromotion", new Dictionary<string, object>
        {
            {"staff_promoted", promotedStaff.identifier},
        });
        
        PresentPromotion(promotedStaff);
        
    }    
    
    public void PrepareForAnimation()
    {
        // Hidden start state for the intro: the overlay is fully transparent, the staff container
        // is shrunk to near zero, and the text is pushed right by the dialog's own width.
        // AnimatePromotion reads these values as its start points, so this must run before that
        // coroutine starts.
        RectTransform rectTransform = transform as RectTransform;
        
        overlay.GetComponent<CanvasRenderer>().SetAlpha(0);
        staffContainer.localScale = Vector3.one * 0.001f;
        
        textContainer.anchoredPosition = new Vector2(rectTransform.rect.width, textContainer.anchoredPosition.y);
    }
    
    public void PresentPromotion(PassiveTask staff)
    {
        // Only one staff scene exists at a time, so any previous one is destroyed before the new
        // prefab is loaded.
        if (staffScene != null)
        {
            Destroy(staffScene.gameObject);
        }
        // The prefab is looked up by the task's image path. If none is found, the scene area stays
        // empty but the labels and animation still run.
        InvestmentScene scenePrefab = Resources.Load<InvestmentScene>(staff.image);
        if (scenePrefab != null)
        {
            staffScene = Instantiate(scenePrefab);
            staffScene.gameObject.SetActive(true);
            staffScene.transform.SetParent(sceneContainer, false);
            staffScene.transform.localPosition = new Vector3(0, 25, 0);
            // The scene is shown as owned, with one member, and paused, so it is a still picture.
            staffScene.SetOwned(true);
            staffScene.SetPopulation(1);
            staffScene.Pause();
        }
        
        mainLabel.text = string.Format("{0} Promoted!", staff.displayName);
        int gildTier = GildManager.instance.GildTierOfPassiveTask(staff);
        int gildLevel = GildManager.instance.GildLevelOfPassiveTask(staff);
        // A tier counts as just reached when the gild level equals that tier's threshold exactly,
        // meaning this promotion crossed it. The bounds check keeps a tier of zero, or one past
        // the list, from indexing out of range.
        bool tierJustReached = false;
        
        if ((gildTier - 1) < GildManager.instance.GildTierThresholds.Count && gildTier > 0)
        {
            if (GildManager.instance.GildTierThresholds[gildTier - 1] == gildLevel)
            {
                tierJustReached = true;
            }
        }
        
        int lowTier = 0;
        int highTier = 0;
                
        // Worked example with thresholds [10, 25]. Tier 1 at level 10 is just reached, which gives
        // the labels Tier 1 and Tier 2 and a threshold of 10. Tier 1 at level 12 is not, which
        // gives Tier 2 and Tier 3 and a threshold of 25.
        if (tierJustReached)
        {
            lowTier = gildTier - 1;
            highTier = gildTier;
        }
        else
        {
            lowTier = gildTier;
            highTier = gildTier + 1;                
        }
            
        lowTierLabel.text = string.Format("Tier {0}", lowTier + 1);
        highTierLabel.text = string.Format("Tier {0}", highTier + 1);
        float tierThreshold = kMaxTier;
        
        // The bar starts at the level before this promotion, divided by the threshold: level 10
        // with threshold 10 starts at 0.9. When lowTier is past the list there is no next tier, so
        // the bar is hidden and tierThreshold keeps kMaxTier.
        if (lowTier < GildManager.instance.GildTierThresholds.Count)
        {
            tierThreshold = GildManager.instance.GildTierThresholds[lowTier];
            progressBar.fillAmount = (gildLevel - 1.0f) / tierThreshold;
        }
        else
        {
            progressContainer.gameObject.SetActive(false);            
        }
        // The hidden start state is set again right before the coroutines start, because they
        // capture these positions as their starting values.
        PrepareForAnimation();
        
        StartCoroutine(StarburstRoutine());
        // The old and new counts passed in are the levels before and after this promotion.
        StartCoroutine(AnimatePromotion(gildLevel-1, gildLevel, tierThreshold));        
    }
    
    public IEnumerator StarburstRoutine()
    {
        float rotation = 0;
        Vector3 euler = new Vector3(0, 0, 0);
        float timeElapsed = 0;
        float degreesPerSecond = 150;
        // Spins at 150 degrees per second for as long as the dialog stays active and enabled.
        while (isActiveAndEnabled)
        {
            rotation += degreesPerSecond * Time.deltaTime;
            euler.Set(0, 0, rotation);
            starburst.transform.localRotation = Quaternion.Euler(euler);        
            yield return null;
        }        
    }
    
    /// <summary>
    /// The phases run in sequence: a 0.35 s intro, the twinkle, an optional progress fill and
    /// tier-up, a 1.5 s hold, a 0.35 s outro, then the dialog destroys itself.
    /// </summary>
    public IEnumerator AnimatePromotion(float oldCount, float newCount, float tierThreshold = kMaxTier)
    {
        float elapsed = 0;
        float duration = 0.35f;
        
        float fadeDuration = 0.2f;
        float otherWait = 0.1f;
                
        Vector2 textStart = textContainer.anchoredPosition;
        Vector2 textMidpoint = new Vector2(0, textContainer.anchoredPosition.y)        ;
        // The text slides from its right offset to the centre, and later out to the mirrored
        // offset on the left.
        Vector2 textEnd = new Vector2(-textStart.x, textContainer.anchoredPosition.y);

        CanvasRenderer overlayRdr = overlay.GetComponent<CanvasRenderer>();
        
        Vector3 startScale = staffContainer.localScale;
        
        // Audio
    	AudioManager.instance.PlaySound(AudioManager.instance.crowdCheer2, AudioChannels.CrowdOverlayAudioChannel, false, false, 1.0f);

        while (elapsed < duration)
        {
            float fadeElapsed = elapsed / fadeDuration;
            // Intro timing: the overlay alpha and the text slide finish at 0.2 s. The staff scale
            // waits 0.1 s, then grows over the remaining 0.25 s. Vector2.Lerp clamps t, so the
            // unclamped text value stops at the midpoint.
            float otherElapsed = (elapsed - otherWait) / (duration - otherWait);
            otherElapsed = Mathf.Clamp(otherElapsed, 0.0f, 1.0f);
            
            overlayRdr.SetAlpha(Mathf.Clamp(fadeElapsed, 0.0f, 1.0f));
            staffContainer.localScale = Vector3.Lerp(startScale, Vector3.one, otherElapsed);
            textContainer.anchoredPosition = Vector2.Lerp(textStart, textMidpoint, fadeElapsed);    
            
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // Snaps to the final values, since the last frame's elapsed time can stop short of the
        // full duration.
        staffContainer.localScale = Vector3.one;
        textContainer.anchoredPosition = textMidpoint;
        
        twinkleEmitter.gameObject.SetActive(true);
        twinkleEmitter.Play();
        
        yield return new WaitForSeconds(0.1f);
        
        // lerp progress bar
        if (tierThreshold != kMaxTier)
        {
            // This phase runs only when a real threshold was found. Over 0.5 s the bar goes from
            // the pre-promotion fill to newCount divided by the threshold, for example from 11/25
            // = 0.44 to 12/25 = 0.48.
            elapsed = 0;
            duration = 0.5f;
            float oldFillAmount = progressBar.fillAmount;
            float newFillAmount = newCount / tierThreshold;
            while (elapsed < duration)
            {
                var t = elapsed / duration;
                progressBar.fillAmount = Mathf.Lerp(oldFillAmount, newFillAmount, t);                                             
                elapsed += Time.deltaTime;
                yield return null;
            }
            
            
            // The exact-equality check below matches the just-reached case from PresentPromotion.
            // For example, level 10 on threshold 10 gives a full bar and triggers the tier-up.
            progressBar.fillAmount = newFillAmount;
            
            //  excitement
            if (newCount == tierThreshold)
            {
                yield return new WaitForSeconds(0.6f); // wait for progress bar to finish filling to present the "tier up"
                    
                progressContainer.gameObject.SetActive(false);

                yield return new WaitForSeconds(0.05f);
                
                // animate "tier up"
                Vector3 tierStartScale = Vector3.one * 0.01f;
                Vector3 tierEndScale = Vector3.one;
                
                tierUpLabel.transform.localScale = tierStartScale;
                // Reuses the high tier label, so "Tier 2" becomes "TIER 2!".
                tierUpLabel.text = (highTierLabel.text + "!").ToUpper();
                tierUpLabel.gameObject.SetActive(true);
                
                // Fireworks run in parallel for about 1.8 s while the label grows from 1% to full
                // size over 0.3 s.
                StartCoroutine(GenerateFireworks(1.8f));
                
                elapsed = 0;
                duration = 0.3f;
                while (elapsed < duration)
                {
                    tierUpLabel.transform.localScale = Vector3.Lerp(tierStartScale, tierEndScale, elapsed / duration);
                    elapsed += Time.deltaTime;
                    yield return null;
                }
                
                tierUpLabel.transform.localScale = tierEndScale;            
            }
        }
        
        yield return new WaitForSeconds(1.5f);
        twinkleEmitter.Stop();
        
        elapsed = 0;
        duration = 0.35f;
        
        // Animate out
        while (elapsed < duration)
        {
            // Outro timing: the staff shrinks back to its start scale and the text slides left
            // during the first 0.1 s. The overlay fades only over the last 0.2 s, from 0.15 s to
            // 0.35 s.
            float fadeElapsed = (elapsed - (duration - fadeDuration)) / fadeDuration;
            float otherElapsed = (elapsed) / otherWait;
            otherElapsed = Mathf.Clamp(otherElapsed, 0.0f, 1.0f);
            
            overlayRdr.SetAlpha(1 - Mathf.Clamp(fadeElapsed, 0.0f, 1.0f));            
            staffContainer.localScale = Vector3.Lerp(Vector3.one, startScale, otherElapsed);
            textContainer.anchoredPosition = Vector2.Lerp(textMidpoint, textEnd, otherElapsed);                                       
            
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // The dialog removes itself, and its running coroutines stop with it.
        Destroy(gameObject);
    }
    
    public IEnumerator GenerateFireworks(float duration)
    {
        // This is a do-while, so at least one firework fires even for a zero duration. After that,
        // one fires every 0.15 s until the remaining time reaches zero or below.
        float interval = 0.15f;
        
        do
        {
            AddFirework();
            
            yield return new WaitForSeconds(interval);          
            
            duration -= interval;
  
        }
        while (duration > 0);        
    }
    
    private void ResetAndStartAnimation(SkeletonGraphic obj, string animation)
    {
        // Does nothing when the animation state is not yet built; otherwise the new animation
        // loops on track 0.
        var state = obj.AnimationState;
        if (state != null) 
        {
            state.ClearTracks();
            state.SetAnimation(0, animation, true);
        }
    }
    
    private void StopAnimation(SkeletonGraphic obj)
    {
        var state = obj.AnimationState;
        if (state != null) 
        {
            state.ClearTracks();
        }
    }
    
    
    private void AddFirework()
    {
        SkeletonGraphic firework;
        // Pooled fireworks are reused. New ones are parented to the container once, when created.
        if (fireworkPool.Count > 0)
        {
            firework = fireworkPool.Pop();
        }
        else
        {
            firework = Instantiate<SkeletonGraphic>(fireworkPrefab);
            firework.rectTransform.SetParent(fireworksContainer, false);
            
        }
        
        firework.gameObject.SetActive(true);
        
        // The first pass uses the declared order; every later pass uses a reshuffled order.
        if (fireworkIndex >= fireworkTypes.Count)
        {
            fireworkTypes.Shuffle();
            fireworkIndex = 0;
        }
        
        // Skin
        firework.Skeleton.SetSkin(fireworkTypes[fireworkIndex++]);
        firework.Skeleton.SetToSetupPose();

        
        // Animation
        firework.rectTransform.localPosition = new Vector3(Random.Range(-fireworksContainer.rect.width * 0.5f,
                                                                        fireworksContainer.rect.width * 0.5f),
                                                           
                                                           Random.Range(-fireworksContainer.rect.height * 0.5f,
                                                                        fireworksContainer.rect.height * 0.5f));
        
        // Half the time the x scale is negated. Because it multiplies the current scale, a pooled
        // firework's facing flips relative to its last use rather than being set outright.
        if (Random.Range(0, 2) == 0)
        {
            firework.rectTransform.localScale = new Vector3(firework.rectTransform.localScale.x * -1,
                                                            firework.rectTransform.localScale.y,
                                                            firework.rectTransform.localScale.z);
        }
        
        // Each firework has its own coroutine, which returns it to the pool.
        StartCoroutine(FireworkCoroutine(firework));
    }
    
    private IEnumerator FireworkCoroutine(SkeletonGraphic firework)
    {
        firework.AnimationState.ClearTracks();
        // The animation plays once without looping. After 0.7 s the firework is hidden and added
        // back to this dialog's pool.
        firework.AnimationState.SetAnimation(0, "firework", false);
        
        yield return new WaitForSeconds(.7f);
        
        firework.gameObject.SetActive(false);
        fireworkPool.Add(firework);
    }
}
