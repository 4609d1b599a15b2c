/*
 * Floating number text that rises and can fade, recycled through a static pool shared by all
 * instances. CreateAtPosition takes the first inactive pooled label, or instantiates the prefab
 * when none is free. It then resets the label and starts the coroutine. At the end the coroutine
 * deactivates and detaches the label, which makes it free for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NumericFeedback : MonoBehaviour
{
    public Text label;

    private static List<NumericFeedback> pool = new List<NumericFeedback>();

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void AnimateFeedback(float ttl, float rise, bool fade)
    {
        StartCoroutine(AnimateFeedbackCoRot(ttl, rise, fade));
    }

    public IEnumerator AnimateFeedbackCoRot(float ttl, float rise, bool fade)
    {
        float elapsed = 0;
        Vector2 orig = transform.localPosition;
        Vector2 dest = new Vector2(orig.x, orig.y + rise);
        while (elapsed < ttl)
        {
            float progress = elapsed / ttl;
            transform.localPosition = Vector2.Lerp(orig, dest, progress);

            // The fade covers the last 40% of the lifetime. With a ttl of 1, at 0.8 s the progress
            // is (0.8 - 0.6) / 0.4 = 0.5, so the alpha is 0.5.
            if (fade && elapsed > ttl * 0.6)
            {
                progress = (elapsed - (ttl * 0.6f)) / (ttl * 0.4f);
                Color prevColor = label.canvasRenderer.GetColor();
                label.canvasRenderer.SetColor(new Color(prevColor.r, prevColor.g, prevColor.b, 1f * (1f - progress)));
            }

            elapsed += Time.deltaTime;
            yield return null;
        }
        // An inactive object counts as free, because CreateAtPosition only picks labels that are
        // not active in the hierarchy. Detaching takes the label off its old parent until it is
        // reused.
        gameObject.SetActive(false);
        transform.SetParent(null, false);
    }

    public static NumericFeedback CreateAtPosition(Vector2 position, string text, Color color, float ttl, float rise, bool fade, Transform parentTrans)
    {
        NumericFeedback numericFeedback = null;

        for (int i = 0; i < pool.Count; i++)
        {
            NumericFeedback candidate = pool[i];

            if (!candidate.gameObject.activeInHierarchy)
            {
                numericFeedback = candidate;
                break;
            }
        }

        if (numericFeedback == null)
        {
            // Reached only when no pooled label is free. The new label joins the static pool for
            // later reuse.
            GameObject instance = (GameObject)Instantiate(Resources.Load("Prefabs/NumericFeedbackText"));
            numericFeedback = instance.GetComponent<NumericFeedback>();
            pool.Add(numericFeedback);
        }

        numericFeedback.transform.SetParent(parentTrans, false);
        numericFeedback.gameObject.SetActive(true);
        numericFeedback.transform.localPosition = (Vector3)position;
        // The alpha set by a fade lives on the canvas renderer, so it is reset here.
        numericFeedback.label.canvasRenderer.SetAlpha(1f);
        numericFeedback.label.color = color;
        numericFeedback.label.text = text;
        numericFeedback.AnimateFeedback(ttl, rise, fade);
        return numericFeedback;
    }
}
