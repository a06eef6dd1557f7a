/*
 * Describes one lunch box slot: its element type plus a main and a sub character.
 */
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

/// <summary>
/// Lunch box item
/// </summary>
public class LunchBoxItem
{
    public LunchBoxItem() { }

    public eElementTypeId Element { get; set; }
    public Character Main { get; set; }
    public Character Sub { get; set; }
}
