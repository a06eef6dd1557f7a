/// <summary>
/// Flags for UICharacterIcon.Set: PlainLvl shows the level as a bare number, StaticLvl sets it
/// without counting up.
/// </summary>
[System.Flags]
public enum UICharacterIconSetOptions
{
	None = 0,
	PlainLvl = 1,
	StaticLvl = 2,
}
