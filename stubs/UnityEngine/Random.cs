// Stand-in for the Unity engine: Random (seedable, so runs repeat).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(0);

		public static int seed { set { rng = new System.Random(value); } }

		public static float value { get { return (float)rng.NextDouble(); } }

		/// <summary>
		/// The result can equal min but never max, since NextDouble stays below 1, whereas Unity's
		/// float Range can return max as well.
		/// </summary>
		public static float Range(float min, float max) { return min + (max - min) * (float)rng.NextDouble(); }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
						return v;
				}
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
						return v;
				}
			}
		}
	}
}
