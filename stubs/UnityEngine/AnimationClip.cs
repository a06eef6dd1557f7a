// Stand-in for the Unity engine: AnimationClip (a name and a wrap mode; no curves, so no length).
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public WrapMode wrapMode;

		public float length { get { return 0f; } }
	}
}
