/// <summary>
/// Card factions; the Cards tables hold the names, and arrays such as GameManager.factionColors are indexed by the value.
/// </summary>
public enum FactionType
{
	None,
	Misery,
	Mischief,
	Mayhem
}
