/// <summary>
/// Guided deck builder steps in which None is -1, so Basic starts at 0 and Abilities is 4.
/// </summary>
public enum GuidedDeckBuilderStep
{
	None = -1,
	Basic,
	Range,
	Souls,
	Creatures,
	Abilities
}
