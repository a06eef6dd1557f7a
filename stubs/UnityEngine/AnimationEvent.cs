// Stand-in for the Unity engine: AnimationEvent (a message a clip sends to its object's scripts at a time).
using System;

namespace UnityEngine
{
	[Serializable]
	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
	}
}
