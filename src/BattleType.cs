/// <summary>
/// Sent to the server as an int and as its name when a battle starts.
/// </summary>
public enum BattleType
{
	QuestBattle,
	PVPCreatureBattle,
	PVPEventBattle
}
