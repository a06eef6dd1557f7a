/*
 * Protobuf flags for a character's fall-through, drop and swap behaviour.
 */
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class CharacterBehaviourProperties
	{
		[ProtoMember(1)] public bool allowFallThrough;
		[ProtoMember(2)] public bool canDrop;
		[ProtoMember(3)] public bool canSwap;
	}
}
