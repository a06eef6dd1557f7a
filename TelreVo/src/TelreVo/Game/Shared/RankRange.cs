using System;
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	/// <summary>
	/// The ranks Min to Max, both inclusive, of one player group.
	/// </summary>
	[ProtoContract]
	public class RankRange
	{
		[ProtoMember(1)] public Int32 Min { get; set; }
		[ProtoMember(2)] public Int32 Max { get; set; }
	}
}
