// Stands in for ex2D's exUpdateFlags: which parts of a sprite's mesh must be rebuilt.
[System.Flags]
public enum exUpdateFlags
{
	Vertex = 1,
	UV = 2,
	Color = 4,
	Index = 8,
	All = Vertex | UV | Color | Index
}
