// Stand-in for the Unity engine: AnimationClip (a name, a wrap mode and the length its curves would have; an asset's view sets it).
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public WrapMode wrapMode;
		[SerializeField] float m_Length;

		public float length { get { return m_Length; } }
	}
}
