// Stand-in for UnityEngine (Unity engine): Mathf and Random.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Abs(int v) { return Math.Abs(v); }
		public static float Abs(float v) { return Math.Abs(v); }
		// Unity rounds halves to even, as Math.Round does.
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
	}

	public static class Random
	{
		static System.Random rng = new System.Random();

		// In [0, 1], both ends included.
		public static float value { get { return (float)(rng.Next(0, 16777217) / 16777216.0); } }

		// Integers: max excluded (min when max <= min).
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }

		// Floats: max included.
		public static float Range(float min, float max) { return min + (max - min) * value; }
	}
}
