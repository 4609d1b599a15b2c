/*
 * A small UI element that pairs an icon image with a text label, plus static helpers that map
 * currency codes to sprites in Resources. Each sprite property loads its sprite on every access.
 * SetIcon can size the icon's layout to the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconLabel : MonoBehaviour 
{
	public Image icon;

	public Text text;

	/// <summary>
	/// Each of these properties calls Resources.Load on every access and caches nothing.
	/// </summary>
	public static Sprite GEM_SPRITE 
	{
		get{ 
			return Resources.Load<Sprite>("Images/icon-gem@2x");
		}
	}

	public static Sprite PRESTIGE_SPRITE 
	{
		get
		{
			return Resources.Load<Sprite>("Images/icon-prestige_token@2x");
		}
	}

	public static Sprite CASH_SPRITE 
	{
		get{
			return Resources.Load<Sprite>("Images/icon-cash@2x");
		}
	}

	public static Sprite VOTE_SPRITE 
	{
		get{
			return Resources.Load<Sprite>("Images/icon-votes@2x");
		}
	}

	public static Sprite EVENT_POINT_SPRITE 
	{
		get{
			return Resources.Load<Sprite>("Images/icon-event_points@2x");
		}
	}


	public static Sprite STAFF_UPGRADE_SPRITE 
	{
		get{
			return Resources.Load<Sprite>("Images/icon-staff_upgrade@2x");
		}
	}

	/// <summary>
	/// Reapplies the sprite set in the inspector without changing the layout size.
	/// </summary>
	private void Start () {
		SetIcon (icon.sprite, false);
	}

	private void Update()
	{
	
	}

	/// <summary>
	/// Needs a LayoutElement on the icon object. With resetSize, the preferred size becomes the
	/// sprite's rect, so a 64 by 48 sprite asks for 64 by 48, and a null sprite collapses to 0 by
	/// 0.
	/// </summary>
	public void SetIcon(Sprite sprite, bool resetSize = true) {
		icon.sprite = sprite;
		LayoutElement element = icon.GetComponent<LayoutElement>();
		if (resetSize) {
			if (sprite != null) {
				element.preferredWidth = icon.sprite.rect.width;
				element.preferredHeight = icon.sprite.rect.height;
			} else {
				element.preferredWidth = 0;
				element.preferredHeight = 0;
			}
		}
	}

	public void SetText(string content) {
		text.text = content;
	}

	/// <summary>
	/// Codes are matched exactly and case-sensitively. An unknown code logs a warning and returns
	/// null, which SetIcon turns into a zero-sized icon.
	/// </summary>
	public static Sprite SpriteForCurrency(string currency) {
		if (currency.Equals("gem")) {
			return GEM_SPRITE;
		} else if (currency.Equals("coin")) {
			return CASH_SPRITE;
		} else if (currency.Equals("votes")) {
			return VOTE_SPRITE;
		} else if (currency.Equals("political_capital")) {
			return PRESTIGE_SPRITE;
		} else if (currency.Equals ("event_point")) {
			return EVENT_POINT_SPRITE;
		} else if (currency.Equals ("gild")) {
			return STAFF_UPGRADE_SPRITE;
		}
		Debug.Log ("WARNING: Could not find icon for currency: " + currency);
		return null;
	}
}
