/// <summary>
/// The cutscenes that CutsceneManager plays.
/// </summary>
public enum Cutscene
{
	None,
	FTUE_Introduction
}
