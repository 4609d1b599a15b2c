/*
 * Plain data holder bundling a slot's text, image, transform, value and index.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlotSlice {
	public Text text;
	public Image slotImage;
	public RectTransform slot;
	public int value;
	public int index;
}
