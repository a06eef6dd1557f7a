using ProtoBuf;

namespace TelreVo.Game.Shared
{
	/// <summary>
	/// One language's strings, indexed by the eLocalizationId's numeric value.
	/// </summary>
	[ProtoContract]
	public class LanguageTable
	{
		[ProtoMember(1)] public string[] indexedStrings;
	}
}
