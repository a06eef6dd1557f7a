// Stand-in for the Unity engine: Font.
namespace UnityEngine
{
	public sealed class Font : Object
	{
		public Material material;
		public CharacterInfo[] characterInfo = new CharacterInfo[0];
	}
}
