using ProtoBuf;

namespace TelreVo.Game.Shared
{
	/// <summary>
	/// The "GameData/ItemTypeData" table. The client loads it with the others and reads none of its rows.
	/// </summary>
	[ProtoContract]
	public class ItemTypeData
	{
	}
}
