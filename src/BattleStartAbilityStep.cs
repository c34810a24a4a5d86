/// <summary>
/// The phases in which the start-of-battle abilities are shown.
/// </summary>
public enum BattleStartAbilityStep
{
	BuffCast,
	HexCastPlayer,
	HexCastEnemy,
	BuffHit,
	HexHitEnemy,
	HexHitPlayer
}
