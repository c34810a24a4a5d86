/// <summary>
/// The totals of a formation in the deck builder.
/// </summary>
public class FormationStats
{
	public int deckCost;
	public int attackTotal;
	public int defenseTotal;
}
