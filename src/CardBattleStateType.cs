/// <summary>
/// Whether a card on the battle grid still fights.
/// </summary>
public enum CardBattleStateType
{
	Alive,
	Dead
}
