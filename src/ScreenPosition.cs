/// <summary>
/// Nine positions numbered row by row, so dividing a value by 3 gives its row and the remainder
/// gives its column; for example, Right is 5, which is row 1, column 2.
/// </summary>
public enum ScreenPosition
{
	UpperLeft,
	UpperMiddle,
	UpperRight,
	Left,
	Middle,
	Right,
	LowerLeft,
	LowerMiddle,
	LowerRight
}
