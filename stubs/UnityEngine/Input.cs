// Stand-in for the Unity engine: Input (no touches or keys unless the host or a test feeds them).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static List<Touch> s_Pending = new List<Touch>();
		internal static List<KeyCode> s_PendingKeys = new List<KeyCode>();
		internal static List<int> s_PendingButtons = new List<int>();
		static Touch[] s_Touches = new Touch[0];
		static List<KeyCode> s_Keys = new List<KeyCode>();
		static List<int> s_Buttons = new List<int>();
		static Vector3 s_MousePosition;

		public static DeviceOrientation deviceOrientation = DeviceOrientation.Portrait;
		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }
		/// <summary>
		/// GetKey here is true only in the frame a key is fed, just like GetKeyDown, while Unity's
		/// GetKey stays true for every frame the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return s_Buttons.Contains(button); }
		public static Vector3 mousePosition { get { return s_MousePosition; } }

		internal static void SetMousePosition(Vector3 position) { s_MousePosition = position; }

		internal static void BeginFrame()
		{
			s_Touches = s_Pending.ToArray();
			s_Pending.Clear();
			s_Keys = new List<KeyCode>(s_PendingKeys);
			s_PendingKeys.Clear();
			s_Buttons = new List<int>(s_PendingButtons);
			s_PendingButtons.Clear();
		}

		internal static void EndFrame()
		{
			s_Touches = new Touch[0];
			s_Keys.Clear();
			s_Buttons.Clear();
		}

		internal static void Reset()
		{
			EndFrame();
			s_Pending.Clear();
			s_PendingKeys.Clear();
			s_PendingButtons.Clear();
			s_MousePosition = Vector3.zero;
			deviceOrientation = DeviceOrientation.Portrait;
		}
	}
}
