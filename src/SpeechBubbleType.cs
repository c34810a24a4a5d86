/// <summary>
/// Speech bubble contexts, numbered CardPacks (0) through Collections (3).
/// </summary>
public enum SpeechBubbleType
{
	CardPacks,
	PVP,
	DeckBuilder,
	Collections
}
