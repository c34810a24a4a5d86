/// <summary>
/// One news entry: date, title and body as strings, a reward flag, platform viewability and an
/// icon.
/// </summary>
public struct NewsMessage
{
	public string date;

	public string title;

	public string messageBody;

	public bool givesReward;

	public NewsMessageViewability viewability;

	public MessageIcons icon;
}
