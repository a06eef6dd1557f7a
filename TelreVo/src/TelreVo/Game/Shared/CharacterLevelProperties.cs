/*
 * Protobuf per-level character stats. The member numbers are the wire tags that stored data is
 * read by.
 */
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class CharacterLevelProperties
	{
		[ProtoMember(1)] public float healthPoints;
		[ProtoMember(2)] public float attackPower;
		[ProtoMember(3)] public int baseScore;
		[ProtoMember(4)] public float enemyScore;
		[ProtoMember(5)] public float recoveryDuration;
	}
}
