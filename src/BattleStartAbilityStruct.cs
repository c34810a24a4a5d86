/// <summary>
/// A start-of-battle ability to show: its phase, the card and the ability (null for a hit).
/// </summary>
public struct BattleStartAbilityStruct
{
	public BattleStartAbilityStep step;
	public BattleFormationCardItem card;
	public Ability ability;

	public BattleStartAbilityStruct(BattleStartAbilityStep _step, BattleFormationCardItem _card, Ability _ability)
	{
		step = _step;
		card = _card;
		ability = _ability;
	}
}
