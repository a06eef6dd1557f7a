// Stand-in for the Unity engine: AudioSource (silent: a clip, having no length, ends as it starts unless it loops).
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;

		public AudioClip clip;
		public bool loop;

		public bool isPlaying { get { return m_Playing && loop && clip != null; } }

		public void Play() { m_Playing = true; }
	}
}
