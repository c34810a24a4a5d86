/// <summary>
/// Quest states, with Locked as the default value 0.
/// </summary>
public enum QuestCompletionStatus
{
	Locked,
	Completed,
	Current,
	NotComplete
}
