// Stand-in for Unity's UnityEngine.TextAsset: a text file loaded through Resources.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] _bytes;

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

		public override string ToString() { return text; }
	}
}
