/// <summary>
/// A cutscene and its dialogues, in order.
/// </summary>
[System.Serializable]
public class CutsceneData
{
	public Cutscene cutsceneId;
	public DialogueData[] dialogues;
}
