// Stand-in for the Unity engine: TouchScreenKeyboard (open until the host types its text or the game hides it).
namespace UnityEngine
{
	public sealed class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard s_Open;
		bool m_Done;

		public string text;
		public static bool hideInput;

		public bool done { get { return m_Done; } }
		public bool active
		{
			get { return s_Open == this; }
			set
			{
				if (!value && s_Open == this)
					s_Open = null;
			}
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection)
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard();
			k.text = text;
			s_Open = k;
			return k;
		}

		// The host's typing: the text is entered and the keyboard closes done.
		internal static bool Type(string text)
		{
			if (s_Open == null)
				return false;
			s_Open.text = text;
			s_Open.m_Done = true;
			s_Open = null;
			return true;
		}
	}
}
