/*
 * Plays a two-part retirement overlay. _StartRetirement grows the cat image from 0.1 to 5 times
 * scale and slides the header to x 0 while showing the next campaign number. _CloseRetirement
 * shrinks the cat again and pushes the header off to the right. state moves from RetirementStart
 * to RetirementWait after the intro, then to RetirementEnd and back to Idle after the close.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RetirementAnimationDialog : MonoBehaviour {

    public enum RetirementState { Idle, RetirementStart, RetirementWait, RetirementEnd };

    public RetirementAnimationDialog.RetirementState state;

    public Image catImage;
    public Text headerText;

	void Start () {

	}
	
	void Update () {
	}

    public void StartRetirement() {
        StartCoroutine(_StartRetirement());
    }

    public IEnumerator _StartRetirement() {

        state = RetirementState.RetirementStart;

        // Shows the num_prestige record plus two; for example, a record of 0 shows "Campaign #2".
        this.headerText.text = string.Format("Campaign #{0}", Singleton<AchievementManager>.instance.GetRecord("num_prestige") + 2);

        var tinyScale = 0.1f * Vector3.one;
        var hugeScale = 5f * Vector3.one;

        var headerStart = this.headerText.rectTransform.anchoredPosition;
        var centerHeader = new Vector3(0, headerStart.y);

        this.catImage.transform.localScale = tinyScale;
        this.headerText.rectTransform.anchoredPosition = headerStart;

        var elapsed = 0f;
        var duration = 1f;

        while(elapsed < duration) {
            var t = elapsed / duration;

            // Vector3.Lerp clamps t, so t1 = 2t - 1 keeps the header still for the first half of
            // the duration and then slides it to centre. t2 = 1.5t makes the cat reach full size
            // at two thirds of the duration.
            var t1 = 2 * (t) - 1;
            var t2 = 1.5f * t;
            this.catImage.transform.localScale = Vector3.Lerp(tinyScale, hugeScale, t2);
            this.headerText.rectTransform.anchoredPosition = Vector3.Lerp(headerStart, centerHeader, t1);

            elapsed += Time.deltaTime;

            yield return null;
        }

        // Set to precise ending values to avoid any misplacement
        this.catImage.transform.localScale = Vector3.Lerp(tinyScale, hugeScale, 1);
        this.headerText.rectTransform.anchoredPosition = Vector3.Lerp(headerStart, centerHeader, 1);

        this.state = RetirementState.RetirementWait;
    }

    public IEnumerator _CloseRetirement() {
        this.state = RetirementState.RetirementEnd;

        // Cat Image
        var tinyScale = 0.1f * Vector3.one;
        var hugeScale = 5f * Vector3.one;

        // Header Text
        var centerHeader = this.headerText.rectTransform.anchoredPosition;
        // The end x is the dialog's own width, so the header slides out to the right.
        var headerEnd = new Vector2((this.transform as RectTransform).rect.width, centerHeader.y);

        var elapsed = 0f;
        var duration = 1f;

        // Reverse of the start animation
        while(elapsed < duration) {
            var t = elapsed / duration;

            // t1 = 1.5t - 0.5 holds the cat at full size for the first third before shrinking it;
            // t2 = 2t moves the header off in half the duration.
            var t1 = 1.5f * (t) - 0.5f;
            var t2 = 2 * t;
            this.catImage.transform.localScale = Vector3.Lerp(hugeScale, tinyScale, t1);
            this.headerText.rectTransform.anchoredPosition = Vector3.Lerp(centerHeader, headerEnd, t2);

            elapsed += Time.deltaTime;
            yield return null;
        }

        // Set to precise ending values to avoid any misplacement
        this.catImage.transform.localScale = Vector3.Lerp(hugeScale, tinyScale, 1);
        // The header is parked at minus the width, on the left. The next _StartRetirement takes
        // the current position as its start, so the header then slides in from the left.
        this.headerText.rectTransform.anchoredPosition = new Vector2(-headerEnd.x, headerEnd.y);

        this.state = RetirementState.Idle;
    }

    public void CloseRetirement() {
        StartCoroutine(_CloseRetirement());
    }
}
