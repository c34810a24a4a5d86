using UnityEngine;

/// <summary>
/// One dialogue of a cutscene: the text prefab to show and the animation it starts.
/// </summary>
[System.Serializable]
public class DialogueData
{
	public GameObject textDialogue;
	public CutsceneAnimation anim;
}
