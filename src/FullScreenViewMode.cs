/// <summary>
/// Where the full-screen card view was opened from.
/// </summary>
public enum FullScreenViewMode
{
	Collections,
	DeckBuilder
}
