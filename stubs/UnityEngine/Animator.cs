// Stand-in for the Unity engine: Animator (parameters kept).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		[NonSerialized] Dictionary<string, int> m_Integers = new Dictionary<string, int>();

		public void SetInteger(string name, int value) { m_Integers[name] = value; }
	}
}
