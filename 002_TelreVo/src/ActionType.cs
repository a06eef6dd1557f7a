/// <summary>
/// The kind of a recorded action in the replay stream; stored as one byte.
/// </summary>
public enum ActionType
{
	Null = 0,
	TouchInput = 1,
}
