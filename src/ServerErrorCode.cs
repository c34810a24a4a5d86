/// <summary>
/// Server error codes numbered implicitly from General (0) to UnacceptableWordInName (20). General
/// is the default-initialised value, and because values are positional, inserting a member
/// renumbers every code that follows it.
/// </summary>
public enum ServerErrorCode
{
	General,
	NoPlayerObject,
	LockedQuest,
	NotEnoughEnergy,
	PVPOpponentNotFound,
	EmptyFormation,
	NameWrongLength,
	NotEnoughGems,
	UnableToLoadQuestOpponentFormation,
	UnableToLoadCardPack,
	CardPackBuyLimitReached,
	NotEnoughCoins,
	UnableToLoadCharacterCardDB,
	UnableToLoadMasterCardList,
	DoesNotOwnCard,
	UnableToLoadDB,
	CreatureDurabilityAlreadyFull,
	TooManyAdViews,
	UnableToSavePlayerObjectOnLogin,
	Banned,
	UnacceptableWordInName
}
