/*
 * Slides a button panel in or out by one width of its own rect while switching its interactivity,
 * sparkle and pulsing, and passes clicks on to OnEventButtonClicked subscribers after a tap sound.
 * Show and Hide each start a new slide from the current position, so alternating calls move it
 * back and forth.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class EventButton : MonoBehaviour
{
	private GameEvent gameEvent;

	public delegate void EventButtonEvent ();
	public EventButtonEvent OnEventButtonClicked;

	public Button button;
	
	[System.NonSerialized] public Sparkle sparkle;
	// Use this for initialization
	void Awake ()
	{
		sparkle = GetComponent<Sparkle>();
	}
	
	// Use this for initialization
	void Start ()
	{
	   
	}
	
	// Update is called once per frame
	void Update ()
	{
	   
	}

	public void Show(bool showSparkle = true)
	{
	    if (showSparkle)
	    {
            sparkle.StartSparkle();
	    }

	    button.GetComponent<PulsatingObject>().StartPulsing();
        
		StartCoroutine(Slide(true));
		button.interactable = true;
	}

	public void Hide()
	{
		button.interactable = false;
		StartCoroutine(Slide(false));
		sparkle.StopSparkle();
		button.GetComponent<PulsatingObject>().StopPulsing();
	}

	public void ButtonClicked()
	{
        // Disabled first so a second tap cannot fire the event again before Show re-enables it.
        button.interactable = false;
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
		if (OnEventButtonClicked != null)
		{
			OnEventButtonClicked();
		}
	}

    private System.Collections.IEnumerator Slide(bool visible = true)
    {
        RectTransform rectTransform = transform as RectTransform;
        Vector2 orig = rectTransform.localPosition;
        // Showing moves right by the rect width and hiding moves left; e.g. width 200 from x=-200
        // ends at x=0.
        Vector2 dest = new Vector2(orig.x + rectTransform.rect.width * (visible ? 1 : -1), orig.y);
        
        // Slide in.
        float timeToSlideIn = 0.25f;
        float elapsed = 0f;
        while (elapsed < timeToSlideIn)
        {
            rectTransform.localPosition = Vector2.Lerp(orig, dest, elapsed / timeToSlideIn);
            elapsed += Time.deltaTime;
            yield return null;
        }

        rectTransform.localPosition = dest;
    }
}
