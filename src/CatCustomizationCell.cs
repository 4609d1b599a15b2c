using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// First row of the Cat tab: the candidate as dressed now, with name, office and slogan, and the
/// buttons that open the customization screen on the skins or on the accessories.
/// </summary>
public class CatCustomizationCell : Tacticsoft.TableViewCell
{
	public Cat cat;
	public Text nameLabel;
	public Text officeLabel;
	public Text sloganLabel;
	public Button skinsButton;
	public Button accessoriesButton;

	void OnEnable()
	{
		Singleton<CustomizationManager>.instance.OnCatAccessoriesChanged += UpdateUI;
		UpdateUI();
	}

	void OnDisable()
	{
		Singleton<CustomizationManager>.instance.OnCatAccessoriesChanged -= UpdateUI;
	}

	void UpdateUI()
	{
		nameLabel.text = Singleton<GameManager>.instance.GetFullCatName();
		officeLabel.text = Singleton<GameManager>.instance.CurrentElectionLevel().name;
		sloganLabel.text = Singleton<GameManager>.instance.catSlogan;
		Singleton<CustomizationManager>.instance.UpdateCatDisplay(cat);
	}

	public void SkinsClicked()
	{
		StartCoroutine(OpenCustomization(true));
	}

	public void AccessoriesClicked()
	{
		StartCoroutine(OpenCustomization(false));
	}

	private IEnumerator OpenCustomization(bool skins)
	{
		CatCustomizationWidget widget = Singleton<GameController>.instance.catCustomizationWidget;
		widget.gameObject.SetActive(true);
		// On the first opening the widget's Start selects tab 0 before the next frame, so the tabs are set after it
		yield return null;
		widget.SetSkinEditing(skins);
		Singleton<AnalyticsManager>.instance.TagScreen(skins ? "cat_skins" : "cat_accessories");
	}
}
