// Stand-in for the Unity engine: TextureFormat.
namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGBA32 = 4,
		ARGB32 = 5,
	}
}
