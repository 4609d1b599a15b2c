/*
 * Holds one player's live-event entry: a score plus string tags. UpdateEntry reads the incoming
 * form, where tags arrive as a JSON array of "name=value" strings. ToSaveDict and
 * UpdateFromSaveDict round-trip a local save form that stores tags as a map and adds playerId.
 */
using System;
using System.Collections.Generic;
using PlayFab;

public class LiveEventEntry
{
	public const string kTags = "t";
	public const string kScore = "s";
	public const string kIdentifier = "i";

	public string playerId;
	public Dictionary<string, string> tags;
	public double score;

	public LiveEventEntry() { }

	public LiveEventEntry(string playerId, IDictionary<string, object> entryData)
	{
		this.playerId = playerId;
		UpdateEntry(entryData);
	}

	public void UpdateEntry(IDictionary<string, object> entryData)
	{
		score = Convert.ToDouble(entryData[kScore]);

		object tagsObject;

		// When the tags key is absent, previously parsed tags are kept.
		if (entryData.TryGetValue(kTags, out tagsObject))
		{
			var tagArray = tagsObject as JsonArray;
			tags = new Dictionary<string, string>();
			for (int i = 0; i < tagArray.Count; i++)
			{
				// A split limit of 2 keeps later '=' characters in the value, so "team=a=b" gives
				// name "team" and value "a=b". Strings with no '=' are skipped.
				var splitTags = (tagArray[i] as string).Split(new char[] { '=' }, 2);
				if (splitTags.Length == 2)
				{
					tags[splitTags[0]] = splitTags[1];
				}
			}
		}
	}

	public string GetTag(string tagName)
	{
		string tagData = null;
		if (tags != null)
		{
			// Returns null both for an unknown name and for an entry that has no tags.
			tags.TryGetValue(tagName, out tagData);
		}
		return tagData;
	}

	public Dictionary<string, object> ToSaveDict()
	{
		var dict = new Dictionary<string, object>();

		dict[kScore] = score;
		// Saved as a map rather than the incoming array form; an entry that never got tags saves
		// an empty map.
		dict[kTags] = tags == null ? new Dictionary<string, string>() : new Dictionary<string, string>(tags);
		dict["playerId"] = playerId;

		return dict;
	}

	public void UpdateFromSaveDict(IDictionary<string, object> entryDict)
	{
		playerId = entryDict["playerId"] as string;
		score = Convert.ToDouble(entryDict[kScore]);
		tags = new Dictionary<string, string>();

		// If the saved tags are not a string-keyed object map, tags stays an empty dictionary
		// rather than null.
		var savedTags = entryDict[kTags] as IDictionary<string, object>;
		if (savedTags != null)
		{
			var tagNames = new List<string>(savedTags.Keys);
			for (var i = 0; i < tagNames.Count; ++i)
			{
				var tagName = tagNames[i];
				tags[tagName] = savedTags[tagName] as string;
			}
		}
	}
}
