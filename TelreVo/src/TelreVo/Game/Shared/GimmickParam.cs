using ProtoBuf;

namespace TelreVo.Game.Shared
{
	/// <summary>
	/// One property value of one gimmick placed on a stage, as the raw cell text.
	/// </summary>
	[ProtoContract]
	public class GimmickParam
	{
		[ProtoMember(1)] public string Value { get; set; }
	}
}
