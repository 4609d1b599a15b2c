// Stand-in for Unity's UnityEngine.UI.Text: a UI label that holds its string.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		string _text = "";

		public virtual string text
		{
			get { return _text; }
			set { _text = value ?? ""; }
		}
	}
}
