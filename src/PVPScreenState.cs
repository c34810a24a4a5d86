/// <summary>
/// Two PVP screen modes, numbered creature selection (0) and creature key duel (1).
/// </summary>
public enum PVPScreenState
{
	PVPCreatureSelection,
	PVPCreatureKeyDuel
}
