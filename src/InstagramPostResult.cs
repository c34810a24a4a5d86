/// <summary>
/// Post outcomes, with RESULT_OK as 0 followed by four failure cases numbered 1 to 4.
/// </summary>
public enum InstagramPostResult
{
	RESULT_OK,
	NO_APPLICATION_INSTALLED,
	USER_CANCELLED,
	SYSTEM_VERSION_ERROR,
	INTERNAL_EXCEPTION
}
