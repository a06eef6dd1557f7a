// Stand-in for the Unity engine: Time (a fixed step of 1/60 s a frame, so runs repeat exactly).
namespace UnityEngine
{
	public static class Time
	{
		internal const float Step = 1f / 60f;

		static int s_FrameCount;
		static float s_Time;
		static float s_LevelLoadTime;

		public static int frameCount { get { return s_FrameCount; } }
		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return Step; } }
		public static float unscaledDeltaTime { get { return Step; } }
		/// <summary>
		/// Follows the simulated clock here, not wall time as in Unity.
		/// </summary>
		public static float realtimeSinceStartup { get { return s_Time; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
		public static float fixedDeltaTime { get { return Step; } }
		/// <summary>
		/// Always 1 with no setter, unlike Unity, where timeScale can be set to slow or stop time.
		/// </summary>
		public static float timeScale { get { return 1f; } }

		internal static void Advance()
		{
			s_FrameCount++;
			s_Time += Step;
		}

		internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

		internal static void Reset()
		{
			s_FrameCount = 0;
			s_Time = s_LevelLoadTime = 0f;
		}
	}
}
