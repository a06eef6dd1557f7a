// Stand-in for the Unity engine: AnimationState (its time runs with the game's time while enabled).
namespace UnityEngine
{
	public sealed class AnimationState
	{
		internal Animation m_Animation;
		float m_Time;
		float m_Since;
		bool m_Enabled;
		WrapMode m_WrapMode;
		internal float m_Fired;

		public string name;
		public AnimationClip clip;
		public float speed = 1f;
		public float weight = 1f;
		public int layer;
		public AnimationBlendMode blendMode;

		public float length { get { return clip == null ? 0f : clip.length; } }

		public WrapMode wrapMode
		{
			get
			{
				if (m_WrapMode != WrapMode.Default)
					return m_WrapMode;
				if (clip != null && clip.wrapMode != WrapMode.Default)
					return clip.wrapMode;
				return m_Animation == null ? WrapMode.Default : m_Animation.wrapMode;
			}
			set { m_WrapMode = value; }
		}

		bool Endless { get { WrapMode w = wrapMode; return (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) && length > 0f; } }

		public bool enabled
		{
			get
			{
				// A clip that plays once stops and rewinds when its length has passed.
				if (m_Enabled && !Endless && (speed >= 0f ? Raw >= length : Raw <= 0f))
				{
					Fire(length);
					m_Enabled = false;
					m_Time = 0f;
				}
				return m_Enabled;
			}
			set
			{
				if (value == enabled)
					return;
				m_Time = Raw;
				m_Since = Time.time;
				m_Enabled = value;
			}
		}

		// Sends the clip's events after the last time sent, up to upTo.
		internal void Fire(float upTo)
		{
			if (clip == null || m_Animation == null)
				return;
			float from = m_Fired;
			m_Fired = upTo;
			foreach (AnimationEvent e in clip.events)
				if (e.time > from && e.time <= upTo)
					m_Animation.Send(e);
		}

		float Raw { get { return m_Enabled ? m_Time + (Time.time - m_Since) * speed : m_Time; } }

		public float time
		{
			get { return enabled ? Raw : m_Time; }
			set { m_Time = value; m_Since = Time.time; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 1f; }
			set { time = value * length; }
		}

		public float normalizedSpeed
		{
			get { return length > 0f ? speed / length : speed; }
			set { speed = value * length; }
		}
	}
}
