using System.Collections.Generic;
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	/// <summary>
	/// The world's areas in order, each with the event areas (stages, sealed characters, rewards)
	/// that it unlocks.
	/// </summary>
	[ProtoContract]
	public class ProgressionData
	{
		[ProtoMember(1)] public List<AreaData> areas = new List<AreaData>();
	}
}
