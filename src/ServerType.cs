/// <summary>
/// Server targets, with Staging as the default 0 and Production as 1.
/// </summary>
public enum ServerType
{
	Staging,
	Production
}
