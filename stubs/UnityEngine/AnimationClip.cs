// Stand-in for the Unity engine: AnimationClip (a name, a wrap mode and events; no curves, so it lasts until its last event).
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public WrapMode wrapMode;
		[SerializeField] AnimationEvent[] m_Events;

		public float length
		{
			get
			{
				float last = 0f;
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
