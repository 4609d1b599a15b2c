/*
 * Shows floating reward icons that fly from where they appear to a currency counter.
 * CreateAtPosition either reuses an inactive pooled instance or instantiates the ClickImage prefab
 * from Resources, then resets its scale and alpha and picks the sprite for the loot type. The
 * caller then sets destination and calls BeginAnimation. The coroutine moves the icon along a
 * curve, fades and shrinks it near the end, invokes OnIconDestinationReached once and deactivates
 * the object, which frees it in the shared static pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClickIcon : MonoBehaviour
{
    /// <summary>
    /// Kind of reward, chosen from a currency id by LootTypeForString and used to pick the sprite.
    /// </summary>
    public enum LootType
    {
        kLootCash,
        kLootVote,
        kLootNegativeVote,
        kLootGem,
        kLootPoliticalCapital,
        kLootEventPoint,
        kLootStaffUpgrade
    }

    public delegate void DoneDelegate();

    /// <summary>
    /// Invoked once when the flight ends, then cleared so that a reused icon does not fire an
    /// earlier caller's callback.
    /// </summary>
    public DoneDelegate OnIconDestinationReached;

    /// <summary>
    /// Shared by all icons; an inactive entry counts as free, and destroyed entries are pruned
    /// during lookup.
    /// </summary>
    private static List<ClickIcon> iconPool = new List<ClickIcon>();
    /// <summary>
    /// Static targets in the parent's local space; of these, this class reads only voteDestination,
    /// as the fallback destination.
    /// </summary>
    public static Vector2 cashDestination;
    public static Vector2 voteDestination;
    public static Vector2 antiVoteDestination;
    public static Vector2 gemDestination;
    public static Vector2 capitalDestination;
    public static Vector2 eventPointDestination;
    public static Vector2 staffUpgradeDestination;

    public Image cashIcon;
    public Image voteIcon;
    public Sprite negativeVoteIcon;
    public Sprite gemIcon;
    public Sprite capitalIcon;
    public Sprite eventPointIcon;
    public Sprite staffUpgradeIcon;

    /// <summary>
    /// scaleIn grows the icon during the first 20% of the flight; scaleOut shrinks it after 70%.
    /// </summary>
    public bool scaleIn;
    public bool scaleOut = true;
    public Image icon;
    public Text label;
    public Vector2 destination;
    /// <summary>
    /// Multiplies elapsed time, so a value of 2 finishes the flight in half the time; reset to 1
    /// after each flight.
    /// </summary>
    public float timeScale = 1f;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Maps a currency id to a loot type. For votes the sign of amount decides, so 0 or less gives
    /// the negative-vote icon; any unknown id falls back to cash. Example: ("votes", -5) gives
    /// kLootNegativeVote.
    /// </summary>
    public static LootType LootTypeForString(string currencyID, double amount = 1)
    {
        switch (currencyID)
        {
            case "votes":
                return amount > 0 ? LootType.kLootVote : LootType.kLootNegativeVote;

            case "coin":
                return LootType.kLootCash;

            case "gem":
                return LootType.kLootGem;

            case "political_capital":
                return LootType.kLootPoliticalCapital;

            case "event_point":
                return LootType.kLootEventPoint;

            case "gild":
                return LootType.kLootStaffUpgrade;

            default:
                return LootType.kLootCash;
        }
    }

    public static ClickIcon CreateAtPosition(Vector2 position, string text, ClickIcon.LootType type, Transform parentTrans)
    {
        ClickIcon icon = null;
        for (int i = 0; i < iconPool.Count; i++)
        {
            ClickIcon pooledIcon = iconPool[i];
            // Unity's overloaded null check also catches destroyed icons; i-- stops the loop from
            // skipping the entry that shifts into this slot.
            if (pooledIcon == null || pooledIcon.gameObject == null)
            {
                iconPool.RemoveAt(i);
                i--;
                continue;
            }

            if (!pooledIcon.gameObject.activeInHierarchy)
            {
                // Drawn above its siblings.
                pooledIcon.gameObject.transform.SetAsLastSibling();
                pooledIcon.gameObject.SetActive(true);
                icon = pooledIcon;
                break;
            }
        }

        if (icon == null)
        {
            GameObject obj = Instantiate(Resources.Load("Prefabs/ClickImage")) as GameObject;
            icon = obj.GetComponent<ClickIcon>();
            iconPool.Add(icon);
        }

        // With worldPositionStays false, the position is kept as a local value in the new parent,
        // which the next line then sets.
        icon.transform.SetParent(parentTrans, false);
        icon.transform.localPosition = position;
        icon.transform.localScale = Vector2.one;
        icon.icon.transform.localScale = Vector2.one;
        icon.label.transform.localScale = Vector2.one;
        icon.icon.canvasRenderer.SetAlpha(1f);
        icon.label.canvasRenderer.SetAlpha(1f);

        Sprite useIcon = null;
        if (type == LootType.kLootCash)
        {
            // Cash and vote sprites come from Image fields; the other types use Sprite fields.
            useIcon = icon.cashIcon.sprite;
        }
        else if (type == LootType.kLootVote)
        {
            useIcon = icon.voteIcon.sprite;
        }
        else if (type == LootType.kLootNegativeVote)
        {
            useIcon = icon.negativeVoteIcon;
        }
        else if (type == LootType.kLootGem)
        {
            useIcon = icon.gemIcon;
        }
        else if (type == LootType.kLootPoliticalCapital)
        {
            useIcon = icon.capitalIcon;
        }
        else if (type == LootType.kLootEventPoint)
        {
            useIcon = icon.eventPointIcon;
        }
        else if (type == LootType.kLootStaffUpgrade)
        {
            useIcon = icon.staffUpgradeIcon;
        }

        icon.icon.sprite = useIcon;
        icon.label.text = text;
        // Cleared so that BeginAnimation uses voteDestination unless the caller sets a destination
        // first.
        icon.destination = Vector2.zero;

        return icon;
    }

    public void BeginAnimation()
    {
        if (destination == Vector2.zero)
        {
            destination = voteDestination;
        }

        StartCoroutine(AnimateClickIcon());
    }

    /// <summary>
    /// Flight time scales with distance: under 100 units 0.5 s, under 200 0.75 s, up to 500 1 s,
    /// above 500 1.3 s and above 650 1.6 s. For example, 550 units gives 1.3 s.
    /// </summary>
    private IEnumerator AnimateClickIcon()
    {
        float ttl = 1.0f;
        Vector2 distanceV = (destination - (Vector2)transform.localPosition);
        float distance = distanceV.magnitude;
        if (distance < 100)
        {
            ttl *= 0.5f;
        }
        else if (distance < 200)
        {
            ttl *= 0.75f;
        }
        else if (distance > 650)
        {
            ttl *= 1.6f;
        }
        else if (distance > 500)
        {
            ttl *= 1.3f;
        }

        float elapsed = 0.0f;
        Vector2 orig = transform.localPosition;
        float fadeThreshold = 0.7f;
        float scaleDownThreshold = 0.7f;
        float scaleUpThreshold = 0.2f;
        float iconUpscale = 0.1f;
        float startingScale = 1.0f;

        if (!scaleIn)
        {
            icon.transform.localScale = Vector3.one;
            label.transform.localScale = Vector3.one;
        }
        else
        {
            // With scaleIn, growth starts from the icon's current scale, but a scale of exactly 1,
            // which is how CreateAtPosition leaves it, is treated as 0.3.
            startingScale = icon.transform.localScale.x;
            if (startingScale == 1) startingScale = 0.3f;
        }

        while (elapsed < ttl)
        {
            float progress = (elapsed / ttl);
            // Different exponents for x and y make the path curve. At progress 0.5 the x share is
            // about 0.38 and the y share about 0.62, so the icon moves vertically sooner than
            // horizontally.
            float progressX = Mathf.Pow(progress, 1.4f);
            float progressY = Mathf.Pow(progress, 0.7f);
            Vector2 newPos = new Vector2(Vector2.Lerp(orig, destination, progressX).x, Vector2.Lerp(orig, destination, progressY).y);
            transform.localPosition = newPos;

            if (elapsed > ttl * fadeThreshold)
            {
                // Fade progress counts from 70% of ttl and is divided by 0.7 ttl; at 85% of ttl it
                // is 0.15/0.7 ≈ 0.21, giving alpha about 0.79. The label takes the icon's color
                // with the same alpha.
                progress = (elapsed - ttl * fadeThreshold) / (ttl * fadeThreshold);
                Color prevColor = icon.canvasRenderer.GetColor();
                icon.canvasRenderer.SetColor(new Color(prevColor.r, prevColor.g, prevColor.b, 1.0f * (1f - progress)));
                label.canvasRenderer.SetColor(new Color(prevColor.r, prevColor.g, prevColor.b, 1.0f * (1f - progress)));
            }

            // Shrinking uses the same progress formula, taking the icon toward 0.1 and the label
            // toward 0.3 of full size. It takes precedence over growing, which happens only while
            // elapsed is under 20% of ttl.
            if (scaleOut && elapsed > ttl * scaleDownThreshold)
            {
                progress = (elapsed - ttl * fadeThreshold) / (ttl * fadeThreshold);
                icon.transform.localScale = Vector2.one * Mathf.Lerp(1f, iconUpscale, progress);
                label.transform.localScale = Vector2.one * Mathf.Lerp(1f, 0.3f, progress);
            }
            else if (scaleIn && elapsed < ttl * scaleUpThreshold)
            {
                progress = elapsed / (scaleUpThreshold * ttl);
                icon.transform.localScale = Vector2.one * Mathf.Lerp(startingScale, 1f, progress);
                label.transform.localScale = Vector2.one * Mathf.Lerp(startingScale, 1f, progress);
            }

            elapsed += Time.deltaTime * timeScale;
            yield return null;
        }

        if (OnIconDestinationReached != null)
        {
            OnIconDestinationReached.Invoke();
            OnIconDestinationReached = null;
        }

        // Resets timeScale and deactivates the object, so the icon returns to the pool in its
        // default state.
        timeScale = 1.0f;
        gameObject.SetActive(false);
    }
}
