/*
 * Drives the game through its text commands, with press, wait and show sent through Game.Run, to
 * check the deck builder, creature waking, help and the guided deck builder, and the collection's
 * enhance, evolve and sell flows. Each test starts a player through TestGame and reads results
 * back in one of two ways: from the shown screen text, through Field and the helpers here, or
 * straight from GameManager.Instance. The DeckBuilder and AllCards helpers press a Home button and
 * then wait two seconds before the test goes on. Tests that check saving keep a data directory,
 * quit, and start the same player again from it.
 */
using static TestGame;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The deck builder, waking a creature, help and the guided deck builder, the
/// collection, enhance, evolve and sell, run as a player would. A new player's deck: five
/// characters (deck tiles Chaos Skull, Crash Knight, Smash Bunny, Rumble Hog, Blast Ronin; Blast
/// Ronin is collection slot #34) and a stack of ten Spark Mob, all in the formation (cost 12 of
/// 16). The debug panel's "all cards" adds one of every card and empties the formation.</summary>
public class DeckJobsTests
{
	/// <summary>
	/// Keeps only the formation slot lines of the full show output, trimmed and joined with
	/// newlines. The tests expect an empty slot to show as its bare name, so they match "#2\n" both
	/// to tell #2 from longer numbers and to see that the slot has no fields. The last line has no
	/// trailing newline.
	/// </summary>
	static string Slots(Game game)
	{
		return string.Join("\n", game.Run("show").Split('\n').Where(l => l.StartsWith("DeckBuilderFormationSlotItem#")).Select(l => l.Trim()));
	}

	/// <summary>
	/// Reads the message popup's text. The placement loop in the second test treats an empty result
	/// as no message having been raised.
	/// </summary>
	static string Message(Game game)
	{
		return Field(game.Run("show MessageScreenUIManager"), "messageText");
	}

	static Game AllCards(Game game)
	{
		game.Run("press HomeScreenUIManager.DebugGiveAllCardsButtonPressed");
		game.Run("wait 2");
		// Returns the same game so calls can be nested, as in DeckBuilder(AllCards(...)).
		return game;
	}

	static Game DeckBuilder(Game game)
	{
		game.Run("press HomeScreenUIManager.DeckBuilderButtonPressed");
		game.Run("wait 2");
		return game;
	}

	[Fact]
	public void FormationEditsAreSavedOnTheServerAndSortedByName()
	{
		// The directory is kept so the same player can be started again after quitting, which is
		// what shows the edits were saved.
		string dir = TestGame.NewDataDir();
		Game game = DeckBuilder(TestGame.NewPlayer(dir));
		game.Run("press DeckBuilderFormationSlotItem#2.SlotPressed");
		// Slot #2 held Crash Knight; once removed it is the second deck tile, as the assertion
		// checks.
		game.Run("press DeckBuilderUIManager.RemoveButtonPressed");
		game.Run("press DeckBuilderDeckCardItem#2.OnClick");
		Assert.Equal("Crash Knight", Field(game.Run("show DeckBuilderUIManager"), "cardDetailName"));
		// With a card's detail open, pressing an empty slot places the card there; after the
		// reload slot #7 must hold Crash Knight.
		game.Run("press DeckBuilderFormationSlotItem#7.SlotPressed");
		game.Run("press DeckBuilderFormationSlotItem#8.SlotPressed");
		// Slot #8 is the Spark Mob stack; two minus presses take it from 10 copies to 8, which the
		// reload shows as myStackCardQuantityText: 8.
		game.Run("press DeckBuilderUIManager.StackCardMinusButtonPressed");
		game.Run("press DeckBuilderUIManager.StackCardMinusButtonPressed");
		game.Run("press DeckBuilderUIManager.CardDetailBackButtonPressed");
		// The two copies taken up on the stack's detail go back when another deck card is chosen.
		game.Run("press DeckBuilderUIManager.StacksTabPressed");
		game.Run("press DeckBuilderDeckCardItem#1.OnClick");
		game.Run("press DeckBuilderUIManager.CharactersTabPressed");
		game.Run("press DeckBuilderDeckCardItem#1.OnClick");
		game.Run("press DeckBuilderUIManager.StacksTabPressed");
		// The stack tab's first tile holds the two copies taken off: ten minus the eight left in
		// slot #8.
		Assert.Contains("DeckBuilderDeckCardItem#1: myStackCardQuantityText: 2", game.Run("show"));
		game.Run("press DeckBuilderUIManager.CardDetailBackButtonPressed");
		game.Run("press DeckBuilderUIManager.DeckBuilderBackButtonPressed");
		// Leaving with unsaved edits opens the save prompt; only the DeckBuilderUIManager line is
		// searched, so a panel of another screen can't match.
		Assert.Contains("deckSavePanel", game.Run("show").Split('\n').First(l => l.StartsWith("DeckBuilderUIManager")));
		game.Run("press DeckBuilderUIManager.DeckSaveYesButtonPressed");
		// The wait lets the save finish before quit; without it the reload below could show the
		// old formation.
		game.Run("wait 2");
		game.Run("quit");

		game = DeckBuilder(TestGame.Start(dir));
		string slots = Slots(game);
		Assert.Contains("DeckBuilderFormationSlotItem#2\n", slots);
		Assert.Contains("DeckBuilderFormationSlotItem#7: myNameText: Crash Knight", slots);
		Assert.Contains("DeckBuilderFormationSlotItem#8: myNameText: Spark Mob | myAttackText: 216 | myDefenseText: 112 | myStackCardQuantityText: 8", slots);

		game.Run("press DeckBuilderUIManager.ShowSortPanel true");
		// Sorting by card name orders the five characters as Blast Ronin, Chaos Skull, Crash
		// Knight, Rumble Hog, Smash Bunny, so tile #1 is Blast Ronin and tile #5 is Smash Bunny.
		game.Run("press DeckBuilderUIManager.SortDeckBy Card");
		game.Run("press DeckBuilderDeckCardItem#1.OnClick");
		Assert.Equal("Blast Ronin", Field(game.Run("show DeckBuilderUIManager"), "cardDetailName"));
		game.Run("press DeckBuilderDeckCardItem#5.OnClick");
		Assert.Equal("Smash Bunny", Field(game.Run("show DeckBuilderUIManager"), "cardDetailName"));
	}

	[Fact]
	public void PlacementsThatBreakTheRulesAreRefusedAndDiscardKeepsTheSavedFormation()
	{
		Game game = DeckBuilder(TestGame.NewPlayer());
		game.Run("press DeckBuilderDeckCardItem#1.OnClick");
		// Tile #1 is Chaos Skull; slot #6 refuses it and the popup gives the reason.
		game.Run("press DeckBuilderFormationSlotItem#6.SlotPressed");
		Assert.Equal("That card cannot be placed there.", Message(game));
		game.Run("press DeckBuilderUIManager.CardDetailBackButtonPressed");
		game.Run("press DeckBuilderFormationSlotItem#2.SlotPressed");
		game.Run("press DeckBuilderUIManager.RemoveButtonPressed");
		game.Run("press DeckBuilderDeckCardItem#2.OnClick");
		// Crash Knight, taken out of slot #2, can't replace the Spark Mob stack in slot #8, and
		// the slot keeps Spark Mob.
		game.Run("press DeckBuilderFormationSlotItem#8.SlotPressed");
		Assert.Equal("A soul card cannot be replaced.", Message(game));
		Assert.Contains("DeckBuilderFormationSlotItem#8: myNameText: Spark Mob", Slots(game));
		// The same card, still selected, goes into empty slot #6.
		game.Run("press DeckBuilderFormationSlotItem#6.SlotPressed");
		Assert.Contains("DeckBuilderFormationSlotItem#6: myNameText: Crash Knight", Slots(game));
		game.Run("press DeckBuilderUIManager.DeckBuilderBackButtonPressed");
		// No throws the edits away, so on reopening Crash Knight is back in slot #2 and slot #6 is
		// empty.
		game.Run("press DeckBuilderUIManager.DeckSaveNoButtonPressed");
		// The newline is appended because slot #6 could be the last line, which Slots ends without
		// one.
		string slots = Slots(DeckBuilder(game)) + "\n";
		Assert.Contains("DeckBuilderFormationSlotItem#2: myNameText: Crash Knight", slots);
		Assert.Contains("DeckBuilderFormationSlotItem#6\n", slots);

		// All cards, an empty formation: cards go in until the next would pass the cap of 16.
		game.Run("press DeckBuilderUIManager.DeckBuilderBackButtonPressed");
		DeckBuilder(AllCards(game));
		string message = "";
		// Slots 1 to 8 take deck tiles 1 to 8 in turn. The loop stops at the first message or
		// after eight placements, and the test requires that message to be the cost refusal.
		for (int i = 1; i <= 8 && message == ""; i++)
		{
			game.Run("press DeckBuilderDeckCardItem#" + i + ".OnClick");
			game.Run("press DeckBuilderFormationSlotItem#" + i + ".SlotPressed");
			message = Message(game);
		}
		Assert.Equal("This would go over your deck's battle cost limit.", message);
		// The refused card is not added, so the cost shown stays at or under the cap of 16.
		Assert.True(int.Parse(Field(game.Run("show DeckBuilderUIManager"), "currentFormationDeckCost")) <= 16);
	}

	[Fact]
	public void WakingASleepingCreatureTakesGemsAndWakesOnlyThatOne()
	{
		Game game = DeckBuilder(AllCards(TestGame.NewPlayer()));
		game.Run("press DeckBuilderUIManager.CreaturesTabPressed");
		game.Run("press DeckBuilderDeckCardItem#1.OnClick");
		game.Run("press DeckBuilderFormationSlotItem#1.SlotPressed");
		game.Run("press DeckBuilderDeckCardItem#2.OnClick");
		game.Run("press DeckBuilderFormationSlotItem#2.SlotPressed");
		game.Run("press DeckBuilderUIManager.CharactersTabPressed");
		game.Run("press DeckBuilderDeckCardItem#1.OnClick");
		// Two creatures go into slots 1 and 2 and a character into slot 3, then the formation is
		// saved; the quest battle fights with it.
		game.Run("press DeckBuilderFormationSlotItem#3.SlotPressed");
		game.Run("press DeckBuilderUIManager.DeckBuilderBackButtonPressed");
		game.Run("press DeckBuilderUIManager.DeckSaveYesButtonPressed");
		game.Run("wait 2");
		// A quest battle uses up the creatures' one point of durability: both fall asleep.
		game.Run("press MapManager.QuestNodeSelected 0");
		game.Run("wait 3");
		game.Run("press BattleUIManager.ConfirmPressed");
		game.Run("wait 30");
		game.Run("press BattleUIManager.BattleBackButtonPressed");

		DeckBuilder(game);
		game.Run("press DeckBuilderUIManager.CreaturesTabPressed");
		string tile = game.Run("show").Split('\n').First(l => l.StartsWith("DeckBuilderDeckCardItem#1"));
		// Only the first creature tile's line is read; its wake cost must be a positive number.
		int cost = int.Parse(Field(tile, "myCreatureWakeCostText"));
		Assert.True(cost > 0);
		game.Run("press DeckBuilderDeckCardItem#1.CreatureWakeButtonPressed");
		game.Run("wait 2");
		// The player starts with 150 gems, so the HUD must show 150 minus the cost; a cost of 30
		// would leave 120.
		Assert.Equal((150 - cost).ToString(), Field(game.Run("show HUDUIManager"), "gemText"));
		Card[] creatures = GameManager.Instance.currentCreatureDeck;
		// Only card 0 gets its durability back, to 1; card 1 stays at 0, asleep.
		Assert.Equal(1, creatures.First(c => c.cardID == 0).creatureDurability);
		Assert.Equal(0, creatures.First(c => c.cardID == 1).creatureDurability);

		// An awake creature can't be woken: the server refuses and nothing is paid.
		game.Run("press DeckBuilderDeckCardItem#3.CreatureWakeButtonPressed");
		game.Run("wait 0.5");
		Assert.Equal("Unable to wake creature", Message(game));
		// The gem count is still the one left after the first wake.
		Assert.Equal((150 - cost).ToString(), Field(game.Run("show HUDUIManager"), "gemText"));
	}

	[Fact]
	public void HelpFaqTipsAndTheGuidedDeckBuilderOpenAndStep()
	{
		Game game = DeckBuilder(TestGame.NewPlayer());
		game.Run("press DeckBuilderUIManager.HelpButtonPressed");
		game.Run("press HelpBoxItem#2.HelpBoxButtonPressed");
		// Help box #2 shows its tip text.
		Assert.Equal("Tip: put more cards in your formation.", Field(game.Run("show HelpBoxUIManager"), "helpBoxText"));
		game.Run("press HelpBoxUIManager.HelpBoxScreenBackButtonPressed");
		game.Run("press DeckBuilderUIManager.HelpFAQButtonPressed");
		Assert.Equal("Deck builder questions", Field(game.Run("show HelpFAQUIManager"), "faqTitleText"));
		game.Run("press HelpFAQUIManager.CloseFAQButtonPressed");
		game.Run("press DeckBuilderUIManager.ToggleGuidePanel");
		// The tips panel is listed on the DeckBuilderUIManager line once the guide panel is
		// toggled.
		Assert.Contains("killerTipsBackgroundPanel", game.Run("show").Split('\n').First(l => l.StartsWith("DeckBuilderUIManager")));

		// The basics turn with Next (a card tap doesn't); the range guide turns as cards are picked.
		game.Run("press DeckBuilderUIManager.LoadGuidedDeckBuilder 0");
		game.Run("press DeckBuilderDeckCardItem#1.OnGuidedDeckBuilderClicked");
		// After the card tap and one Next the guide panel is still open (bracketed); a second Next
		// hides it.
		game.Run("press GuidedDeckBuilderUIManager.NextButtonPressed");
		Assert.Contains("[guidedDeckBuilderPanel]", game.Run("show GuidedDeckBuilderUIManager"));
		game.Run("press GuidedDeckBuilderUIManager.NextButtonPressed");
		Assert.Contains("guidedDeckBuilderPanel (hidden)", game.Run("show GuidedDeckBuilderUIManager"));
		game.Run("press DeckBuilderUIManager.LoadGuidedDeckBuilder 1");
		game.Run("press DeckBuilderDeckCardItem#1.OnGuidedDeckBuilderClicked");
		game.Run("press DeckBuilderDeckCardItem#2.OnGuidedDeckBuilderClicked");
		Assert.Contains("guidedDeckBuilderPanel (hidden)", game.Run("show GuidedDeckBuilderUIManager"));
		// Guide 1 closes once two cards are picked, and the second pick, tile #2 (Crash Knight),
		// stays open in the card detail.
		Assert.Equal("Crash Knight", Field(game.Run("show DeckBuilderUIManager"), "cardDetailName"));
	}

	[Fact]
	public void CollectionCountsOwnedCardsByFamilyAndOpensOwnedOnesFullScreen()
	{
		Game game = TestGame.NewPlayer();
		game.Run("press HomeScreenUIManager.CollectionButtonPressed");
		game.Run("wait 2");
		string shown = game.Run("show CollectionsScreenUIManager");
		// A new player owns 5 of the 36 cards.
		Assert.Equal("5 out of 36 cards collected", Field(shown, "unlockCardCountLabel"));
		// The Pigs page holds the Muerto cards too, and its count takes them in.
		Assert.Equal("2 of 10 collected", Field(shown, "Pigs cardCountText"));
		game.Run("press CollectionCardSlotItem#1.CardClicked");
		// Slot #1 is not among a new player's cards, so tapping it leaves the full-screen panel
		// hidden.
		Assert.Contains("fullScreenPanel (hidden)", game.Run("show FullScreenUpgradeableUIManager"));
		// Slot #34 is Blast Ronin, owned once at level 1, so it opens on page 1 of 1.
		game.Run("press CollectionCardSlotItem#34.CardClicked");
		shown = game.Run("show FullScreenUpgradeableUIManager");
		Assert.Equal("Blast Ronin", Field(shown, "cardNameText"));
		Assert.Equal("Level 1/20", Field(shown, "cardLevelText"));
		Assert.Equal("1/1", Field(shown, "cardPageText"));
	}

	[Fact]
	public void EnhancingRaisesTheLevelAndTakesTheCoins()
	{
		Game game = TestGame.NewPlayer();
		game.Run("press HomeScreenUIManager.CollectionButtonPressed");
		game.Run("wait 2");
		game.Run("press CollectionCardSlotItem#34.CardClicked");
		game.Run("press FullScreenUpgradeableUIManager.EnhanceMinusButtonPressed");
		game.Run("press FullScreenUpgradeableUIManager.EnhancePlusButtonPressed");
		string shown = game.Run("show FullScreenUpgradeableUIManager");
		// After one minus and one plus the enhance target is level 3; the cost read next is for
		// that target.
		Assert.Equal("Level 3/20", Field(shown, "enhanceLevelText"));
		int cost = int.Parse(Field(shown, "enhanceCostText"));
		game.Run("press FullScreenUpgradeableUIManager.EnhanceButtonPressed");
		game.Run("wait 2");
		Assert.Equal("Level 1 > 3", Field(game.Run("show UpgradeResultsScreenUIManager"), "levelText"));
		// The player starts with 1000 coins; a cost of 200 would leave 800.
		Assert.Equal((1000 - cost).ToString(), Field(game.Run("show HUDUIManager"), "coinsText"));
		game.Run("press UpgradeResultsScreenUIManager.ResultsOKButtonPressed");
		Assert.Equal("Level 3/20", Field(game.Run("show FullScreenUpgradeableUIManager"), "cardLevelText"));
		// The level is also checked in the game's own deck, not only on screen.
		Assert.Contains(GameManager.Instance.currentCharacterDeck, c => c.cardName == "Blast Ronin" && c.level == 3);
	}

	[Fact]
	public void EvolvingUsesTheSpareCopyAndRaisesTheEvolution()
	{
		Game game = AllCards(TestGame.NewPlayer());
		game.Run("press HomeScreenUIManager.CollectionButtonPressed");
		game.Run("wait 2");
		// A card held once has no copy to evolve with.
		game.Run("press CollectionCardSlotItem#1.CardClicked");
		Assert.Equal("", Field(game.Run("show FullScreenUpgradeableUIManager"), "evolveInfoText"));
		// The count is taken before Evolve, so an unchanged length shows no copy was used up.
		int cards = GameManager.Instance.currentCharacterDeck.Length;
		game.Run("press FullScreenUpgradeableUIManager.EvolveButtonPressed");
		game.Run("wait 1");
		Assert.Equal(cards, GameManager.Instance.currentCharacterDeck.Length);
		game.Run("press FullScreenUpgradeableUIManager.FullScreenBackButtonPressed");

		game.Run("press CollectionCardSlotItem#34.CardClicked");
		// After all cards, Blast Ronin is held twice, so the preview offers the evolve bonus as +6
		// / +4.
		Assert.Equal("+6 / +4", Field(game.Run("show FullScreenUpgradeableUIManager"), "evolveInfoText"));
		game.Run("press FullScreenUpgradeableUIManager.EvolveButtonPressed");
		game.Run("wait 2");
		// The attack shows as before > after; only the part after the last > is compared.
		Assert.Equal("50", Field(game.Run("show UpgradeResultsScreenUIManager"), "attackText").Split('>').Last().Trim());
		// Single fails unless exactly one Blast Ronin is left, which shows the spare copy was used
		// up; the one left is at evolution 2 with attack bonus 6.
		Card evolved = GameManager.Instance.currentCharacterDeck.Single(c => c.cardName == "Blast Ronin");
		Assert.Equal(2, evolved.evolution);
		Assert.Equal(6, evolved.attackBonus);
	}

	[Fact]
	public void SellingRemovesTheChosenCardsAndPaysTheirPrice()
	{
		Game game = AllCards(TestGame.NewPlayer());
		game.Run("press HomeScreenUIManager.CollectionButtonPressed");
		game.Run("wait 2");
		game.Run("press CollectionTabsController.SellTapped");
		game.Run("wait 1");
		int cards = GameManager.Instance.currentCharacterDeck.Length;
		game.Run("press SellScreenUIManager.SellButtonPressed");
		game.Run("wait 1");
		// Selling with nothing selected leaves the deck as it was.
		Assert.Equal(cards, GameManager.Instance.currentCharacterDeck.Length);
		game.Run("press SellScreenUIManager.ToggleCardSelected 0");
		// Indices 0 and 4 select two cards, shown as a count of 2.
		game.Run("press SellScreenUIManager.ToggleCardSelected 4");
		string shown = game.Run("show SellScreenUIManager");
		Assert.Equal("2", Field(shown, "selectedCountText"));
		int price = int.Parse(Field(shown, "totalPriceText"));
		Assert.True(price > 0);
		game.Run("press SellScreenUIManager.SellButtonPressed");
		game.Run("wait 2");
		// Coins rise from 1000 by the total price, and the deck loses exactly the two cards sold.
		Assert.Equal((1000 + price).ToString(), Field(game.Run("show HUDUIManager"), "coinsText"));
		Assert.Equal(cards - 2, GameManager.Instance.currentCharacterDeck.Length);
	}
}
