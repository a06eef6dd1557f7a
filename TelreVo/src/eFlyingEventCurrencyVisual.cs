/// <summary>
/// Look of a flying event currency element (UIFlyingEventCurrency).
/// </summary>
public enum eFlyingEventCurrencyVisual
{
	NULL = 0,
	CANDY,
	CANDY_TICKET,
}
