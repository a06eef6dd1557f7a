// Stand-in for the Unity engine: QueueMode.
namespace UnityEngine
{
	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2,
	}
}
