/// <summary>
/// Requests sent to the lobby, numbered implicitly from Authenticate (0) to
/// FindPVPOpponentsForCreature (36). Appending a member keeps earlier values stable, but inserting
/// one in the middle shifts every later value. These numbers do not line up with those of the
/// like-named LobbyMessage results.
/// </summary>
public enum LobbyRequest
{
	Authenticate,
	ChangePlayerName,
	SetPlayerFaction,
	ForgotEmail,
	FindPVPOpponents,
	RequestPVPDetails,
	UpdateFormation,
	PurchaseEnergy,
	EnhanceCard,
	EvolveCard,
	SellCards,
	OpenCardPack,
	RequestQuestDetails,
	StartBattle,
	ContinueBattle,
	ConnectFacebookAccount,
	IAPPurchase,
	Feedback,
	ChangeLeaderCardID,
	OpenDailyReward,
	WakeCreature,
	AdViewReward,
	AchievementGet,
	NewsMessagesRequest,
	DebugGiveAllCards,
	DebugRefillEnergy,
	DebugGive50KCoins,
	DebugGive100Gems,
	DebugResetAccount,
	DebugCreateTestAccounts,
	DebugGive5CreatureKeys,
	DebugCreateFakeScores,
	DebugReplaySavedMatch,
	GetLeaderboard,
	SendPlayerCountryCode,
	FindLeaderboardOpponents,
	FindPVPOpponentsForCreature
}
