using static TestGame;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using State = BattleUIManager.BattleUIState;

/// <summary>The journey map, quest battles and their rewards, energy
/// refills, the daily reward, a creature unlocked and the debug fake PVP battle, run as a player
/// would.</summary>
public class QuestJobsTests
{
	static GameManager GM { get { return SingletonPersistent<GameManager>.Instance; } }
	static Player Stats { get { return GM.playerStats; } }
	static State Battle { get { return Singleton<BattleUIManager>.Instance.GetUIState(); } }
	static bool Refill { get { return Singleton<UIManager>.Instance.GetCurrentUIState() == UIStateType.EnergyRefill; } }

	static string Hud(Game game, string name)
	{
		return Field(game.Run("show HUDUIManager"), name);
	}

	/// <summary>Taps OK on each card of an opened pack; the names shown.</summary>
	static List<string> TakeCards(Game game)
	{
		List<string> shown = new List<string>();
		for (string screen; (screen = game.Run("wait 5") + game.Run("show UpgradeResultsScreenUIManager")).Contains("[resultsPanel]");)
		{
			shown.Add(Field(screen, "cardNameText"));
			game.Run("press UpgradeResultsScreenUIManager.ResultsOKButtonPressed");
		}
		return shown;
	}

	/// <summary>A new player who took the daily reward and opened the journey map.</summary>
	static Game Map()
	{
		Game game = TestGame.NewPlayer();
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		TakeCards(game);
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		game.Run("press HomeScreenUIManager.PathButtonPressed");
		game.Run("wait 2");
		return game;
	}

	/// <summary>Plays on until done: confirm at the ready screen and at each pause, the level-up
	/// screen closed, after a lost fight the current quest taken up again from the journey map, and
	/// with refill the debug panel's energy refill before each fight; what was printed and shown.</summary>
	static string Play(Game game, System.Func<bool> done, bool refill)
	{
		StringBuilder log = new StringBuilder();
		for (int i = 0; i < 300 && !done(); i++)
		{
			if (refill && Stats.currentQuestEnergy < GM.quests[Stats.currentQuest].QuestEnergyCost)
			{
				log.Append(game.Run("press HomeScreenUIManager.DebugRefillEnergyButtonPressed") + game.Run("wait 1"));
			}
			if (game.Run("show LevelUpUIManager").Contains("[levelUpLayer]"))
			{
				log.Append(game.Run("press LevelUpUIManager.ContinueButtonClicked"));
			}
			if (Battle == State.ReadyToBattle || Battle == State.BattlePaused)
			{
				log.Append(game.Run("press BattleUIManager.ConfirmPressed"));
			}
			else if (Battle == State.Hidden && Singleton<UIManager>.Instance.GetCurrentUIState() == UIStateType.QuestPath)
			{
				log.Append(game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed"));
			}
			log.Append(game.Run("wait 1") + game.Run("show"));
		}
		return log.ToString();
	}

	/// <summary>A new player on the journey map at the first quest's ready screen, with the
	/// strongest cards the debug panel gives placed in the front row, within the cost cap.</summary>
	static Game Strong()
	{
		Game game = Map();
		game.Run("press MapUIManager.BackButtonPressed");
		TestGame.StrongFormation(game);
		game.Run("press HomeScreenUIManager.PathButtonPressed");
		game.Run("wait 2");
		game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed");
		game.Run("wait 2");
		return game;
	}

	/// <summary>Wins the quest and plays on to the next quest's ready screen (or the map).</summary>
	static string WinQuest(Game game, int quest, bool refill = true)
	{
		return Play(game, () => Stats.currentQuest > quest, refill) + Play(game, () => Battle == State.ReadyToBattle || Battle == State.Hidden, refill);
	}

	[Fact]
	public void TheJourneyMapShowsTheCreaturesAndRefusesALockedQuest()
	{
		Game game = Map();
		string map = game.Run("show PVPCreatureScreenUIManager");
		Assert.Equal(new[] { "Moss Giant", "Clock Dragon", "Tide Beast" }, Regex.Matches(map, "  creatureNameText: (.*)").Select(m => m.Groups[1].Value.Trim()));
		Assert.Contains("journeyPanel,", map);

		// The fourth dot of the first land is quest 3, past the current quest 0.
		game.Run("press JourneyMapDot#4.MapDotPressed");
		game.Run("wait 0.5");
		Assert.Equal("This quest is locked.", Field(game.Run("show MessageScreenUIManager"), "messageText"));

		game.Run("press JourneyLocatorController.OnPress");
		game.Run("wait 2");
		Assert.Equal(State.ReadyToBattle, Battle);
		Assert.Equal(0, Singleton<BattleManager>.Instance.myCurrentQuest.QuestID);

		// Past the last quest, the creature screen and its journey button still open.
		game.Run("press BattleUIManager.BattleBackButtonPressed");
		game.Run("press MapUIManager.BackButtonPressed");
		Stats.currentQuest = GM.quests.Length;
		string log = game.Run("press HomeScreenUIManager.PathButtonPressed") + game.Run("wait 2");
		Assert.Contains("journeyPanel,", game.Run("show PVPCreatureScreenUIManager"));
		log += game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed") + game.Run("wait 2");
		Assert.DoesNotContain("Exception", log);
		Assert.Contains("QuestPath to Quest", log);
	}

	[Fact]
	public void AQuestBattleIsWonWithTheCoinsAndXPTheServerCounted()
	{
		Game game = Map();
		game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed");
		game.Run("wait 2");
		int coins = Stats.currentCoins;
		string log = WinQuest(game, 0, false);

		// Quest 0: three cards, each kill costs its 2 energy and pays 2 XP and 2 x 5..8 coins; the
		// win pays 10 x 2 x 3 more.
		Assert.Contains("QUEST COMPLETED: 0", log);
		Assert.Contains("rewardText: +60 candies!", log);
		Assert.Equal(9, Stats.currentQuestEnergy);
		Assert.Equal(6, Stats.currentExperience);
		Assert.InRange(Stats.currentCoins - coins, 60 + 3 * 10, 60 + 3 * 16);
		Assert.Equal(Stats.currentCoins.ToString(), Hud(game, "coinsText"));
		Assert.Equal("9", Hud(game, "questEnergyText"));
		Assert.Equal(1, Singleton<BattleManager>.Instance.myCurrentQuest.QuestID);
	}

	[Fact]
	public void QuestsLeadOnToTheLandsLastWhoseClearingPaysTheJourneyRewardAndOpensTheNextCreaturesJourney()
	{
		Game game = Strong();
		string log = "";
		for (int quest = 0; quest < 8; quest++)
		{
			log = WinQuest(game, quest);
			Assert.Contains("QUEST COMPLETED: " + quest, log);
			Assert.Equal(quest == 7 ? State.Hidden : State.ReadyToBattle, Battle);
		}
		Assert.Contains("Land Completed!!", log);
		game.Run("wait 5");
		int gems = Stats.currentGems;
		game.Run("press PVPCreatureScreenUIManager.GoToLandClearPanelButtonPressed");
		game.Run("wait 1");
		string panel = game.Run("show PVPCreatureScreenUIManager");
		Assert.Contains("landClearPanel,", panel);
		Assert.Equal("25 Fishheads", Field(panel, "fishHeadWonText"));
		Assert.Equal((gems + 25).ToString(), Hud(game, "gemText"));

		// Next turns the creature scroll to the next creature, while the cleared one stays
		// chosen: its journey opens its first quest again.
		game.Run("press PVPCreatureScreenUIManager.LandClearNextButtonPressed");
		Assert.Equal(1, Singleton<PVPCreatureScreenUIManager>.Instance.creatureScroll.GetComponent<ScrollRectSnap>().TargetIndex);
		game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed");
		game.Run("wait 2");
		Assert.Equal(State.ReadyToBattle, Battle);
		Assert.Equal(0, Singleton<BattleManager>.Instance.myCurrentQuest.QuestID);
		game.Run("press BattleUIManager.BattleBackButtonPressed");
		game.Run("wait 2");
		// The next creature, chosen as a swipe does: its journey opens the new land's first quest.
		game.Run("press PVPCreatureScreenUIManager.ShowPVPCreatureSelect true 1");
		Assert.Equal("Clock Dragon", Field(game.Run("show PVPCreatureScreenUIManager"), "currentCreatureNameText"));
		game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed");
		game.Run("wait 2");
		Assert.Equal(State.ReadyToBattle, Battle);
		Assert.Equal(8, Singleton<BattleManager>.Instance.myCurrentQuest.QuestID);
	}

	[Fact]
	public void EnergyRefillIsRefusedWhenGemsAreShortThenFillsForGemsAndAPotionRefillsInBattle()
	{
		Game game = Map();
		game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed");
		Play(game, () => Refill, false);
		Assert.Contains("timeCounterMinutesText", game.Run("show EnergyRefillUIManager"));

		// Four refills cost 300 of the 150 gems: the popup offers the missing ones.
		game.Run("press EnergyRefillUIManager.ToggleSpendConfirmPanel 1");
		game.Run("press EnergyRefillUIManager.ConfirmYesButtonPressed");
		Assert.Contains("[notEnoughCurrencyPopupPanel]", game.Run("show NotEnoughCurrencyPopupManager"));
		Assert.Equal("150", Hud(game, "gemText"));

		game.Run("press EnergyRefillUIManager.ToggleSpendConfirmPanel");
		game.Run("press EnergyRefillUIManager.ToggleSpendConfirmPanel 0");
		game.Run("press EnergyRefillUIManager.ConfirmYesButtonPressed");
		game.Run("wait 1");
		Assert.Equal("50", Hud(game, "gemText"));
		Assert.Equal(Stats.maxQuestEnergy, Stats.currentQuestEnergy);
		Assert.Contains(Battle, new[] { State.ReadyToBattle, State.BattlePaused });

		// Four refills: one now and three potions, drunk from the battle's prompt.
		for (int i = 0; i < 3; i++) game.Run("press HomeScreenUIManager.DebugGive20GemsButtonPressed");
		Play(game, () => Refill, false);
		game.Run("press EnergyRefillUIManager.ToggleSpendConfirmPanel 1");
		game.Run("press EnergyRefillUIManager.ConfirmYesButtonPressed");
		game.Run("wait 1");
		Assert.Equal("50", Hud(game, "gemText"));
		Assert.Equal(3, Stats.extraEnergyRefills);
		// Short of energy at a pause the battle offers a potion (at a fight's start the refill
		// screen comes instead, where the debug panel refills): the land's first quests are
		// fought again from the map until it is offered.
		System.Func<bool> prompt = () => game.Run("show BattleUIManager").Contains("questRefillEnergyPromptPanel,");
		for (int i = 0; i < 10 && !prompt(); i++)
		{
			if (Refill)
			{
				game.Run("press HomeScreenUIManager.DebugRefillEnergyButtonPressed");
				game.Run("wait 1");
				game.Run("press EnergyRefillUIManager.BackButtonPressed");
			}
			else
			{
				game.Run("press BattleUIManager.BattleBackButtonPressed");
			}
			game.Run("wait 1");
			game.Run("press JourneyMapDot#1.MapDotPressed");
			game.Run("wait 2");
			Play(game, () => prompt() || Refill || Singleton<BattleManager>.Instance.myCurrentQuest.QuestID > 3, false);
		}
		Assert.True(prompt());
		game.Run("press BattleUIManager.EnergyRefillButtonPressed");
		game.Run("wait 1");
		Assert.Equal(2, Stats.extraEnergyRefills);
		Assert.Equal(Stats.maxQuestEnergy, Stats.currentQuestEnergy);
		Assert.Equal("50", Hud(game, "gemText"));
	}

	[Fact]
	public void TheDailyRewardsCardsLandInTheDeckOncePerDay()
	{
		string dir = TestGame.NewDataDir();
		Game game = TestGame.NewPlayer(dir);
		Assert.Equal("Today's bonus", Field(game.Run("show DailyRewardUIManager"), "headerText"));
		int deck = GM.currentCharacterDeck.Length;
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		List<string> cards = TakeCards(game);
		Assert.NotEmpty(cards);
		Assert.Equal(deck + cards.Count, GM.currentCharacterDeck.Length);
		Assert.Equal("Tomorrow's bonus", Field(game.Run("show DailyRewardUIManager"), "headerText"));
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		Assert.Contains("HomeScreenUIManager [homePanel", game.Run("show"));
		game.Run("quit");

		// Back the same day: straight home, no second reward.
		game = TestGame.Start(dir);
		string shown = game.Run("show");
		Assert.DoesNotContain("DailyRewardUIManager [rewardPanel", shown);
		Assert.Contains("HomeScreenUIManager [homePanel", shown);
		Assert.Equal(1, Stats.dailyRewardCountInSet);
	}

	[Fact]
	public void TheFakePVPBattleIsPlayedOutOnTheClientToAResult()
	{
		Game game = Map();
		string log = game.Run("press QuestNodeController.LoadBattleGenerator") + game.Run("wait 60");
		Assert.DoesNotContain("Starting battle", log);
		string battle = game.Run("show BattleUIManager");
		Singleton<BattleManager>.Instance.UpdateCardCount();
		bool won = Singleton<BattleManager>.Instance.opponentCardCount == 0;
		Assert.Equal(won ? "Victory" : "Defeat", Field(battle, "battleStatusText"));
		Assert.Contains(won ? "PVPWinPanel," : "PVPLosePanel,", battle);
	}
}
