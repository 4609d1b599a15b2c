using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colour palettes for the crowd. Each audience member is tinted with one random colour per
/// category: "hair", "skin", "shirt" and "pants".
/// </summary>
public class AudienceManager : Singleton<AudienceManager>
{
	private Dictionary<string, List<Color>> palettes = new Dictionary<string, List<Color>>() {
		{"hair", new List<Color>() {
			new Color(0.16f, 0.11f, 0.07f), new Color(0.45f, 0.27f, 0.13f), new Color(0.85f, 0.68f, 0.35f),
			new Color(0.62f, 0.22f, 0.10f), new Color(0.55f, 0.55f, 0.55f), new Color(0.08f, 0.08f, 0.10f)
		}},
		{"skin", new List<Color>() {
			new Color(1.00f, 0.87f, 0.77f), new Color(0.94f, 0.76f, 0.62f), new Color(0.80f, 0.60f, 0.45f),
			new Color(0.62f, 0.43f, 0.30f), new Color(0.42f, 0.28f, 0.19f)
		}},
		{"shirt", new List<Color>() {
			new Color(0.85f, 0.20f, 0.20f), new Color(0.20f, 0.45f, 0.85f), new Color(0.25f, 0.70f, 0.35f),
			new Color(0.95f, 0.80f, 0.20f), new Color(0.60f, 0.30f, 0.75f), new Color(0.95f, 0.95f, 0.95f)
		}},
		{"pants", new List<Color>() {
			new Color(0.15f, 0.20f, 0.40f), new Color(0.25f, 0.25f, 0.25f), new Color(0.45f, 0.35f, 0.25f),
			new Color(0.70f, 0.65f, 0.55f), new Color(0.10f, 0.10f, 0.10f)
		}}
	};

	/// <summary>
	/// A random colour from the category's palette; white for an unknown category.
	/// </summary>
	public Color GetRandomColorForCategory(string category)
	{
		List<Color> palette;
		if (!palettes.TryGetValue(category, out palette) || palette.Count == 0) {
			return Color.white;
		}
		return palette[Random.Range(0, palette.Count)];
	}
}
