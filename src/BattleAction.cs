/// <summary>
/// The "action" of a server battle step, sent as an int.
/// </summary>
public enum BattleAction
{
	FireAbility,
	ReceiveAbility,
	EndOfAbilities,
	Attack,
	Kill,
	EndOfAttacks,
	Move,
	EndOfMoves,
	EndRound,
	EndBattle,
	Pause,
	Reward
}
