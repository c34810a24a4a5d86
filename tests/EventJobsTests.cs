/*
 * Checks the event ranking screen, PvP energy refill, past event results, the creature key duel,
 * the global leaderboard and the news by sending text commands to the game and reading the shown
 * screens. Home takes a returning player past the daily reward, then creates rival accounts and
 * their event scores through the debug panel; the ranking tests count eight rivals after it.
 * Fields collects every value of a named field from the show output, in order, where Field reads
 * one. Battles are given thirty seconds to finish before their result is confirmed.
 */
using static TestGame;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The event screen (ranking, tiers, fights, PvP energy refill, leaderboard tab,
/// past results), the creature journey's key duel, the global leaderboard and the news.</summary>
public class EventJobsTests
{
	/// <summary>A returning player on Home, with the rival accounts and their event scores made
	/// through the debug panel.</summary>
	static Game Home(Game game = null)
	{
		// A game passed in, such as a new player kept in a data directory, is used in place of a
		// returning player.
		game = game ?? TestGame.Returning();
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		game.Run("wait 2");
		game.Run("press HomeScreenUIManager.DebugCreateTestAccounts");
		game.Run("wait 1");
		game.Run("press HomeScreenUIManager.DebugCreateFakeScores");
		game.Run("wait 1");
		return game;
	}

	static string[] Fields(string shown, string name)
	{
		// Each match takes the text after "name: " up to the next | or line end, trimmed, so a
		// field is read from every line it appears on.
		return Regex.Matches(shown, name + ": ([^|\n]*)").Select(m => m.Groups[1].Value.Trim()).ToArray();
	}

	/// <summary>Fights the first listed rival from the event screen and comes back to it.</summary>
	static string EventFight(Game game)
	{
		game.Run("press PVPPlayerEntryItem#1.OnPlayerEventBattleClicked");
		game.Run("wait 30");
		// The battle screen is captured before Confirm while it still shows the result and its
		// points total; the three-second wait after Confirm brings the event screen back.
		string battle = game.Run("show BattleUIManager");
		game.Run("press BattleUIManager.ConfirmPressed");
		game.Run("wait 3");
		return battle;
	}

	[Fact]
	public void EventScreenShowsTiersFirstPlaceAndRivalsAndAFightAddsItsPoints()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.RankingButtonPressed");
		game.Run("wait 3");
		string screen = game.Run("show");
		Assert.Equal(new[] { "Top 10%", "Top 25%", "Top 50%", "Top 100%" }, Fields(screen, "percentText"));
		Assert.Equal(8, Fields(screen, "myPlayerName").Count(n => n.StartsWith("Test Rival")));
		// First place is the best score among the rivals listed (they are all the ranked players).
		int best = Fields(screen, "scoreText").Select(int.Parse).Max();
		Assert.Matches("^Test Rival \\d+: " + best + "$", Field(screen, "highScoreText"));
		// No fight yet, so the player's score is 0.
		Assert.Equal("0", Field(screen, "playerScoreText"));

		string battle = EventFight(game);
		// After one fight the player's event score equals the battle's points total.
		Assert.Equal(Field(battle, "pointsTotal"), Field(game.Run("show EventScreenUIManager"), "playerScoreText"));

		// With 24 rivals tier 1 holds ranks 1-2: first place is the server's first, above tier 1's
		// lowest entry.
		game.Run("press EventScreenUIManager.EventScreenBackButtonPressed");
		game.Run("press HomeScreenUIManager.DebugCreateTestAccounts");
		game.Run("press HomeScreenUIManager.DebugCreateTestAccounts");
		game.Run("wait 1");
		// The fake scores are made again so that the new rivals have scores too.
		game.Run("press HomeScreenUIManager.DebugCreateFakeScores");
		game.Run("wait 1");
		game.Run("press HomeScreenUIManager.RankingButtonPressed");
		game.Run("wait 3");
		game.Run("press EventScreenUIManager.LeaderboardButtonPressed");
		string tab = game.Run("show EventScreenUIManager");
		// The first tier row is rank 2, tier 1's lowest rank, and its score is below first
		// place's.
		Assert.Equal("2", Fields(tab, "rankText")[0]);
		Assert.True(int.Parse(Field(tab, "highScoreText").Split(": ")[1]) > int.Parse(Fields(tab, "scoreText")[0]));
	}

	[Fact]
	public void EventLeaderboardTabShowsEachTiersEntryFromTheServer()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.RankingButtonPressed");
		game.Run("wait 3");
		// Tier entries appear only once the leaderboard tab is opened.
		Assert.DoesNotContain("playerNameText", game.Run("show"));
		game.Run("press EventScreenUIManager.LeaderboardButtonPressed");
		string tab = game.Run("show EventScreenUIManager");
		Assert.Equal(4, Fields(tab, "rankText").Length);
		Assert.Equal("1", Fields(tab, "rankText")[0]);
		// With eight rivals, rank 1 heads the four tier rows, so the first row's name and score
		// must equal the first-place text; each tier's points text equals its row's score.
		Assert.Equal(Field(tab, "highScoreText"), Fields(tab, "playerNameText")[0] + ": " + Fields(tab, "scoreText")[0]);
		Assert.Equal(Fields(tab, "pointsTillNextTierText"), Fields(tab, "scoreText").Take(4));
	}

	[Fact]
	public void OutOfPvPEnergyOpensTheRefillAndARefillResumesTheFight()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.RankingButtonPressed");
		game.Run("wait 3");
		// Five fights use up the PvP energy, so the sixth opens the refill screen instead of a
		// battle.
		for (int i = 0; i < 5; i++) EventFight(game);
		game.Run("press PVPPlayerEntryItem#1.OnPlayerEventBattleClicked");
		game.Run("wait 1");
		Assert.Contains("EnergyRefillUIManager [energyRefillPanel", game.Run("show"));
		game.Run("press EnergyRefillUIManager.ToggleSpendConfirmPanel 0");
		string refill = game.Run("press EnergyRefillUIManager.ConfirmYesButtonPressed") + game.Run("wait 3");
		// After paying, the logged move from EventRanking to PVPBattle shows that the blocked
		// fight went on.
		Assert.Contains("EventRanking to PVPBattle", refill);
		Assert.Equal("50", Field(game.Run("show HUDUIManager"), "gemText"));
	}

	[Fact]
	public void PastEventResultsAreShownAtTheNextLogin()
	{
		string dir = TestGame.NewDataDir();
		Game game = Home(TestGame.NewPlayer(dir));
		TestGame.StrongFormation(game);
		game.Run("press HomeScreenUIManager.RankingButtonPressed");
		game.Run("wait 3");
		string score = "0";
		// Fights repeat, up to five times, until one scores, so the results later have a non-zero
		// score.
		for (int i = 0; i < 5 && score == "0"; i++)
		{
			EventFight(game);
			score = Field(game.Run("show EventScreenUIManager"), "playerScoreText");
		}
		game.Run("press EventScreenUIManager.EventScreenBackButtonPressed");
		// A day passes (in minute-long frames), which closes the day's event on the server.
		float step = Runtime.FrameStep;
		Runtime.FrameStep = 60f;
		game.Run("wait 90000");
		// FrameStep is shared, so it is set back to keep later runs at their usual pace.
		Runtime.FrameStep = step;
		game.Run("quit");

		game = TestGame.Start(dir);
		// The results screen opens on its own at the next start; it shows the score earned and the
		// daily event type.
		string results = game.Run("show EventResultsScreenUIManager");
		Assert.Contains("[eventResultsPanel]", results);
		Assert.Contains("pointsTillNextTierText: " + score, results);
		Assert.Equal("Daily", Field(results, "eventTypeText"));
	}

	[Fact]
	public void KeyDuelIsFoughtForTheChosenKeyAndAWonKeyIsStored()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.PathButtonPressed");
		game.Run("wait 2");
		game.Run("press PVPCreatureScreenUIManager.RescueButtonPressed");
		game.Run("wait 3");
		GameManager gm = GameManager.Instance;
		// One player entry is shown for each opponent the server sent.
		Assert.Equal(gm.currentPVPOpponents.Length, Fields(game.Run("show"), "myPlayerName").Length);
		// The last of creature 0's keys that the first rival holds.
		int piece = gm.currentPVPOpponents[0].availableCreaturePieces.Max(p => p.creaturePieceID);
		// Key buttons are numbered from 1, so piece id p is button p + 1.
		game.Run("press PVPCreatureKey#" + (piece + 1) + ".KeyPressed");
		game.Run("wait 2");
		// The rivals are listed again for the chosen key; fight one who holds it.
		int rival = System.Array.FindIndex(gm.currentPVPOpponents, o => o.availableCreaturePieces.Any(p => p.creaturePieceID == piece));
		string fight = game.Run("press PVPPlayerEntryItem#" + (rival + 1) + ".OnPlayerCreatureBattleClicked") + game.Run("wait 30");
		// The log names the battle type and the key fought for.
		Assert.Contains("Starting battle... PVPCreatureBattle," + piece, fight);
		// Any status but Defeat counts as a win; the key must be held afterwards exactly when it
		// was won.
		bool won = Field(game.Run("show BattleUIManager"), "battleStatusText") != "Defeat";
		game.Run("press BattleUIManager.ConfirmPressed");
		game.Run("wait 3");
		Assert.Equal(won, gm.playerStats.creaturePieces.Contains(piece));
	}

	[Fact]
	public void GlobalLeaderboardListsTheServersPlayersByLevel()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.LeaderboardButtonPressed");
		game.Run("wait 2");
		string board = game.Run("show LeaderboardUIManager");
		string[] names = Fields(board, "playerNameText");
		// Eight rivals plus the player make nine rows, ranked 1 to 9, with levels never rising
		// down the list.
		Assert.Equal(9, names.Length);
		Assert.Equal(8, names.Count(n => n.StartsWith("Test Rival")));
		Assert.Contains(GameManager.Instance.playerStats.playerName, names);
		Assert.Equal(Enumerable.Range(1, 9).Select(i => i.ToString()), Fields(board, "rankText"));
		int[] levels = Fields(board, "scoreText").Select(int.Parse).ToArray();
		Assert.Equal(levels.OrderByDescending(l => l), levels);
		// Leaving it closes it.
		game.Run("press UIManager.ReturnToPreviousUIState");
		game.Run("wait 1");
		Assert.Contains("leaderboardPanel (hidden)", game.Run("show LeaderboardUIManager"));
	}

	[Fact]
	public void NewsListsTheServersMessagesAndOpensOne()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.NewsButtonPressed");
		game.Run("wait 2");
		string news = game.Run("show NewsScreenManager");
		Assert.Equal(new[] { "Welcome", "Weekly event", "New creature" }, Fields(news, "messageTitleText"));
		Assert.Equal("Welcome", Field(news, "messageTitle"));
		// The messages keep the server's order, and the first one is open by default; tapping the
		// third shows its body.
		game.Run("press MessageEntryItem#3.MessagePressed");
		Assert.Equal("Collect all five keys to free the Tide Beast.", Field(game.Run("show NewsScreenManager"), "messageBody"));
	}
}
