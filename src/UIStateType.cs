/// <summary>
/// UI states with None as the default 0, running through Leaderboard (26). Because the values are
/// positional, inserting a state renumbers every state after it.
/// </summary>
public enum UIStateType
{
	None,
	Splash,
	FactionSelection,
	Home,
	DeckBuilder,
	DeckBuilderDetail,
	DeckBuilderEnhance,
	DeckBuilderEnhanceResult,
	Collection,
	Sell,
	StoreCardPacks,
	StoreCandies,
	StoreFishheads,
	Quest,
	PVPCreature,
	PVPCreatureCompleted,
	PVPBattle,
	CreatureUnlocked,
	DailyReward,
	CardPackOpen,
	EventResult,
	EventRanking,
	EventRewards,
	EventLeaderboards,
	QuestPath,
	EnergyRefill,
	Leaderboard
}
