/// <summary>
/// Reward kinds with None as 0, so a default-initialised Reward has type None.
/// </summary>
public enum RewardType
{
	None,
	NewStackCard,
	NewCharacterCard,
	NewCreatureCard,
	NewCreaturePiece,
	Coins,
	Gems,
	XP,
	CardPack,
	Ticket
}
