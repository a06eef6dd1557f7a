namespace TelreVo
{
	/// <summary>
	/// Layer of Block.ConnectionLayer: blocks connect only to neighbours on the same layer; a skill
	/// lifts the blocks it owns to Above and puts them back Below when done.
	/// </summary>
	public enum ConnectionLayer
	{
		Below = 0,
		Above = 1
	}
}
