/*
 * Holds one titled group of friends for a table listing, plus a flag for whether the section shows
 * a button, off by default.
 */
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using Opencoding.CommandHandlerSystem;
using Tacticsoft;
using System.Collections.Generic;

internal class FriendTableSection
{
    public string title;
    public bool hasButton;
    public List<FriendData> friends;

    public FriendTableSection(string title, List<FriendData> friends, bool hasButton = false)
    {
        this.title = title;
        this.friends = friends;
        this.hasButton = hasButton;
    }
}
