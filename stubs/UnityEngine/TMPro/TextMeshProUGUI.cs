// Stand-in for TextMesh Pro's TMPro.TextMeshProUGUI: a UI label that holds its string.
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : MaskableGraphic
	{
		string _text = "";

		public string text
		{
			get { return _text; }
			set { _text = value ?? ""; }
		}
	}
}
