// Stand-in for the Unity engine: TouchPhase.
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Ended = 3,
		Canceled = 4,
	}
}
