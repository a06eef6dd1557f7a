namespace TelreVo.Game.Shared
{
	/// <summary>
	/// Held by GameDataCommon beside the other tables; no client code fills or reads it.
	/// </summary>
	public class InviteRewardData
	{
	}
}
