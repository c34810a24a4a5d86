/// <summary>
/// Sort directions in which None is -1, so a default-initialised SortOrder is Descending, not None.
/// </summary>
public enum SortOrder
{
	None = -1,
	Descending,
	Ascending
}
