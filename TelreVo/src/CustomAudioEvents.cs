/// <summary>
/// Sound cue names fired through AudioUtils.FireCustomEvent; each value equals its member name.
/// </summary>
public static class CustomAudioEvents
{
	public const string GachaInstallmentWink = "GachaInstallmentWink";
	public const string GachaStart01 = "GachaStart01";
	public const string LockBlockSpawn2 = "LockBlockSpawn2";
	public const string MapSealBreakTail01 = "MapSealBreakTail01";
	public const string RankUp = "RankUp";
	public const string StarterHeroSelect = "StarterHeroSelect";
}
