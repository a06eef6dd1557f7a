// Stand-in for the Unity engine: AudioListener.
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
	}
}
