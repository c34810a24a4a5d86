/// <summary>
/// Currency kinds numbered from 1, with Soft as 1 and Hard as 2, so 0 names no currency.
/// </summary>
public enum InGameCurrency
{
	Soft = 1,
	Hard
}
