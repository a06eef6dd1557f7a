/// <summary>
/// Active Elixir
/// </summary>
public class ActiveElixir
{
    public ActiveElixir() { }

    /// <summary>
    /// Share of the elixir effect that goes to coins, kept in the 0 to 1 range by ConsumeElixir.
    /// </summary>
    public float CoinRatio { get; set; }
}
