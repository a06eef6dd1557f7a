// Stand-in for the Unity engine: FontStyle.
namespace UnityEngine
{
	public enum FontStyle
	{
		Normal = 0,
	}
}
