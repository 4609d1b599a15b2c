/*
 * Table cell whose button, through ButtonTapped, asks the shared GameController to show the
 * promotion dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class PromotionMainCell : Tacticsoft.TableViewCell {

	public Text buttonLabel;
	public Button button;

	void Start () {
		
	}

	void Update () {
		
	}

	void OnEnable() {
	}

	void OnDisable() {
	}

	public void ButtonTapped() {
		OpenPromotionDialog();
	}

	public void OpenPromotionDialog() {
		Singleton<GameController>.instance.ShowPromotionDialog();
	}
}
