/*
 * Drives a UI spinner: while spinning, one coroutine turns the spinner image three full turns and
 * eases down over the last turn, rests five seconds, and repeats, while a second coroutine pulses
 * the object's scale. Both loops share the keepSpinning flag. StopSpinning ends the pulse on the
 * next frame but lets the spin finish its current cycle and wait before isSpinning clears.
 * SetRunningBoost separately sets the bonus text, the banner sprite and a resting angle for the
 * spinner.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class SpinnerIcon : MonoBehaviour
{
    public Text timerText;
    public Text bonusText;
    public Button button;
    public Image spinnerImage;
    public Image banner;
    public List<Sprite> bannerSprites;
    public int runningBoost;

    Coroutine spinningRoutine;
    bool keepSpinning = false;
    bool isSpinning = false;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnDestroy()
    {
    }

    public void SetSpinning()
    {
        // The guard stops repeated calls from stacking extra spin and pulse coroutines while
        // isSpinning is true.
        if (!isSpinning)
        {
            StartCoroutine(SpinningRoutine());
            StartCoroutine(PulseRoutine());
        }
    }

    public bool IsSpinning()
    {
        return isSpinning;
    }

    IEnumerator SpinningRoutine()
    {
        keepSpinning = true;
        isSpinning = true;

        while (keepSpinning)
        {
            float initialVelocity = 800;
            float velocity = initialVelocity;
            float rotation = 0;
            float elapsed = 0;
            float totalSpin = 1080;
            float slowThreshold = 720;

            // Set overwrites all three angles below, so each cycle starts from zero degrees
            // whatever angle the image had before.
            Vector3 eulerRotation = spinnerImage.transform.localRotation.eulerAngles;

            while(rotation < totalSpin)
            {
                // The spinner turns at 800 degrees per second for the first 720 degrees, then its
                // speed eases down along a sine curve to 30 percent, or 240 degrees per second.
                // For example, at 900 degrees t is 0.5, the sine gives about 0.71 and the velocity
                // is about 404.
                if (rotation > slowThreshold)
                {
                    float t = (rotation - slowThreshold) / (totalSpin - slowThreshold);
                    t = Mathf.Sin(t * Mathf.PI * 0.5f);
                    velocity = Mathf.Lerp(1, 0.3f, t) * initialVelocity;
                }

                float delta = velocity * Time.deltaTime;
                rotation += delta;
                eulerRotation.Set(0, 0, rotation);
                spinnerImage.transform.localRotation = Quaternion.Euler(eulerRotation);
                elapsed += Time.deltaTime;

                yield return null;
            }

            yield return new WaitForSeconds(5);
        }

        isSpinning = false;
    }

    public IEnumerator PulseRoutine()
    {
        float elapsed = 0;
        float interval = 1;

        RectTransform trans = this.transform as RectTransform;
        Vector3 startScale = trans.localScale;
        Vector3 endScale = startScale * 1.05f;

        while(keepSpinning)
        {
            // The scale swings between the start scale and 5 percent larger, with a two-second
            // period that begins at the midpoint.
            float t = 0.5f + 0.5f * Mathf.Sin(elapsed * Mathf.PI / interval);
            trans.localScale = Vector3.Lerp(startScale, endScale, t);
            elapsed += Time.deltaTime;

            yield return null;
        }

        trans.localScale = startScale;
    }

    public void StopSpinning()
    {
        keepSpinning = false;
    }

    public void SetRunningBoost(int value)
    {
        if (value == runningBoost)
            return;

        runningBoost = value;
        bonusText.text = string.Format("{0}x", value);

        // Boost 2 maps to sprite 0 at 90 degrees, 3 to sprite 1 at 180 degrees, and 4 to sprite 2
        // at 0 degrees. Other values are clamped to the sprite list's range, and any index past 2
        // keeps 0 degrees.
        int imgIndex = value - 2;

        // Index
        imgIndex = Mathf.Clamp(imgIndex, 0, bannerSprites.Count - 1);
        banner.sprite = bannerSprites[imgIndex];

        // Rotation
        float rotation = 0;
        switch(imgIndex)
        {
            case 0:
                rotation = 90;
                break;

            case 1:
                rotation = 180;
                break;

            case 2:
                rotation = 0;
                break;                
        }

        spinnerImage.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));
    }
}
