/// <summary>
/// The animation that a cutscene dialogue starts.
/// </summary>
public enum CutsceneAnimation
{
	None,
	Introduction_ShowStar,
	Introduction_ZoomInStar,
	Introduction_ShowHorus,
	Introduction_HorusHandSequence,
	Introduction_FadeOutHorus,
	Introduction_ShowEnterName,
	Introduction_ShowLeaderCharacter,
	Introduction_ShowLeaderCard,
	Introduction_ShowPlayerProfile
}
