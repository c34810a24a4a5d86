/// <summary>
/// Range patterns numbered explicitly from 1 to 10, so a value of 0 names no member.
/// </summary>
public enum RangeType
{
	Short = 1,
	Medium = 2,
	Long = 3,
	RandomOne = 4,
	FrontRow = 5,
	RandomColumn = 6,
	All = 7,
	Cross = 8,
	Donut = 9,
	ThreeFront = 10
}
