// Stand-in for the Unity engine: Screen (640 x 1136 portrait unless the host sets it).
namespace UnityEngine
{
	public static class Screen
	{
		internal static int s_Width = 640;
		internal static int s_Height = 1136;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
		public static int sleepTimeout = SleepTimeout.SystemSetting;

		internal static void Reset()
		{
			s_Width = 640;
			s_Height = 1136;
			orientation = ScreenOrientation.Portrait;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
	}
}
