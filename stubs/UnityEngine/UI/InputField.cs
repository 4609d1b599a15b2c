// Stand-in for Unity's UnityEngine.UI.InputField: a text box that holds what was typed into it.
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		string _text = "";

		public string text
		{
			get { return _text; }
			set { _text = value ?? ""; }
		}
	}
}
