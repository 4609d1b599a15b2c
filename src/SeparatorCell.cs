/*
 * Table cell holding only a title label; its lifecycle methods are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class SeparatorCell : Tacticsoft.TableViewCell {

	public Text titleText;

	void Start () {
		
	}

	void Update () {
		
	}
}
