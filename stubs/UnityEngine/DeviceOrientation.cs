// Stand-in for the Unity engine: DeviceOrientation.
namespace UnityEngine
{
	public enum DeviceOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
	}
}
