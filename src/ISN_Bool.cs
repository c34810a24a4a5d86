/// <summary>
/// Yes/No flag in which Yes is 0 and No is 1, the reverse of the integers a bool converts to, so
/// the two are not interchangeable.
/// </summary>
public enum ISN_Bool
{
	Yes,
	No
}
