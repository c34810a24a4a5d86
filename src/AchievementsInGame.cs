/// <summary>
/// Sent to the server as an int by RequestAchievementReward.
/// </summary>
public enum AchievementsInGame
{
	ClearPath1,
	ClearPath2,
	ClearPath3,
	ClearPath4,
	ClearPath5,
	ClearPath6,
	ClearPath7,
	ClearPath8,
	ClearPath9
}
