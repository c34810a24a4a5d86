/// <summary>
/// Where a help box sits relative to its parent, with OnTopOf as the default 0.
/// </summary>
public enum HelpBoxPositionToParent
{
	OnTopOf,
	LeftOf,
	TopOf,
	RightOf,
	BottomOf
}
