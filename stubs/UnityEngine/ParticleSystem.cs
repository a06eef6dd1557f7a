// Stand-in for the Unity engine: ParticleSystem (play state kept, playing on activation; emits no particles).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		float m_Duration = 5f;
		bool m_Playing;
		bool m_Active;
		float m_PlayTime;

		public Color startColor = Color.white;
		public float startLifetime = 5f;
		public float startSize = 1f;
		public float startSpeed = 5f;
		public int maxParticles = 1000;
		public bool loop = true;
		public bool enableEmission = true;
		public float gravityModifier;
		public ParticleSystemSimulationSpace simulationSpace;

		public float duration { get { return m_Duration; } }

		// A system that doesn't loop stops once its duration and its particles' lifetime have passed.
		public bool isPlaying
		{
			get
			{
				if (m_Playing && !loop && Time.time - m_PlayTime >= m_Duration + startLifetime)
					m_Playing = false;
				return m_Playing;
			}
		}
		public bool isStopped { get { return !isPlaying; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (!ps.isPlaying)
					ps.m_PlayTime = Time.time;
				ps.m_Playing = true;
			}
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.m_Playing = false;
		}

		public void Clear() { }

		// Unity's Play On Awake: a system plays when its GameObject becomes active and stops when it goes inactive.
		internal void Activate(bool active)
		{
			if (active != m_Active)
			{
				if (active)
					Play(false);
				else
					Stop(false);
			}
			m_Active = active;
		}

		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				if (ps.isPlaying)
					return true;
			return false;
		}

		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		public struct Particle
		{
			public Vector3 position;
			public float lifetime;
		}
	}
}
