/// <summary>
/// Text box shapes, with four wide line counts numbered 0 to 3 followed by three tall word counts
/// numbered 4 to 6.
/// </summary>
public enum HelpBoxTextBoxShape
{
	Wide1Line,
	Wide2Line,
	Wide3Line,
	Wide4Line,
	Tall1Word,
	Tall2Word,
	Tall3Word
}
