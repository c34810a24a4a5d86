/// <summary>
/// Dialog outcomes, numbered YES (0) through DECLINED (4).
/// </summary>
public enum IOSDialogResult
{
	YES,
	NO,
	RATED,
	REMIND,
	DECLINED
}
