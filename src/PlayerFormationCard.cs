/// <summary>
/// Serializable formation entry pairing a CardType with an index and a quantity.
/// </summary>
[System.Serializable]
public struct PlayerFormationCard
{
	public CardType cardType;

	public int cardIndex;

	public int cardQuantity;
}
