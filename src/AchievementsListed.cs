/// <summary>
/// The achievements that AchievementManager.UpdateAchievement reports.
/// </summary>
public enum AchievementsListed
{
	FreeLivid,
	FreeLarium,
	FreeLotus,
	Local9,
	IreneMonkeyFish
}
