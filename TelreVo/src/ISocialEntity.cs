/// <summary>
/// Marks a UI element that shows a player of a social network (by its facebookId).
/// </summary>
public interface ISocialEntity
{
}
