using System.Collections.Generic;
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	/// <summary>
	/// The Count gimmicks of one kind on a stage. Params holds the property values of each gimmick
	/// in turn, in the order of StageGimmick.PropertyNames.
	/// </summary>
	[ProtoContract]
	public class GimmickResource
	{
		[ProtoMember(1)] public eGimmickId Id { get; set; }
		[ProtoMember(2)] public int Count { get; set; }
		private readonly List<GimmickParam> parameters = new List<GimmickParam>();
		[ProtoMember(3)] public List<GimmickParam> Params { get { return parameters; } }

		public GimmickParam GetParam( int index, int paramIndex )
		{
			int paramCount = Params.Count / Count;
			return Params[index * paramCount + paramIndex];
		}
	}
}
