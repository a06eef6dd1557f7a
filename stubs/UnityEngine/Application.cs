// Stand-in for the Unity engine: Application (levels run the builders registered with Host).
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		internal static string s_LoadedLevelName = "";
		internal static string s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityPersistent");
		internal static SystemLanguage s_SystemLanguage = SystemLanguage.English;

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static string loadedLevelName { get { return s_LoadedLevelName; } }
		public static string persistentDataPath { get { return s_PersistentDataPath; } }
		public static SystemLanguage systemLanguage { get { return s_SystemLanguage; } }
		public static int targetFrameRate = -1;

		public static void LoadLevel(string name) { Loop.LoadLevel(name, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Loop.LoadLevel(name, true); }

		/// <summary>
		/// Unity opens the URL; this stub only adds it to Host.OpenedURLs.
		/// </summary>
		public static void OpenURL(string url) { Host.OpenedURLs.Add(url); }
	}
}
