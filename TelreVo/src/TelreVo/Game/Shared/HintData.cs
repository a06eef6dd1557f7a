using System.Collections.Generic;
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	/// <summary>
	/// Hints shown while loading: the general list, and one list per kind of scene.
	/// </summary>
	[ProtoContract]
	public class HintData
	{
		[ProtoMember(1)] public List<eLocalizationId> data;
		[ProtoMember(2)] public List<eLocalizationId> stageClearHint;
		[ProtoMember(3)] public List<eLocalizationId> stageEnterHint;
		[ProtoMember(4)] public List<eLocalizationId> multiplayerHint;
		[ProtoMember(5)] public List<eLocalizationId> loadingScreenHint;
	}
}
