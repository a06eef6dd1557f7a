// Stand-in for the Unity engine: AnimationClip (a name, a length and a wrap mode).
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		internal float m_Length;

		public WrapMode wrapMode;

		public float length { get { return m_Length; } }
	}
}
