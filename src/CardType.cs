/// <summary>
/// Card types as the server sends them (ints); None is 0, so an empty formation slot reads as None.
/// </summary>
public enum CardType
{
	None,
	Character,
	Creature,
	StackCard,
	CreaturePart,
	Normal,
	Villain,
	Ability
}
