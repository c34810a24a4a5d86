/// <summary>
/// Refill choices in which None is -1, OneRefill is 0 and FourRefills is 1.
/// </summary>
public enum RefillType
{
	None = -1,
	OneRefill,
	FourRefills
}
