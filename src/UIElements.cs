/// <summary>
/// UI element identifiers named by screen and element, numbered HomeScreen_PVPButton (0) to
/// EnhanceScreen_SetEnhance_BackButton (14). They run as five home screen buttons, then three
/// upgrade subscreen buttons, then seven enhance screen buttons.
/// </summary>
public enum UIElements
{
	HomeScreen_PVPButton,
	HomeScreen_DeckBuilderButton,
	HomeScreen_CardPackButton,
	HomeScreen_SettingsButton,
	HomeScreen_UpgradesButton,
	UpgradeSubScreen_SellButton,
	UpgradeSubScreen_EnhanceButton,
	UpgradeSubScreen_EvolveButton,
	EnhanceScreen_BackButton,
	EnhanceScreen_TutorialCardButton,
	EnhanceScreen_SetEnhance_PlusButton,
	EnhanceScreen_SetEnhance_MinusButton,
	EnhanceScreen_SetEnhance_MaxButton,
	EnhanceScreen_SetEnhance_EnhanceButton,
	EnhanceScreen_SetEnhance_BackButton
}
