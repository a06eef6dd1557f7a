/// <summary>
/// Kinds of action that ActionBuffer records per frame; None marks a frame with no action.
/// </summary>
public enum ActionType : byte
{
	None = 0,
	TouchInput = 1
}
