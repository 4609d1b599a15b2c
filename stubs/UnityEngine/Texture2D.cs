// Stand-in for Unity's UnityEngine.Texture2D: a sized texture; LoadImage takes the width and height from PNG or JPEG bytes.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		public Texture2D() { }

		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		// Takes the image's size from its header; false when they are not an image.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ReadSize(data, out w, out h))
				return false;
			width = w;
			height = h;
			return true;
		}

		static bool ReadSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24)
				return false;
			// PNG: signature, then the IHDR chunk with big-endian width and height.
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			// JPEG: walk the segments to a start-of-frame marker.
			if (d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte marker = d[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + ((d[i + 2] << 8) | d[i + 3]);
				}
			}
			return false;
		}
	}
}
