// Stand-in for the Unity engine: Coroutine (a running iterator stack, stepped by the frame loop).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_Method;
		internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal object m_Wait;
		internal float m_Until;
		internal int m_Frame;
		internal List<Coroutine> m_Waiters;

		internal Coroutine() { }
	}
}
