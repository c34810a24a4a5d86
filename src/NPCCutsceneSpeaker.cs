/// <summary>
/// Cutscene speakers in which None is -1, so Horus is 0 and Kona is 5.
/// </summary>
public enum NPCCutsceneSpeaker
{
	None = -1,
	Horus,
	Star,
	Narration,
	Adam,
	Flink,
	Kona
}
