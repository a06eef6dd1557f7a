// Stands in for ex2D's Anchor: the nine points of a rect that a sprite or screen position is anchored at.
public enum Anchor
{
	TopLeft,
	TopCenter,
	TopRight,
	MidLeft,
	MidCenter,
	MidRight,
	BotLeft,
	BotCenter,
	BotRight
}
