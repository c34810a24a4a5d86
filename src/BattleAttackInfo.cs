using System.Collections.Generic;

/// <summary>
/// The attacks on one target in a round: who attacked it and the damage summed.
/// </summary>
public struct BattleAttackInfo
{
	public BattleFormationCardItem target;
	public List<BattleFormationCardItem> sources;
	public int damage;

	public BattleAttackInfo(BattleFormationCardItem _target)
	{
		target = _target;
		sources = new List<BattleFormationCardItem>();
		damage = 0;
	}
}
