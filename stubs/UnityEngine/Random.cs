// Stand-in for Unity's UnityEngine.Random: one seeded System.Random behind Range, value and insideUnitCircle.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }

		// Float range includes both ends.
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }

		// Int range excludes max; when max <= min it gives min.
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }

		public static float value { get { return (float)rng.NextDouble(); } }

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = rng.NextDouble() * 2.0 * Math.PI;
				double radius = Math.Sqrt(rng.NextDouble());
				return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
			}
		}
	}
}
