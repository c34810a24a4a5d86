/// <summary>
/// Gender values with Unknown as 0, so a default-initialised field reads Unknown.
/// </summary>
public enum GoogleGender
{
	Unknown,
	Male,
	Female
}
