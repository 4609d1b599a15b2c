// Stand-in for Unity's UnityEngine.Sprite: a rectangle of a texture with a pivot; a blank one covers a placeholder texture.
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;

		public Sprite()
		{
			texture = new Texture2D();
			rect = new Rect(0f, 0f, texture.width, texture.height);
			pivot = new Vector2(rect.width / 2f, rect.height / 2f);
		}

		// pivot is given as a fraction of the rect, as in Unity, and kept in pixels.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			if (texture != null)
				sprite.name = texture.name;
			return sprite;
		}
	}
}
