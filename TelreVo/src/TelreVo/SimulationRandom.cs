using System;

namespace TelreVo
{
	/// <summary>
	/// The stage's own random source. Every board decision draws from it, so a stage replays the
	/// same way from the same seed.
	/// </summary>
	public class SimulationRandom
	{
		public System.Random Rand { get; private set; }

		public SimulationRandom() : this(UnityEngine.Random.Range(0, int.MaxValue))
		{
		}

		public SimulationRandom(int seed)
		{
			Rand = new System.Random(seed);
		}

		/// <summary>An int in [min, max); min when max is not above min.</summary>
		public int RangeInt(int min, int max)
		{
			return max <= min ? min : Rand.Next(min, max);
		}

		/// <summary>A float in [min, max].</summary>
		public float RangeFloat(float min, float max)
		{
			return min + (max - min) * (float)Rand.NextDouble();
		}
	}
}
