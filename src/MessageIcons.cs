/// <summary>
/// Icons a NewsMessage can show, with None as the default value 0.
/// </summary>
public enum MessageIcons
{
	None,
	Standard,
	NewFeature,
	Gift
}
