// Stand-in for the Unity engine: TouchScreenKeyboardType.
namespace UnityEngine
{
	public enum TouchScreenKeyboardType
	{
		Default = 0,
	}
}
