// Stands in for ex2D's exSpriteType: a sprite drawn whole, or sliced into nine parts by its texture's borders.
public enum exSpriteType
{
	Simple,
	Sliced
}
