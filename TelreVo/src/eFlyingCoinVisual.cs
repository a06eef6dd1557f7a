/// <summary>
/// Look of a flying coin; the name is the prefab "UI/Stage/Flying_&lt;name&gt;". NULL picks it from the
/// amount (UIFlyingCoin.GetCoinVisual).
/// </summary>
public enum eFlyingCoinVisual
{
	NULL = 0,
	COIN,
	COIN_DRAG,
	DOUBLE_COIN,
	BIG_COIN,
	DOUBLE_BIG_COIN,
	COIN_BAG,
	DOUBLE_COIN_BAG,
	TRIPLE_COIN_BAG,
}
