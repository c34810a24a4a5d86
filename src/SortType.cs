/// <summary>
/// Sort keys in which None is -1, so a default-initialised SortType is Rarity (0).
/// </summary>
public enum SortType
{
	None = -1,
	Rarity,
	Level,
	DeckCost,
	Attack,
	Defense,
	RangeShort,
	RangeMedium,
	Faction,
	Family,
	Card
}
