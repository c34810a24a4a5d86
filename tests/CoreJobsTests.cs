/*
 * Each test drives one game through text commands given to Game.Run: pressing a named handler,
 * setting a field, waiting, dropping the connection, pausing, pressing a key or quitting. It then
 * checks the text the command returns, the screen listing that "show" prints, or the state held in
 * the GameManager singleton and PlayerPrefs. Most tests begin from Home, which takes a returning
 * player past the daily reward screens. Two tests quit and start a new game on Runtime.DataPath to
 * check that the values they changed were saved and not only shown. Field, which reads one entry
 * such as playerNameText out of a listing, comes from the statically imported TestGame.
 */
using static TestGame;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>Start, account, profile, settings, level-up and the debug cheats, run as a
/// player would.</summary>
public class CoreJobsTests
{
	/// <summary>
	/// These commands pick the Mayhem faction and click through the opening cutscene, with waits
	/// that advance time between presses. They leave the game on the name entry screen, where the
	/// new-player test goes on.
	/// </summary>
	static readonly string[] Tutorial = {
		"press FactionSelectionScreenUIManager.FactionSelected Mayhem", "wait 3",
		"press CutsceneManager.CutsceneBlockerPressed", "press CutsceneManager.CutsceneBlockerPressed",
		"press CutsceneManager.CutsceneBlockerPressed", "wait 8", "press CutsceneManager.CutsceneBlockerPressed" };

	/// <summary>A returning player past the daily reward (a card pack), on Home.</summary>
	static Game Home()
	{
		Game game = TestGame.Returning();
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		// This runs at most 20 rounds. Each round waits, stops as soon as the upgrade results
		// panel is no longer listed, and otherwise confirms it and looks again. The cap keeps a
		// panel that never closes from hanging the test.
		for (int i = 0; i < 20; i++)
		{
			game.Run("wait 10");
			if (!game.Run("show UpgradeResultsScreenUIManager").Contains("[resultsPanel]")) break;
			game.Run("press UpgradeResultsScreenUIManager.ResultsOKButtonPressed");
		}
		// A second Next leaves the daily reward screen.
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		return game;
	}

	/// <summary>
	/// The singleton is looked up on each use rather than cached, so after a restart the lookup is
	/// made again.
	/// </summary>
	static GameManager GM { get { return SingletonPersistent<GameManager>.Instance; } }

	[Fact]
	public void ReturningPlayerLogsInToTheDailyRewardThenHome()
	{
		Game game = TestGame.Returning();
		string shown = game.Run("show");
		// Both panels are listed at once, so the reward screen is up over the HUD.
		Assert.Contains("DailyRewardUIManager [rewardPanel]", shown);
		Assert.Contains("HUDUIManager [hudPanel", shown);
		Assert.Equal("Tester", GM.playerStats.playerName);
	}

	[Fact]
	public void NewPlayerNameIsCheckedThenTheGuestAccountIsCreated()
	{
		StringWriter log = new StringWriter();
		// A fresh data folder holds no saved account, so the game opens on faction selection; the
		// writer captures what startup logs.
		Game game = Game.Start(TestGame.NewDataDir(), log, 7);
		// The host plays on a development server, so analytics start with the dev key.
		Assert.Contains("env DDNA_ENVIRONMENT_KEY_DEV", log.ToString());
		Assert.Contains("FactionSelectionScreenUIManager [factionSelectionPanel]", game.Run("show"));
		foreach (string line in Tutorial) game.Run(line);
		// Each name breaks the 4 to 20 character rule: the empty name (written as two quotes) has
		// 0 characters, Bob has 3 and ANameFarTooLongToBeUsed has 23. After each one the entry
		// screen stays up with the message.
		foreach (string bad in new[] { "\"\"", "Bob", "ANameFarTooLongToBeUsed" })
		{
			game.Run("set EnterNameUIManager.nameInputField " + bad);
			game.Run("press EnterNameUIManager.ConfirmButtonSelected");
			string shown = game.Run("show");
			Assert.Contains("messageText: Names must have 4 to 20 characters.", shown);
			Assert.Contains("EnterNameUIManager [enterNamePanel]", shown);
		}
		// Chosen has 6 characters, inside the range, so the cutscene moves on to the
		// account-created step.
		game.Run("set EnterNameUIManager.nameInputField Chosen");
		game.Run("press EnterNameUIManager.ConfirmButtonSelected");
		game.Run("press CutsceneManager.CutsceneBlockerPressed");
		game.Run("press CutsceneManager.CutsceneBlockerPressed");
		Assert.Contains("accountCreatedPlayerNameText: Chosen", game.Run("show CutsceneManager"));
		// The wait lets the guest connection finish before the daily reward screen is dismissed
		// and the game quits.
		game.Run("press CutsceneManager.ConnectAsGuest");
		game.Run("wait 5");
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		game.Run("quit");

		// A new game on the same folder must load the created account, so the loaded scene index
		// is 1 and the chosen name comes back.
		game = TestGame.Start(Runtime.DataPath);
		Assert.Equal(1, Application.loadedLevel);
		Assert.Equal("Chosen", GM.playerStats.playerName);
	}

	[Fact]
	public void LostConnectionReconnectsAndPauseSchedulesTheEnergyReminder()
	{
		Game game = Home();
		// Dropping the connection brings back the splash screen with the localized lost-connection
		// text.
		game.Run("drop");
		string lost = game.Run("show");
		Assert.Contains("SplashScreenUIManager [splashScreenPanel]", lost);
		Assert.Contains("loadingText: " + I2.Loc.ScriptLocalization.Get("mLostConnection"), lost);
		// Within ten seconds the game has reconnected. The checks compare against the localization
		// lookups rather than literals, so they follow whatever the current strings are.
		game.Run("wait 10");
		string shown = game.Run("show");
		Assert.DoesNotContain("SplashScreenUIManager [splashScreenPanel", shown);
		Assert.Equal(I2.Loc.ScriptLocalization.Get("mConnectionSuccess"), Field(shown, "connectionStatus"));
		Assert.Equal("Tester", Field(shown, "playerNameText"));

		AndroidNotificationManager notifications = SA_Singleton<AndroidNotificationManager>.instance;
		// With PvP energy at zero, pausing must schedule the refill reminder, and resuming must
		// leave nothing scheduled.
		GM.playerStats.currentPvPEnergy = 0;
		game.Run("pause true");
		Assert.Contains(notifications.Scheduled, n => n.message == I2.Loc.ScriptLocalization.Get("mPushPVPEnergyRefilled"));
		game.Run("pause false");
		Assert.Empty(notifications.Scheduled);
	}

	[Fact]
	public void ProfileChangesAvatarFlagAndNameAndTheServerKeepsThem()
	{
		Game game = Home();
		game.Run("press HUDUIManager.PlayerProfilePressed");
		int before = GM.playerStats.leaderCardID;
		// The next card (a card the deck holds twice shows twice), as the HUD avatar shows it.
		UnityEngine.UI.Image avatar = Singleton<HUDUIManager>.Instance.playerAvatarImage;
		Sprite shown = avatar.sprite;
		// The cap of ten presses keeps the loop finite if the sprite never changes.
		for (int i = 0; i < 10 && avatar.sprite == shown; i++) game.Run("press CustomizeProfileScreenUIManager.NextButtonPressed");
		game.Run("press CustomizeProfileScreenUIManager.NextFlagButtonPressed");
		// The flag name is read now so it can be compared with the country the restarted game
		// resolves from the saved ISO code.
		string flag = Field(game.Run("show CustomizeProfileScreenUIManager"), "playerCountryFlagName");
		game.Run("set CustomizeProfileScreenUIManager.nameInputField Renamed");
		// Back applies the changes, and the wait lets them settle before the leader is read.
		game.Run("press CustomizeProfileScreenUIManager.BackButtonPressed");
		game.Run("wait 1");
		int after = GM.playerStats.leaderCardID;
		Assert.NotEqual(before, after);
		Assert.Equal("Renamed", Field(game.Run("show HomeScreenUIManager"), "playerNameText"));
		game.Run("quit");

		// After the restart the name, leader and country must still match.
		game = TestGame.Start(Runtime.DataPath);
		Assert.Equal("Renamed", GM.playerStats.playerName);
		Assert.Equal(after, GM.playerStats.leaderCardID);
		Assert.Equal(flag, GM.countries[GM.playerStats.countryISOCode].countryName);
	}

	[Fact]
	public void ProfileNameOutsideFourToTwentyIsRefusedAndNotSent()
	{
		Game game = Home();
		game.Run("press HUDUIManager.PlayerProfilePressed");
		// Abc has 3 characters and TwentyOneCharactersXY has 21, one below and one above the
		// range. Setting the field alone raises the message, and the stored name stays Tester.
		foreach (string bad in new[] { "Abc", "TwentyOneCharactersXY" })
		{
			game.Run("set CustomizeProfileScreenUIManager.nameInputField " + bad);
			Assert.Contains("messageText: Your name can only have a length of 4-20 characters", game.Run("show MessageScreenUIManager"));
			Assert.Equal("Tester", GM.playerStats.playerName);
		}
		// Abcd has exactly 4 characters, the shortest name accepted, and it reaches the home
		// screen without any Back press.
		game.Run("set CustomizeProfileScreenUIManager.nameInputField Abcd");
		game.Run("wait 1");
		Assert.Equal("Abcd", Field(game.Run("show HomeScreenUIManager"), "playerNameText"));
	}

	[Fact]
	public void FacebookConnectsFromTheProfile()
	{
		Game game = Home();
		// The leader is saved here so the test can check that choosing the Facebook picture leaves
		// it unchanged.
		int leader = GM.playerStats.leaderCardID;
		game.Run("press HUDUIManager.PlayerProfilePressed");
		Assert.True(Singleton<CustomizeProfileScreenUIManager>.Instance.facebookSection.activeSelf);
		game.Run("press CustomizeProfileScreenUIManager.FacebookButtonPressed");
		game.Run("wait 2");
		string shown = game.Run("show");
		Assert.Contains("messageText: Facebook connected to your account!", shown);
		// With the loading panel gone, the connect flow has finished within the two-second wait.
		Assert.DoesNotContain("LoadingScreenUIManager [loadingPanel]", shown);
		Assert.True(SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn());
		Assert.False(Singleton<CustomizeProfileScreenUIManager>.Instance.facebookSection.activeSelf);
		// The Facebook picture (a blank placeholder) is selected and saved; the leader card stays.
		game.Run("press CustomizeProfileScreenUIManager.BackButtonPressed");
		game.Run("wait 1");
		Assert.True(GM.playerStats.useFBProfileImage);
		Assert.Equal(leader, GM.playerStats.leaderCardID);
	}

	[Fact]
	public void SettingsMusicClickSoundsLanguageFeedbackAndLinks()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.SettingsButtonPressed");
		game.Run("press HomeScreenUIManager.SubSettingsButtonPressed");
		game.Run("press HomeScreenUIManager.ToggleMusicButtonPressed");
		// The default of 1 stands for a missing key. The first toggle gives 0 and Off, and the
		// second gives 1 and On.
		Assert.Equal(0, PlayerPrefs.GetInt("music", 1));
		Assert.Equal("Music: Off", Field(game.Run("show HomeScreenUIManager"), "musicText"));
		game.Run("press HomeScreenUIManager.ToggleMusicButtonPressed");
		Assert.Equal(1, PlayerPrefs.GetInt("music", 1));
		Assert.Equal("Music: On", Field(game.Run("show HomeScreenUIManager"), "musicText"));
		// menuButtonPressed is a known effect and logs no warning, while menuButton is not found
		// and is reported by name.
		Assert.DoesNotContain("Warning:", game.Run("press AudioManager.PlayAudioEffect menuButtonPressed"));
		Assert.Contains("Could not find AudioEffect with name: menuButton", game.Run("press AudioManager.PlayAudioEffect menuButton"));
		game.Run("press HomeScreenUIManager.PushForPVPEnergySettingButtonPressed");
		Assert.Equal(0, PlayerPrefs.GetInt("PushNotifyAboutPVPEnergy", 1));
		game.Run("press HomeScreenUIManager.EveryPlayRecordDuelSettingButtonPressed");
		// Whatever value useEveryPlay ends with, the pref and the label must agree with it; the
		// default of -1 makes a missing key fail.
		Assert.Equal(GM.useEveryPlay ? 1 : 0, PlayerPrefs.GetInt("useEveryPlay", -1));
		Assert.Equal(GM.useEveryPlay ? "Record Duels: On" : "Record Duels: Off", Field(game.Run("show HomeScreenUIManager"), "everyplayText"));
		game.Run("press HomeScreenUIManager.EnergyTextButtonPressed");
		Assert.Equal("Energy: Points", Field(game.Run("show HomeScreenUIManager"), "energyDisplayText"));

		// An unknown language leaves English in place. Music was On, so the toggle after Spanish
		// is chosen gives Off, shown as Música: No. English is then restored so that the later
		// message checks read English.
		game.Run("press HomeScreenUIManager.SetLanguage Klingon");
		Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
		game.Run("press HomeScreenUIManager.SetLanguage Spanish");
		game.Run("press HomeScreenUIManager.ToggleMusicButtonPressed");
		Assert.Equal("Música: No", Field(game.Run("show HomeScreenUIManager"), "musicText"));
		game.Run("press HomeScreenUIManager.HelpFAQButtonPressed");
		Assert.Contains("faqTitleText: Preguntas frecuentes", game.Run("show HelpFAQUIManager"));
		game.Run("press HomeScreenUIManager.SetLanguage English");

		game.Run("press HomeScreenUIManager.FeedbackButtonPressed");
		game.Run("set HomeScreenUIManager.feedbackEmailField nobody");
		game.Run("press HomeScreenUIManager.SendFeedbackButtonPressed");
		Assert.Contains("messageText: Please enter a valid email address", game.Run("show MessageScreenUIManager"));
		game.Run("set HomeScreenUIManager.feedbackEmailField a@b.c");
		game.Run("set HomeScreenUIManager.feedbackMessageField Nice");
		game.Run("press HomeScreenUIManager.SendFeedbackButtonPressed");
		game.Run("wait 1");
		Assert.Contains("messageText: Feedback sent, thank you!", game.Run("show MessageScreenUIManager"));

		game.Run("press HomeScreenUIManager.CreditsButtonPressed");
		// Cutting out the hidden form first means the match succeeds only when the credits panel
		// is listed without the hidden mark.
		Assert.Contains("creditsPanel,", game.Run("show HomeScreenUIManager").Replace("creditsPanel (hidden)", ""));
		Assert.Contains("Special:Forum", game.Run("press HomeScreenUIManager.ForumButtonPressed"));
		Assert.Contains("OpenURL: https://play.google.com/store/apps/details", game.Run("press HomeScreenUIManager.RateMyAppYesPressed"));
	}

	[Fact]
	public void GooglePlaySignOutAndInWithTheirMessages()
	{
		Game game = Home();
		// The account starts signed in, so sign-in only reports that. Sign-out sets
		// NoToGooglePlayLogin to 1, a second sign-out only reports, and sign-in clears the flag
		// back to 0.
		game.Run("press HomeScreenUIManager.GooglePlaySignInButtonPressed");
		Assert.Contains("messageText: You are already Signed In.", game.Run("show MessageScreenUIManager"));
		game.Run("press HomeScreenUIManager.GooglePlaySignOutButtonPressed");
		Assert.Contains("messageText: You have just Signed Out.", game.Run("show MessageScreenUIManager"));
		Assert.Equal(1, PlayerPrefs.GetInt("NoToGooglePlayLogin"));
		game.Run("press HomeScreenUIManager.GooglePlaySignOutButtonPressed");
		Assert.Contains("messageText: You are already Signed Out.", game.Run("show MessageScreenUIManager"));
		game.Run("press HomeScreenUIManager.GooglePlaySignInButtonPressed");
		Assert.Equal(0, PlayerPrefs.GetInt("NoToGooglePlayLogin"));
		Assert.Contains("ACHIEVEMENT_ID_FREE_LIVID", game.Run("press HomeScreenUIManager.AchievementsButtonPressed"));
	}

	[Fact]
	public void HelpOverlayBetaPanelAndQuitWithConfirmation()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.HelpButtonPressed");
		// Pressing the second help item's button shows its tip, and Back removes every help item
		// from the listing.
		Assert.Contains("HelpBoxItem#2", game.Run("show"));
		game.Run("press HelpBoxItem#2.HelpBoxButtonPressed");
		Assert.Contains("helpBoxText: Tip: buy card packs", game.Run("show HelpBoxUIManager"));
		game.Run("press HelpBoxUIManager.HelpBoxScreenBackButtonPressed");
		Assert.DoesNotContain("HelpBoxItem", game.Run("show"));

		game.Run("press SplashScreenUIManager.ShowBetaPanel true");
		game.Run("press SplashScreenUIManager.CloseBetaPanel");
		Assert.DoesNotContain("betaPanel", game.Run("show"));

		// No closes the confirmation and the game keeps running; only Yes ends it.
		game.Run("key Escape");
		Assert.Contains("QuitConfirmScreenUIManager [quitConfirmPanel]", game.Run("show"));
		game.Run("press QuitConfirmScreenUIManager.QuitNoButtonPressed");
		Assert.DoesNotContain("quitConfirmPanel", game.Run("show"));
		Assert.False(game.Ended);
		game.Run("key Escape");
		game.Run("press QuitConfirmScreenUIManager.QuitYesButtonPressed");
		Assert.True(game.Ended);
	}

	[Fact]
	public void QuestBattlesLevelUpAndTheScreenShowsTheNewStats()
	{
		Game game = Home();
		// Each round refills energy through the debug cheat so another battle can start, confirms
		// it and waits 40 seconds. The rounds repeat until the level-up layer shows or 15 rounds
		// have passed.
		game.Run("press MapManager.QuestNodeSelected 0");
		game.Run("wait 2");
		string shown = "";
		for (int i = 0; i < 15 && !shown.Contains("[levelUpLayer]"); i++)
		{
			game.Run("press HomeScreenUIManager.DebugRefillEnergyButtonPressed");
			game.Run("press BattleUIManager.ConfirmPressed");
			game.Run("wait 40");
			shown = game.Run("show LevelUpUIManager");
		}
		Assert.Equal("2", Field(shown, "levelText"));
		// The expected values come from GameManager's own level 2 formulas, not from literals.
		Assert.Equal(GM.GetMaxEnergy(2, 0).ToString(), Field(shown, "energyText"));
		Assert.Equal(GM.GetMaxDeckCapacity(2).ToString(), Field(shown, "capText"));
		game.Run("press LevelUpUIManager.ContinueButtonClicked");
		// Continue hides the layer, which stays in the listing marked hidden.
		Assert.Contains("LevelUpUIManager [levelUpLayer (hidden)]", game.Run("show LevelUpUIManager"));
	}

	[Fact]
	public void DebugCheatsGiveCurrenciesEnergyCardsAndReset()
	{
		Game game = Home();
		// These values are taken before the cheats so that what each cheat adds can be measured.
		int coins = GM.playerStats.currentCoins, gems = GM.playerStats.currentGems, cards = GM.currentCharacterDeck.Length;
		game.Run("press HomeScreenUIManager.DebugButtonPressed");
		game.Run("press HomeScreenUIManager.DebugGive50KCoinsButtonPressed");
		game.Run("press HomeScreenUIManager.DebugGive20GemsButtonPressed");
		game.Run("press HomeScreenUIManager.DebugGiveAllCardsButtonPressed");
		game.Run("wait 1");
		string hud = game.Run("show HUDUIManager");
		Assert.Equal((coins + 50000).ToString(), Field(hud, "coinsText"));
		Assert.Equal((gems + 100).ToString(), Field(hud, "gemText"));
		Assert.True(GM.currentCharacterDeck.Length > cards);

		// Quest energy is emptied directly so that the refill has something to restore.
		GM.playerStats.currentQuestEnergy = 0;
		game.Run("press HomeScreenUIManager.DebugRefillEnergyButtonPressed");
		Assert.Equal(GM.playerStats.maxQuestEnergy.ToString(), Field(game.Run("show HUDUIManager"), "questEnergyText"));

		game.Run("press HomeScreenUIManager.DebugResetAccount");
		game.Run("wait 1");
		Assert.Contains("FactionSelectionScreenUIManager [factionSelectionPanel]", game.Run("show"));
		// The reset also brings the coins back to their value before the cheats.
		Assert.Equal(coins.ToString(), Field(game.Run("show HUDUIManager"), "coinsText"));
		// The reset account takes the chosen faction's starting leader and deck.
		game.Run("press FactionSelectionScreenUIManager.FactionSelected Mischief");
		game.Run("wait 1");
		// Every card in the new deck must belong to the chosen faction.
		Assert.All(GM.currentCharacterDeck, c => Assert.Equal(FactionType.Mischief, c.faction));
	}
}
