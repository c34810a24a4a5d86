/// <summary>
/// A queued battle visual; myAbility indexes GameManager.availableAbilities.
/// </summary>
public struct BattleVisualizationStruct
{
	public BattleVisualization battleVisualization;
	public int myAbility;
	/// <summary>
	/// Null when built with the one-argument constructor.
	/// </summary>
	public BattleFormationCardItem cardToShowAbility;

	public BattleVisualizationStruct(BattleVisualization _battleVisualization)
	{
		battleVisualization = _battleVisualization;
		// -1 marks no ability, since 0 is a valid index into GameManager.availableAbilities.
		myAbility = -1;
		cardToShowAbility = null;
	}

	public BattleVisualizationStruct(BattleVisualization _battleVisualization, int _ability, BattleFormationCardItem _card)
	{
		battleVisualization = _battleVisualization;
		myAbility = _ability;
		cardToShowAbility = _card;
	}
}
