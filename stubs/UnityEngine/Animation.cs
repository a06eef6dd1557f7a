// Stand-in for the Unity engine: Animation (states keep time; an unknown clip gives a zero-length state; clip events are sent as time passes).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public WrapMode wrapMode;
		[SerializeField] AnimationClip[] m_Animations;
		static List<AnimationState> s_Playing = new List<AnimationState>();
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
					if (m_Animations != null)
						foreach (AnimationClip c in m_Animations)
							if (c != null)
								Make(c.name, c);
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

		/// <summary>
		/// An unknown name gets a new zero-length state here, where Unity's indexer gives null, so
		/// Stop, Blend and PlayQueued also take unknown names without complaint.
		/// </summary>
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
				s.m_Fired = -1f;
				if (s.clip != null && s.clip.events.Length > 0 && !s_Playing.Contains(s))
					s_Playing.Add(s);
			}
		}

		// Once a frame, after the coroutines: each playing clip sends the events that its time has passed.
		internal static void FireEvents()
		{
			foreach (AnimationState s in s_Playing.ToArray())
			{
				GameObject go = s.m_Animation.m_GameObject;
				if (go == null || go.m_Destroyed || !s.enabled)
					s_Playing.Remove(s);
				else if (go.activeInHierarchy)
					s.Fire(s.time);
			}
		}

		internal void Send(AnimationEvent e)
		{
			foreach (Component c in m_GameObject.m_Components.ToArray())
			{
				System.Reflection.MethodInfo m = c is MonoBehaviour ? Loop.FindMethod(c.GetType(), e.functionName) : null;
				if (m == null)
					continue;
				System.Reflection.ParameterInfo[] parameters = m.GetParameters();
				Type parameterType = parameters.Length == 0 ? null : parameters[0].ParameterType;
				object arg = parameterType == typeof(string) ? e.stringParameter : parameterType == typeof(float) ? e.floatParameter : parameterType == typeof(int) ? e.intParameter : (object)e;
				Loop.Call(c, e.functionName, arg);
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
		/// <summary>
		/// This always returns true, even for a name with no clip, where Unity returns false when
		/// the animation can't be played.
		/// </summary>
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
		/// <summary>
		/// The fade length is ignored and the weight is set at once, where Unity fades it in over
		/// that time.
		/// </summary>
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
		/// <summary>
		/// Unity cross-fades into the queued clip; here it just queues it like PlayQueued.
		/// </summary>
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

		/// <summary>
		/// The body is empty, unlike Unity, which applies the current states to the object.
		/// </summary>
		public void Sample() { }

		public IEnumerator GetEnumerator() { return new List<AnimationState>(States.Values).GetEnumerator(); }
	}
}
