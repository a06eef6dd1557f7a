// Stand-in for the Unity engine: MonoBehaviour (messages, coroutines and Invoke run by the frame loop).
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken;
		[NonSerialized] internal bool m_Started;
		[NonSerialized] internal bool m_Live;
		[NonSerialized] internal Action m_Update;
		[NonSerialized] internal Action m_LateUpdate;
		[NonSerialized] internal Action m_FixedUpdate;

		public Coroutine StartCoroutine(IEnumerator routine) { return Loop.StartCoroutine(this, routine, null); }

		public void StopCoroutine(IEnumerator routine) { Loop.StopCoroutines(this, routine, null); }
		public void StopCoroutine(string methodName) { Loop.StopCoroutines(this, null, methodName); }
		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.m_Done = true;
		}
		public void StopAllCoroutines() { Loop.StopCoroutines(this, null, null); }

		public void Invoke(string methodName, float time) { Loop.Invoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Loop.Invoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Loop.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Loop.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return Loop.IsInvoking(this, null); }
	}
}
