/// <summary>
/// Tutorial steps in which None is -1, and NTutorialSteps, at 7, equals the number of steps before
/// it, which are numbered 0 to 6.
/// </summary>
public enum TutorialStep
{
	None = -1,
	CreatureIntro,
	CreatureKey,
	NewCard,
	Area2End,
	EnhanceCard,
	PVP,
	Creature2Unlocked,
	NTutorialSteps
}
