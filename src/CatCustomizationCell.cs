using System.Collections;
using UnityEngine;

/// <summary>
/// First row of the Cat tab: the buttons that open the customization screen on the skins or on the accessories.
/// </summary>
public class CatCustomizationCell : Tacticsoft.TableViewCell
{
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
