// Stand-in for the engine's Random class, on System.Random.
namespace UnityEngine
{
	public static class Random
	{
		static int _seed = System.Environment.TickCount;
		static System.Random rnd = new System.Random(_seed);

		public static int seed {
			get { return _seed; }
			set { _seed = value; rnd = new System.Random(value); }
		}

		// ints: the maximum is excluded
		public static int Range(int min, int max) { return max <= min ? min : rnd.Next(min, max); }

		// floats: both ends are included
		public static float Range(float min, float max) { return min + (float)rnd.NextDouble() * (max - min); }

		public static float value { get { return (float)rnd.NextDouble(); } }
	}
}
