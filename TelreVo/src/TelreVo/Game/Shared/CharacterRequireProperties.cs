using ProtoBuf;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class CharacterRequireProperties
	{
		/// <summary>
		/// XP needed to go from this level to the next.
		/// </summary>
		[ProtoMember(1)] public int reqXP;
	}
}
