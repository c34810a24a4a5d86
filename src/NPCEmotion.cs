/// <summary>
/// NPC emotions in which None is -1, followed by Neutral (0) through Angry (5).
/// </summary>
public enum NPCEmotion
{
	None = -1,
	Neutral,
	Happy,
	Cheerful,
	Surprised,
	Sad,
	Angry
}
