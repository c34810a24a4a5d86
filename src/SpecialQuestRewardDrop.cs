/// <summary>
/// Drop kinds in which None is -1, followed by Candy1 (0) through StackCard (9).
/// </summary>
public enum SpecialQuestRewardDrop
{
	None = -1,
	Candy1,
	Candy2,
	Candy3,
	Fish1,
	Fish2,
	Fish3,
	BronzeTicket,
	SilverTicket,
	GoldTicket,
	StackCard
}
