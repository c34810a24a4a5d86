/// <summary>
/// Purchase outcomes, numbered PURCHASED (0), CANCELED (1) and REFUNDED (2).
/// </summary>
public enum GooglePurchaseState
{
	PURCHASED,
	CANCELED,
	REFUNDED
}
