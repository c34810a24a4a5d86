/// <summary>
/// Card families; the Cards tables hold the names.
/// </summary>
public enum FamilyType
{
	None,
	Aristocrats,
	DustBunnies,
	Muerto,
	Pigs,
	Roadies,
	Specials,
	Yokai
}
