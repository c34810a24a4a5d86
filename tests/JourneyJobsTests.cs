using static TestGame;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The creature journey: the stolen-key banner, and a creature unlocked
/// on the key screen (its quest nodes after a land is cleared are in QuestJobsTests).</summary>
public class JourneyJobsTests
{
	static GameManager GM { get { return SingletonPersistent<GameManager>.Instance; } }

	static void Rescue(Game game)
	{
		game.Run("press HomeScreenUIManager.PathButtonPressed");
		game.Run("wait 2");
		game.Run("press PVPCreatureScreenUIManager.RescueButtonPressed");
		game.Run("wait 3");
	}

	static void Move(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string f in new[] { "PlayerPrefs.json", "device-id.txt" }) File.Move(Path.Combine(from, f), Path.Combine(to, f), true);
	}

	[Fact]
	public void AKeyWonFromAnAbsentPlayerIsToldOnTheKeyScreenAtItsNextLogin()
	{
		// Player A holds a key of the first creature twice.
		string dir = TestGame.NewDataDir();
		Game a = TestGame.NewPlayer(dir);
		for (int i = 0; i < 20 && !GM.playerStats.creaturePieces.Where(p => p < 5).GroupBy(p => p).Any(g => g.Count() > 1); i++)
		{
			a.Run("press HomeScreenUIManager.DebugGive5CreatureKeys");
			a.Run("wait 1");
		}
		int key = GM.playerStats.creaturePieces.Where(p => p < 5).GroupBy(p => p).First(g => g.Count() > 1).Key;
		string victim = GM.playerStats.playerName;
		a.Run("quit");

		// Player B, on another device, wins that key from A twice.
		Move(dir, Path.Combine(dir, "A"));
		Game b = TestGame.NewPlayer(dir);
		b.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		TestGame.StrongFormation(b);
		Rescue(b);
		Assert.Equal(victim, GM.currentPVPOpponents.Single().username);
		for (int i = 0; i < 6 && GM.playerStats.creaturePieces.Count < 2; i++)
		{
			b.Run("press HomeScreenUIManager.DebugRefillEnergyButtonPressed");
			b.Run("press PVPCreatureKey#" + (key + 1) + ".KeyPressed");
			b.Run("wait 2");
			b.Run("press PVPPlayerEntryItem#1.OnPlayerCreatureBattleClicked");
			b.Run("wait 30");
			b.Run("press BattleUIManager.ConfirmPressed");
			b.Run("wait 3");
		}
		// Each won key counted once (the client adds it itself when the battle ends).
		Assert.Equal(new[] { key, key }, GM.playerStats.creaturePieces);
		string thief = GM.playerStats.playerName;
		b.Run("quit");

		// A starts again: both thefts are told without a fault, the Home badge, then the banner on
		// the key screen, gone after its 8 s.
		Move(Path.Combine(dir, "A"), dir);
		StringWriter log = new StringWriter();
		Game back = Game.Start(dir, log, 7);
		Assert.DoesNotContain("Exception", log.ToString());
		back.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		Assert.Equal("1", Field(back.Run("show HomeScreenUIManager"), "journeyNotificationText"));
		Rescue(back);
		string numeral = GM.ConvertNumberToRomanNumeral(key % 5 + 1);
		Assert.Equal(thief + " stole the key of Moss Giant " + numeral, Field(back.Run("show PVPCreatureScreenUIManager"), "keyStealersText"));
		back.Run("wait 9");
		Assert.DoesNotContain("keyStealersText", back.Run("show PVPCreatureScreenUIManager"));
	}

	[Fact]
	public void ACreatureUnlockedJoinsTheDeckIsShownOnTheKeyScreenAndContinueShowsItsUnlockScreen()
	{
		Game game = TestGame.Returning();
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		for (int i = 0; i < 20 && GM.newCreatureUnlocked == null; i++)
		{
			game.Run("press HomeScreenUIManager.DebugGive5CreatureKeys");
			game.Run("wait 1");
		}
		Card creature = GM.newCreatureUnlocked;
		string name = creature.cardName;
		game.Run("press HomeScreenUIManager.PathButtonPressed");
		game.Run("wait 2");
		string screen = game.Run("show PVPCreatureScreenUIManager");
		Assert.Contains("creatureUnlockedPanel,", screen);
		Assert.Equal(name, Field(screen, "currentCreatureNameText"));
		Assert.Equal("Level 1", Field(screen, "currentCreatureLevelCageText"));

		game.Run("press PVPCreatureScreenUIManager.PVPCreatureUnlockedContinueButtonPressed");
		game.Run("wait 1");
		Assert.Equal(name, Field(game.Run("show CreatureUnlockUIManager"), "creatureName"));
		Assert.Null(GM.newCreatureUnlocked);
		Assert.Contains(GM.currentCreatureDeck, c => c.cardID == creature.cardID);
		game.Run("press CreatureUnlockUIManager.CreatureUnlockBackButtonPressed");
		game.Run("wait 2");
		Assert.Contains("journeyPanel,", game.Run("show PVPCreatureScreenUIManager"));
	}
}
