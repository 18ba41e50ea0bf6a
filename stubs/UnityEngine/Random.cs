// Stand-in for the Unity engine (UnityEngine.Random): a shared pseudo-random generator; Range with
// ints excludes the maximum, with floats includes it.
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random generator = new System.Random();

		public static float value
		{
			get
			{
				lock (typeof(Random))
					return (float)generator.NextDouble();
			}
		}

		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			lock (typeof(Random))
				return generator.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}
	}
}
