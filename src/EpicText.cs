/*
 * Pops a UI Text by scaling it up and back down over 0.2 seconds, after an optional delay, using
 * the assigned Text or, failing that, the one on this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class EpicText : MonoBehaviour
{
    public Text epicText;
	
	
	private void Start ()
	{
	    if (epicText == null)
        {
            epicText = GetComponent<Text>();
        }
	}

    public void BeEpic(float scale = 1.25f, float delay = 0f)
    {
        if (epicText != null)
        {
            StartCoroutine(EpicRoutine(epicText, scale, delay));
        }
    }
    
    private System.Collections.IEnumerator EpicRoutine(Text text, float scale, float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        Vector3 startScale = epicText.transform.localScale;
        Vector3 zoomScale = epicText.transform.localScale * scale;

        float elapsed = 0f;
        float duration = 0.2f;
        while (elapsed < duration)
        {
            float val = elapsed / duration;
            // Parabola 4v(1-v): v=0.5 gives 1 (full zoom), v=0.25 gives 0.75, v=0 and v=1 give 0.
            val = -4.0f * val * val + 4.0f * val;

            epicText.transform.localScale = Vector3.Lerp(startScale, zoomScale, val);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The last frame can stop short of zero, so the exact start scale is restored.
        epicText.transform.localScale = startScale;
    }
}
