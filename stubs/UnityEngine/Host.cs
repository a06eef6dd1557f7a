// Stand-in for the Unity engine: the host's handle on it (not Unity API; nothing in the game calls it).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Registers scenes and assets, runs frames, feeds input and resets the world, for the host and tests.
	/// </summary>
	public static class Host
	{
		public static List<Exception> Exceptions = new List<Exception>();
		public static List<string> OpenedURLs = new List<string>();
		public static string ResourcesPath;

		public static string PersistentDataPath
		{
			get { return Application.s_PersistentDataPath; }
			set { Application.s_PersistentDataPath = value; PlayerPrefs.Reset(); }
		}
		public static SystemLanguage SystemLanguage
		{
			get { return Application.s_SystemLanguage; }
			set { Application.s_SystemLanguage = value; }
		}

		/// <summary>Registers what Application.LoadLevel(name) builds.</summary>
		public static void RegisterScene(string name, Action build)
		{
			Loop.scenes[name] = build;
		}

		/// <summary>Registers what Resources.Load(path) returns; objects made while load runs are assets, outside the scene.</summary>
		public static void RegisterAsset(string path, Func<Object> load) { Resources.s_Registered[path] = load; }

		public static void Frame() { Loop.Frame(); }

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
				Loop.Frame();
		}

		/// <summary>Runs frames until condition holds (checked before each frame); false if maxFrames passed first.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				Loop.Frame();
			}
			return condition();
		}

		/// <summary>Feeds a touch that Input reports during the next frame.</summary>
		public static void AddTouch(int fingerId, Vector2 position, TouchPhase phase, Vector2 deltaPosition)
		{
			Touch t = new Touch();
			t.m_FingerId = fingerId;
			t.m_Position = position;
			t.m_Phase = phase;
			t.m_PositionDelta = deltaPosition;
			Input.s_Pending.Add(t);
		}

		/// <summary>Feeds a key press that Input reports during the next frame.</summary>
		public static void PressKey(KeyCode key) { Input.s_PendingKeys.Add(key); }

		/// <summary>Types text into the open on-screen keyboard, which then closes done; false if none is open.</summary>
		public static bool Type(string text) { return TouchScreenKeyboard.Type(text); }

		/// <summary>Feeds a mouse button press at a screen position for the next frame.</summary>
		public static void Click(int button, Vector3 mousePosition)
		{
			Input.SetMousePosition(mousePosition);
			Input.s_PendingButtons.Add(button);
		}

		/// <summary>Sends OnApplicationQuit and saves PlayerPrefs, as quitting the application does.</summary>
		public static void Quit()
		{
			Loop.SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		/// <summary>Destroys every object and resets Time, Input, Screen, Random and the registered and loaded assets.</summary>
		public static void Reset()
		{
			Loop.Reset();
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			Caching.s_Cache.Clear();
			TouchScreenKeyboard.s_Open = null;
			Random.seed = 0;
			Application.s_LoadedLevelName = "";
			Exceptions.Clear();
			OpenedURLs.Clear();
		}
	}
}
