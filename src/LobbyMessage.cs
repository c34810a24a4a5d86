/// <summary>
/// Messages the lobby reports back, covering login, account, battle and store results, timed
/// refills and debug replies, numbered implicitly from LoginSuccess (0) to
/// FindPVPOpponentsForCreatureResult (48). Because the values are positional, inserting a member in
/// the middle renumbers every member after it.
/// </summary>
public enum LobbyMessage
{
	LoginSuccess,
	LoginFailure,
	CreateAccountSuccess,
	GameStartedResult,
	ChangePlayerNameResult,
	PlayerFactionResult,
	ForgetEmailFail,
	ForgetEmailSuccess,
	LateAuthentication,
	VerifyPassword,
	FindPVPOpponentsResult,
	PVPDetailsResult,
	UpdateFormationResult,
	PurchaseEnergyResult,
	EnhanceCardResult,
	EvolveCardResult,
	SellCardsResult,
	OpenCardPackResult,
	QuestDetailsResult,
	StartBattleResult,
	BattleResult,
	ConnectFacebookAccountResult,
	IAPPurchaseResult,
	CreatureCompletedResult,
	TimedEnergyRefill,
	TimedCreatureRecharge,
	KeyStolen,
	FeedbackResult,
	ChangeLeaderCardIDResult,
	ContinueBattleResult,
	PVPMatchSaveResult,
	OpenDailyRewardResult,
	WakeCreatureResult,
	AdViewRewardResult,
	AchievementGetResult,
	NewsMessagesRequestResult,
	DebugGiveAllCardsResult,
	DebugRefillEnergyResult,
	DebugGive50KCoinsResult,
	DebugGive100GemsResult,
	DebugResetAccountResult,
	DebugCreateTestAccountsResult,
	DebugGive5CreatureKeysResult,
	DebugCreateFakeScoresResult,
	/// <summary>
	/// GetLeaderboardResult is 44 while the like-named LobbyRequest.GetLeaderboard is 33, so
	/// casting between the two enums does not yield the matching member.
	/// </summary>
	GetLeaderboardResult,
	GetCountryInfoResult,
	SendPlayerCountryCodeResult,
	FindLeaderboardOpponentsResult,
	FindPVPOpponentsForCreatureResult
}
