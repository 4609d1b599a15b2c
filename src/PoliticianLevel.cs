using System;

/// <summary>
/// One row of the politician_levels table: the title the cat holds once its tap power reaches
/// level, with its picture (a Resources sprite path) and the news line shown on reaching it.
/// </summary>
[Serializable]
public class PoliticianLevel
{
	public int level;
	public string name;
	public string image;
	public string news;

	public PoliticianLevel(int level, string name, string image, string news)
	{
		this.level = level;
		this.name = name;
		this.image = image;
		this.news = news;
	}
}
