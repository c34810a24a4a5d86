/// <summary>
/// Result screen modes in which None is -1, followed by Enhance (0) through TutorialNewCard (4).
/// </summary>
public enum ResultScreenViewMode
{
	None = -1,
	Enhance,
	Evolve,
	CardPacks,
	DeckBuilder,
	TutorialNewCard
}
