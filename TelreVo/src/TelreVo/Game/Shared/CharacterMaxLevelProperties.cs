using ProtoBuf;

namespace TelreVo.Game.Shared
{
	/// <summary>
	/// One step of the level cap: from reqRankValue collected ranks on, a character of type t can
	/// reach maxLevels[(int)t].
	/// </summary>
	[ProtoContract]
	public class CharacterMaxLevelProperties
	{
		[ProtoMember(1)] public int reqRankValue;
		[ProtoMember(2)] public int[] maxLevels;
	}
}
