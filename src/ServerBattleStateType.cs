/// <summary>
/// Server battle states, numbered WaitingToStart (0) and Processing (1).
/// </summary>
public enum ServerBattleStateType
{
	WaitingToStart,
	Processing
}
