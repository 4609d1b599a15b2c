// Stand-in for the UniClipboard plugin (the device clipboard): keeps the text last set.
using UnityEngine;

public static class UniClipboard
{
	static string text = "";

	public static void SetText(string str)
	{
		text = str;
		Debug.Log("[Clipboard] " + str);
	}

	public static string GetText()
	{
		return text;
	}
}
