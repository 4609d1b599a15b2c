// Stand-in for Unity's UnityEngine.Texture: an image asset that only knows its size; nothing is drawn.
namespace UnityEngine
{
	public class Texture : Object
	{
		// Size of a placeholder loaded by path, where no real image exists.
		public const int PlaceholderSize = 128;

		int _width = PlaceholderSize;
		int _height = PlaceholderSize;

		public Texture() { }

		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}
}
