using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Issue 13, J31, the creature journey: its quest nodes after a land is cleared, the
/// stolen-key banner, and a creature unlocked on the key screen.</summary>
public class JourneyJobsTests
{
	static GameManager GM { get { return SingletonPersistent<GameManager>.Instance; } }

	static string Field(string shown, string name)
	{
		return Regex.Match(shown, name + ": ([^|\n]*)").Groups[1].Value.Trim();
	}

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

	/// <summary>Plays the journey on from the map (its journey button, energy from the debug panel)
	/// until the quest is passed.</summary>
	static void WinQuestsUpTo(Game game, int quest)
	{
		for (int i = 0; i < 400 && GM.playerStats.currentQuest <= quest; i++)
		{
			BattleUIManager.BattleUIState state = Singleton<BattleUIManager>.Instance.GetUIState();
			if (GM.playerStats.currentQuestEnergy < 3) game.Run("press HomeScreenUIManager.DebugRefillEnergyButtonPressed");
			if (game.Run("show LevelUpUIManager").Contains("[levelUpLayer]")) game.Run("press LevelUpUIManager.ContinueButtonClicked");
			if (state == BattleUIManager.BattleUIState.ReadyToBattle || state == BattleUIManager.BattleUIState.BattlePaused) game.Run("press BattleUIManager.ConfirmPressed");
			else if (state == BattleUIManager.BattleUIState.Hidden) game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed");
			game.Run("wait 1");
		}
	}

	[Fact]
	public void AfterTheLandIsClearedTheJourneyButtonPlaysEachCreaturesQuest()
	{
		Game game = TestGame.NewPlayer();
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		TestGame.StrongFormation(game);
		game.Run("press HomeScreenUIManager.PathButtonPressed");
		game.Run("wait 2");
		WinQuestsUpTo(game, 7);
		game.Run("wait 8");
		game.Run("press PVPCreatureScreenUIManager.GoToLandClearPanelButtonPressed");
		game.Run("wait 1");
		game.Run("press PVPCreatureScreenUIManager.LandClearNextButtonPressed");
		// Next turns the creature scroll to the next creature.
		Assert.Equal(1, Singleton<PVPCreatureScreenUIManager>.Instance.creatureScroll.GetComponent<ScrollRectSnap>().TargetIndex);

		// The cleared creature is still the one chosen: its journey opens its first quest again.
		game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed");
		game.Run("wait 2");
		Assert.Equal(BattleUIManager.BattleUIState.ReadyToBattle, Singleton<BattleUIManager>.Instance.GetUIState());
		Assert.Equal(0, Singleton<BattleManager>.Instance.myCurrentQuest.QuestID);
		game.Run("press BattleUIManager.BattleBackButtonPressed");
		game.Run("wait 2");
		// The next creature, chosen as a swipe does: its journey opens the new land's first quest.
		game.Run("press PVPCreatureScreenUIManager.ShowPVPCreatureSelect true 1");
		Assert.Equal("Clock Dragon", Field(game.Run("show PVPCreatureScreenUIManager"), "currentCreatureNameText"));
		game.Run("press PVPCreatureScreenUIManager.JourneyButtonPressed");
		game.Run("wait 2");
		Assert.Equal(BattleUIManager.BattleUIState.ReadyToBattle, Singleton<BattleUIManager>.Instance.GetUIState());
		Assert.Equal(8, Singleton<BattleManager>.Instance.myCurrentQuest.QuestID);
	}

	[Fact]
	public void AKeyWonFromAnAbsentPlayerIsToldOnTheKeyScreenAtItsNextLogin()
	{
		// Player A holds a key of the first creature.
		string dir = TestGame.NewDataDir();
		Game a = TestGame.NewPlayer(dir);
		for (int i = 0; i < 10 && !GM.playerStats.creaturePieces.Any(p => p < 5); i++)
		{
			a.Run("press HomeScreenUIManager.DebugGive5CreatureKeys");
			a.Run("wait 1");
		}
		string victim = GM.playerStats.playerName;
		a.Run("quit");

		// Player B, on another device, wins that key from A.
		Move(dir, Path.Combine(dir, "A"));
		Game b = TestGame.NewPlayer(dir);
		b.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		TestGame.StrongFormation(b);
		Rescue(b);
		Assert.Equal(victim, GM.currentPVPOpponents.Single().username);
		for (int i = 0; i < 3 && GM.playerStats.creaturePieces.Count == 0; i++)
		{
			b.Run("press PVPPlayerEntryItem#1.OnPlayerCreatureBattleClicked");
			b.Run("wait 30");
			b.Run("press BattleUIManager.ConfirmPressed");
			b.Run("wait 3");
		}
		// The won key counted once (the client adds it itself when the battle ends).
		int stolen = GM.playerStats.creaturePieces.Single();
		string thief = GM.playerStats.playerName;
		b.Run("quit");

		// A starts again: the Home badge, then the banner on the key screen, gone after its 8 s.
		Move(Path.Combine(dir, "A"), dir);
		Game back = TestGame.Start(dir);
		back.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		Assert.Equal("1", Field(back.Run("show HomeScreenUIManager"), "journeyNotificationText"));
		Rescue(back);
		string numeral = GM.ConvertNumberToRomanNumeral(stolen % 5 + 1);
		Assert.Equal(thief + " stole the key of Moss Giant " + numeral, Field(back.Run("show PVPCreatureScreenUIManager"), "keyStealersText"));
		back.Run("wait 9");
		Assert.DoesNotContain("keyStealersText", back.Run("show PVPCreatureScreenUIManager"));
	}

	[Fact]
	public void ACreatureUnlockedIsShownOnTheKeyScreenAndContinueShowsItsUnlockScreen()
	{
		Game game = TestGame.Returning();
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		for (int i = 0; i < 20 && GM.newCreatureUnlocked == null; i++)
		{
			game.Run("press HomeScreenUIManager.DebugGive5CreatureKeys");
			game.Run("wait 1");
		}
		string name = GM.newCreatureUnlocked.cardName;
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
		game.Run("press CreatureUnlockUIManager.CreatureUnlockBackButtonPressed");
		game.Run("wait 2");
		Assert.Contains("journeyPanel,", game.Run("show PVPCreatureScreenUIManager"));
	}
}
