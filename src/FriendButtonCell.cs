using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;

/// <summary>
/// Table cell type for friend entries; no extra fields.
/// </summary>
public class FriendButtonCell : TableViewCell
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
