// Stand-in for the Unity engine: AnimationClip (a name, a wrap mode, the length its curves would have and its events; an asset's view sets them).
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public WrapMode wrapMode;
		[SerializeField] float m_Length;
		[SerializeField] AnimationEvent[] m_Events;

		// At least as long as its last event.
		public float length
		{
			get
			{
				float last = m_Length;
				if (m_Events != null)
					foreach (AnimationEvent e in m_Events)
						last = Mathf.Max(last, e.time);
				return last;
			}
		}

		public AnimationEvent[] events
		{
			get { return m_Events == null ? new AnimationEvent[0] : (AnimationEvent[])m_Events.Clone(); }
			set { m_Events = value; }
		}
	}
}
