/// <summary>
/// Platforms that can see a news message: None is -1, All is 0, iOS is 1 and Android is 2.
/// </summary>
public enum NewsMessageViewability
{
	None = -1,
	All,
	iOS,
	Android
}
