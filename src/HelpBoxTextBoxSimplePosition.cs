/// <summary>
/// Three simple text box placements, with Centered as the default value 0.
/// </summary>
public enum HelpBoxTextBoxSimplePosition
{
	Centered,
	Above,
	Below
}
