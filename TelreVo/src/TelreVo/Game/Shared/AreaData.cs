/*
 * Protobuf record of an area id and the EventArea entries it unlocks.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class AreaData
	{
		[ProtoMember(1)] public eAreaId areaId;
		[ProtoMember(2)] public List<EventArea> unlocks = new List<EventArea>();
	}
}
