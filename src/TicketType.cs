/// <summary>
/// Ticket tiers in which None is -1, followed by Bronze (0) up to Diamond (4), so a
/// default-initialised value is Bronze.
/// </summary>
public enum TicketType
{
	None = -1,
	Bronze,
	Silver,
	Gold,
	Platinum,
	Diamond
}
