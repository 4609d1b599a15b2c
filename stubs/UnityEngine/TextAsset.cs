// Stand-in for Unity's UnityEngine.TextAsset: a text file loaded through Resources, as text and as bytes.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		public TextAsset() : this("") { }

		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }

		internal TextAsset(byte[] bytes) { _bytes = bytes; }

		// A byte order mark is not part of the text.
		public string text
		{
			get
			{
				bool bom = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF;
				return bom ? Encoding.UTF8.GetString(_bytes, 3, _bytes.Length - 3) : Encoding.UTF8.GetString(_bytes);
			}
		}

		public byte[] bytes { get { return _bytes; } }

		public override string ToString() { return text; }
	}
}
