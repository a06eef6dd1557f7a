// Stand-in for the Unity engine: AudioClip (no samples, so no length).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}
}
