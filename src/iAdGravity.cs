/// <summary>
/// Ad placements, numbered TOP (0) and BOTTOM (1).
/// </summary>
public enum iAdGravity
{
	TOP,
	BOTTOM
}
