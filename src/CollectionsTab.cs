/// <summary>
/// The tabs of the collection screen.
/// </summary>
public enum CollectionsTab
{
	Collection,
	Sell
}
