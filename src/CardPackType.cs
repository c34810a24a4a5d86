/// <summary>
/// CardPacks "cardpacktype" holds these values as ints.
/// </summary>
public enum CardPackType
{
	None,
	Normal
}
