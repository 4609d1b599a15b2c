// Stand-in for Unity's UnityEngine.UI.RawImage: shows a texture through a UV rectangle; draws nothing.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		public Texture texture;

		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

		// Sizes the rect to the texture's pixel size times the UV rect.
		public override void SetNativeSize()
		{
			if (texture == null)
				return;
			rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
		}
	}
}
