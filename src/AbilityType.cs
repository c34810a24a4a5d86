/// <summary>
/// MetaAbilities "abilitytype" holds these values as ints, so the order is fixed.
/// </summary>
public enum AbilityType
{
	Damage,
	Heal,
	StartBuff,
	StartBuffMagic,
	StartBuffProtection,
	StartHex,
	StartHexMagic,
	StartHexProtection,
	BattleBuff,
	BattleBuffMagic,
	BattleBuffProtection,
	BattleHex,
	BattleHexMagic,
	BattleHexProtection,
	BattleRandomHit
}
