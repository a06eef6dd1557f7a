using System.Collections.Generic;
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	/// <summary>
	/// One unlockable thing of an area. eventId is the name of the stage, character or reward pack
	/// that eventType says it holds.
	/// </summary>
	[ProtoContract]
	public class EventArea
	{
		[ProtoMember(1)] public eEventAreaId eventAreaId;
		[ProtoMember(2)] public eEventAreaTypeId eventType;
		[ProtoMember(3)] public string eventId;
		[ProtoMember(4)] public List<UnlockRequireData> unlockRequirements = new List<UnlockRequireData>();
		[ProtoMember(5)] public int repopCooldownSec;
	}
}
