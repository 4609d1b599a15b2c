using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One TV in PoliticalSpotDialog: a campaign spot with its icon, the bonus it turned out to hold
/// and a static overlay while the screen is off. Tapping it picks this spot.
/// </summary>
public class PoliticalSpotCell : MonoBehaviour
{
	public string displayName;
	public Image icon;
	public Image staticImage;
	public Text bonusText;
	public Image tvImage;
	public Button button;

	void Start()
	{
		button.onClick.AddListener(SpotClicked);
	}

	/// <summary>
	/// Static covers the whole screen, so the icon and bonus are hidden under it; turning it off
	/// leaves them as the dialog last set them.
	/// </summary>
	public void SetStatic(bool enabled)
	{
		staticImage.enabled = enabled;
		if (enabled) {
			icon.enabled = false;
			bonusText.enabled = false;
		}
	}

	public void SpotClicked()
	{
		PoliticalSpotDialog dialog = GetComponentInParent<PoliticalSpotDialog>();
		if (dialog != null && button.interactable) {
			dialog.SpotClicked(this);
		}
	}
}
