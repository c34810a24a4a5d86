/// <summary>
/// One queued piece of the battle's visual playback.
/// </summary>
public enum BattleVisualization
{
	AbilityCast,
	AbilityCastNoTargets,
	AbilityReceive,
	CardAttack,
	ProgressBarsIncrement,
	MapPathProgress,
	MapPathCameraMove,
	MoveCreatureBackground,
	FormationUpdate,
	StartAbilities,
	HideRangeBoxes,
	Rewards,
	LevelUp,
	CreatureBattleWin,
	EventBattleWin,
	MapPathComplete,
	BattleResults
}
