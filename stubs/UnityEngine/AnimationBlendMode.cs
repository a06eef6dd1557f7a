// Stand-in for the Unity engine: AnimationBlendMode.
namespace UnityEngine
{
	public enum AnimationBlendMode
	{
		Blend = 0,
	}
}
