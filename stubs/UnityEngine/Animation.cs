// Stand-in for the Unity engine: Animation (states keep time; an unknown clip gives a zero-length state).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public WrapMode wrapMode;
		[NonSerialized] Dictionary<string, AnimationState> m_States;
		[NonSerialized] List<string> m_Queue;

		Dictionary<string, AnimationState> States
		{
			get
			{
				if (m_States == null)
				{
					m_States = new Dictionary<string, AnimationState>();
					m_Queue = new List<string>();
					if (clip != null)
						Make(clip.name, clip);
				}
				return m_States;
			}
		}

		AnimationState Make(string name, AnimationClip c)
		{
			AnimationState s = new AnimationState();
			s.m_Animation = this;
			s.name = name;
			s.clip = c;
			m_States[name] = s;
			return s;
		}

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!States.TryGetValue(name, out s))
				{
					AnimationClip c = new AnimationClip();
					c.name = name;
					s = Make(name, c);
				}
				return s;
			}
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s;
			return States.TryGetValue(name, out s) ? s.clip : null;
		}

		// Starts the queued clips once nothing else is playing.
		void RunQueue()
		{
			if (States == null || m_Queue.Count == 0)
				return;
			foreach (AnimationState s in m_States.Values)
				if (s.enabled)
					return;
			string next = m_Queue[0];
			m_Queue.RemoveAt(0);
			Start(this[next]);
		}

		static void Start(AnimationState s)
		{
			if (!s.enabled)
			{
				s.time = 0f;
				s.enabled = true;
			}
		}

		public bool isPlaying
		{
			get
			{
				RunQueue();
				foreach (AnimationState s in States.Values)
					if (s.enabled)
						return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			RunQueue();
			AnimationState s;
			return States.TryGetValue(name, out s) && s.enabled;
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }
		public bool Play(PlayMode mode) { return clip != null && Play(clip.name, mode); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState target = this[animation];
			foreach (AnimationState s in States.Values)
				if (s != target && (mode == PlayMode.StopAll || s.layer == target.layer))
					s.enabled = false;
			m_Queue.Clear();
			Start(target);
			return true;
		}

		public void Blend(string animation) { Start(this[animation]); }
		public void Blend(string animation, float targetWeight) { this[animation].weight = targetWeight; Start(this[animation]); }
		public void Blend(string animation, float targetWeight, float fadeLength) { Blend(animation, targetWeight); }

		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }
		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState s = this[animation];
			if (queue == QueueMode.PlayNow)
				Play(animation);
			else
			{
				m_Queue.Add(animation);
				RunQueue();
			}
			return s;
		}
		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }

		public void Stop()
		{
			foreach (AnimationState s in States.Values)
			{
				s.enabled = false;
				s.time = 0f;
			}
			m_Queue.Clear();
		}
		public void Stop(string name)
		{
			AnimationState s = this[name];
			s.enabled = false;
			s.time = 0f;
		}

		public void Rewind()
		{
			foreach (AnimationState s in States.Values)
				s.time = 0f;
		}

		public void Sample() { }

		public IEnumerator GetEnumerator() { return new List<AnimationState>(States.Values).GetEnumerator(); }
	}
}
