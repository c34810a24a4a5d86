/// <summary>
/// Purchase transaction states, numbered Purchased (0) through Restored (3).
/// </summary>
public enum InAppPurchaseState
{
	Purchased,
	Failed,
	Deferred,
	Restored
}
