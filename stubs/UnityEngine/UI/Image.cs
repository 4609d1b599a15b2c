// Stand-in for Unity's UnityEngine.UI.Image: shows a sprite (or an override sprite) with a fill amount; draws nothing.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public Sprite sprite;

		Sprite _overrideSprite;
		float _fillAmount = 1f;

		// Reads as the override when one is set, otherwise as the sprite.
		public Sprite overrideSprite
		{
			get { return _overrideSprite != null ? _overrideSprite : sprite; }
			set { _overrideSprite = value; }
		}

		public float fillAmount
		{
			get { return _fillAmount; }
			set { _fillAmount = Mathf.Clamp01(value); }
		}

		public bool fillClockwise = true;

		// Sizes the rect to the shown sprite's pixel size.
		public override void SetNativeSize()
		{
			Sprite shown = overrideSprite;
			if (shown == null)
				return;
			rectTransform.sizeDelta = shown.rect.size;
		}
	}
}
