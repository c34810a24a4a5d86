/// <summary>
/// Tutorial states in which Locked is -1, so a default-initialised value is Unstarted.
/// </summary>
public enum TutorialState
{
	Locked = -1,
	Unstarted,
	InProgress,
	Completed
}
