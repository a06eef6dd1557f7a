// Stand-in for the Unity engine: AudioSource (plays silently for the clip's length).
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		float m_PlayTime = float.NegativeInfinity;

		public AudioClip clip;
		public bool loop;

		public bool isPlaying
		{
			get { return clip != null && (loop ? m_PlayTime > float.NegativeInfinity : Time.time - m_PlayTime < clip.length); }
		}

		public void Play() { m_PlayTime = Time.time; }
		public void Stop() { m_PlayTime = float.NegativeInfinity; }
	}
}
