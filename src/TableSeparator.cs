using UnityEngine;
using Tacticsoft;

/// <summary>
/// Adds nothing to TableViewCell; it gives separator rows their own cell type.
/// </summary>
public class TableSeparator : TableViewCell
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
