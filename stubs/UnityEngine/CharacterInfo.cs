// Stand-in for the Unity engine: CharacterInfo.
namespace UnityEngine
{
	public struct CharacterInfo
	{
		public int index;
		public float width;
	}
}
