// Stand-in for the Unity engine: TouchScreenKeyboard (closes on the frame after it opens, keeping its text).
namespace UnityEngine
{
	public sealed class TouchScreenKeyboard
	{
		int m_OpenFrame;

		public string text;
		public static bool hideInput;

		public bool done { get { return Time.frameCount > m_OpenFrame; } }
		public bool active { get { return !done; } set { } }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection)
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard();
			k.text = text;
			k.m_OpenFrame = Time.frameCount;
			return k;
		}
	}
}
