/// <summary>
/// The state of a creature card.
/// </summary>
public enum CreatureStatus
{
}
