/*
 * Protobuf unlock requirement: a type id and its string parameters.
 */
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class UnlockRequireData
	{
		[ProtoMember(1)] public eUnlockRequireType typeId;
		[ProtoMember(2)] public string[] param;
	}
}
