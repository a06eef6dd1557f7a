// Stand-in for the Unity engine: Time (a fixed step of 1/60 s a frame, so runs repeat exactly).
namespace UnityEngine
{
	public static class Time
	{
		internal const float Step = 1f / 60f;

		static int s_FrameCount;
		static float s_Time;
		static float s_Unscaled;
		static float s_LevelLoadTime;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = Step;

		public static int frameCount { get { return s_FrameCount; } }
		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return Step * s_TimeScale; } }
		public static float unscaledDeltaTime { get { return Step; } }
		public static float realtimeSinceStartup { get { return s_Unscaled; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
		public static float fixedDeltaTime { get { return s_FixedDeltaTime; } set { s_FixedDeltaTime = value; } }
		public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value; } }

		internal static void Advance()
		{
			s_FrameCount++;
			s_Time += Step * s_TimeScale;
			s_Unscaled += Step;
		}

		internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

		internal static void Reset()
		{
			s_FrameCount = 0;
			s_Time = s_Unscaled = s_LevelLoadTime = 0f;
			s_TimeScale = 1f;
			s_FixedDeltaTime = Step;
		}
	}
}
