/// <summary>
/// Test groups with None as the default 0, running through Live (4).
/// </summary>
public enum TestGroup
{
	None,
	Beta,
	Team,
	Soft,
	Live
}
