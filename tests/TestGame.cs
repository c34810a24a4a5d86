using System;
using System.IO;
using Xunit;

// The engine stand-in keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the host, as `dotnet run --project host` does, each time in a
/// fresh data folder.</summary>
static class TestGame
{
	static string template;

	/// <summary>Starts the game in that data folder, with its randomness seeded so that a test's
	/// battles and draws come out the same on every run.</summary>
	public static Game Start(string dir)
	{
		return Game.Start(dir, TextWriter.Null, 7);
	}

	public static string NewDataDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>A fresh install: the faction selection screen.</summary>
	public static Game NewInstall()
	{
		return TestGame.Start(NewDataDir());
	}

	/// <summary>A new player who went through faction selection and the tutorial as a guest.</summary>
	public static Game NewPlayer(string dir = null)
	{
		Game game = TestGame.Start(dir ?? NewDataDir());
		foreach (string line in new[] {
			"press FactionSelectionScreenUIManager.FactionSelected Mayhem", "wait 3",
			"press CutsceneManager.CutsceneBlockerPressed", "press CutsceneManager.CutsceneBlockerPressed",
			"press CutsceneManager.CutsceneBlockerPressed", "wait 8",
			"press CutsceneManager.CutsceneBlockerPressed",
			"set EnterNameUIManager.nameInputField Tester", "press EnterNameUIManager.ConfirmButtonSelected",
			"press CutsceneManager.CutsceneBlockerPressed", "press CutsceneManager.CutsceneBlockerPressed",
			"press CutsceneManager.ConnectAsGuest", "wait 5" })
		{
			game.Run(line);
		}
		return game;
	}

	/// <summary>A returning player: the account made once by NewPlayer, copied into a fresh data
	/// folder, and the game started again on it.</summary>
	public static Game Returning()
	{
		if (template == null)
		{
			string dir = NewDataDir();
			NewPlayer(dir).Run("quit");
			template = dir;
		}
		string copy = NewDataDir();
		foreach (string file in Directory.GetFiles(template))
		{
			File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
		}
		return TestGame.Start(copy);
	}

	/// <summary>From Home: the debug panel's cards, and the strongest of them within the cost cap
	/// placed in the front row and saved.</summary>
	public static void StrongFormation(Game game)
	{
		game.Run("press HomeScreenUIManager.DebugGiveAllCardsButtonPressed");
		game.Run("wait 2");
		game.Run("press HomeScreenUIManager.DeckBuilderButtonPressed");
		game.Run("wait 2");
		game.Run("press DeckBuilderUIManager.SortDeckBy Attack");
		for (int card = 1, slot = 1; card <= 12 && slot <= 5; card++)
		{
			game.Run("press DeckBuilderDeckCardItem#" + card + ".OnClick");
			game.Run("press DeckBuilderFormationSlotItem#" + slot + ".SlotPressed");
			if (Field(game.Run("show MessageScreenUIManager"), "messageText") == "") slot++;
			game.Run("press MessageScreenUIManager.MessagePanelPressed");
		}
		game.Run("press DeckBuilderUIManager.DeckBuilderBackButtonPressed");
		game.Run("press DeckBuilderUIManager.DeckSaveYesButtonPressed");
		game.Run("wait 2");
	}

	/// <summary>The text of a named field in what `show` printed.</summary>
	public static string Field(string shown, string name)
	{
		return System.Text.RegularExpressions.Regex.Match(shown, name + ": ([^|\n]*)").Groups[1].Value.Trim();
	}
}
