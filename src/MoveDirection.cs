/// <summary>
/// Three move directions, numbered Up (0), Left (1) and Right (2), with no Down member.
/// </summary>
public enum MoveDirection
{
	Up,
	Left,
	Right
}
