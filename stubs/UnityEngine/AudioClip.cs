// Stand-in for the Unity engine: AudioClip.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal float m_Length;

		public float length { get { return m_Length; } }
	}
}
