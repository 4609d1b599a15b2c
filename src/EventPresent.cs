/*
 * A present that opens only once, either by a direct call or after a delay: it swaps to the open
 * sprite, notifies OnOpenPresent, fades out over 0.8 seconds and then destroys its object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class EventPresent : MonoBehaviour
{
    public Sprite openSprite;
    public Sprite closedSprite;
    public Image image;
    private bool opened = false;

    public delegate void OpenPresentDelegate ();
    public OpenPresentDelegate OnOpenPresent;
    
    // Use this for initialization
    void Start ()
    {
	   
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    public void Open()
    {
        // Guards repeat opens, so subscribers are notified a single time.
        if (opened)
            return;

        opened = true;
        image.sprite = openSprite;

        if (OnOpenPresent != null)
        {
            OnOpenPresent();
        }

        StartCoroutine(DisappearPresent());
       
    }

    public IEnumerator DisappearPresent()
    {
        float fadeDuration = 0.8f;
        StartCoroutine(Singleton<GameController>.instance.LerpAlpha(gameObject, 1.0f, 0.0f, fadeDuration));

        float delay = 0.0f;
        // Waits out the same 0.8 seconds the fade runs, so the object is destroyed as the fade
        // ends.
        while (delay < fadeDuration)
        {
            delay += Time.deltaTime;
            yield return null;
        }

        Destroy(gameObject);
    }

    public void OpenAfterDelay(float delay)
    {
        StartCoroutine(_OpenAfterDelay(delay));
    }

    public IEnumerator _OpenAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!opened)
        {
            Open();
        }
    }
}
