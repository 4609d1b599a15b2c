// Part of the GoKit stand-in: maps a tween's linear progress (0..1) through its ease curve.
using System;

internal static class GoEasing
{
	public static float Evaluate(GoEaseType easeType, float t)
	{
		switch (easeType)
		{
			case GoEaseType.SineIn:
				return 1f - (float)Math.Cos(t * Math.PI / 2.0);
			case GoEaseType.SineOut:
				return (float)Math.Sin(t * Math.PI / 2.0);
			case GoEaseType.SineInOut:
				return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
			case GoEaseType.QuadInOut:
				return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case GoEaseType.ElasticIn:
				{
					if (t <= 0f || t >= 1f)
						return t;
					const float period = 0.3f;
					float shift = period / 4f;
					float u = t - 1f;
					return -(float)(Math.Pow(2.0, 10.0 * u) * Math.Sin((u - shift) * (2.0 * Math.PI) / period));
				}
			// Other ease types stay linear here, while GoKit gives each its own curve.
			default:
				return t;
		}
	}
}
