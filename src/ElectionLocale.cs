using System.Collections.Generic;

/// <summary>
/// One row of the election_locales table: the towns rallied for an office and how they look.
/// index is the current town; the per-town lists are read at index, wrapping round when the
/// town count passes their length.
/// </summary>
public class ElectionLocale
{
	public string identifier;
	public List<string> primaryBackgrounds;
	public List<string> secondaryBackgrounds;
	public List<string> names;
	public List<string> skyColors;
	public List<float> sunPositions;
	public string skyImage;
	public string primaryClouds;
	public string secondaryClouds;
	public string ground;

	public int index;
	public double progress;

	public ElectionLocale(string identifier, List<string> primaryBackgrounds, List<string> secondaryBackgrounds, List<string> names, List<string> skyColors, List<float> sunPositions, string skyImage, string primaryClouds, string secondaryClouds, string ground)
	{
		this.identifier = identifier;
		this.primaryBackgrounds = primaryBackgrounds;
		this.secondaryBackgrounds = secondaryBackgrounds;
		this.names = names;
		this.skyColors = skyColors;
		this.sunPositions = sunPositions;
		this.skyImage = skyImage;
		this.primaryClouds = primaryClouds;
		this.secondaryClouds = secondaryClouds;
		this.ground = ground;
	}

	/// <summary>
	/// Back to the first town with no progress, as at the start of a new run.
	/// </summary>
	public void Reset()
	{
		index = 0;
		progress = 0;
	}

	public string GetCurrentLocaleName()
	{
		return Current(names);
	}

	public string GetCurrentSkyColor()
	{
		return Current(skyColors);
	}

	public string GetCurrentPrimaryBackground()
	{
		return Current(primaryBackgrounds);
	}

	public string GetCurrentSecondaryBackground()
	{
		return Current(secondaryBackgrounds);
	}

	private string Current(List<string> list)
	{
		if (list == null || list.Count == 0) {
			return string.Empty;
		}
		int i = index % list.Count;
		if (i < 0) {
			i += list.Count;
		}
		return list[i];
	}
}
