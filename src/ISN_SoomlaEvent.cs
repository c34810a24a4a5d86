/// <summary>
/// Event stages numbered from 1, so FAILED is 4 and a value of 0 names nothing.
/// </summary>
public enum ISN_SoomlaEvent
{
	STARTED = 1,
	FINISHED,
	CANCELLED,
	FAILED
}
