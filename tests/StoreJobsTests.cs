/*
 * Drives the game through text commands ("press", "wait", "show") and checks the store by reading
 * named fields out of the printed screens. Home builds a returning player standing on Home, using
 * OpenPack to dismiss the daily reward's card pack, and every test starts from its own Home.
 * OpenPack repeatedly waits and confirms result cards until the results panel is gone, collecting
 * each card's name. Hud reads one HUD field through TestGame.Field, and the tests compare it
 * against a starting balance of 150 fishheads in gemText.
 */
using static TestGame;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The store tabs, buying currency, the not-enough-currency popup,
/// card packs with their bonus pack, and the reward ad, run as a player would.</summary>
public class StoreJobsTests
{
	/// <summary>A returning player who took the daily reward (a card pack) and is on Home.</summary>
	static Game Home()
	{
		Game game = TestGame.Returning();
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		// The reward's pack must be confirmed card by card before the second Next press can return
		// to Home.
		OpenPack(game);
		game.Run("press DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
		return game;
	}

	/// <summary>Taps OK on each card of an opened pack (and its bonus pack); the names shown.</summary>
	static List<string> OpenPack(Game game)
	{
		List<string> shown = new List<string>();
		// The cap of 20 bounds the loop so a results screen that never closes cannot hang a test;
		// a pack with its bonus pack yields 6 names.
		while (shown.Count < 20)
		{
			game.Run("wait 10");
			string screen = game.Run("show UpgradeResultsScreenUIManager");
			// A missing results panel means every card of the pack and its bonus pack has been
			// confirmed.
			if (!screen.Contains("[resultsPanel]")) break;
			shown.Add(Field(screen, "cardNameText"));
			game.Run("press UpgradeResultsScreenUIManager.ResultsOKButtonPressed");
		}
		return shown;
	}

	/// <summary>
	/// gemText holds fishheads and coinsText holds candies, as the tests below use them.
	/// </summary>
	static string Hud(Game game, string name)
	{
		return Field(game.Run("show HUDUIManager"), name);
	}

	[Fact]
	public void BuyingFishheadsIsDeclinedUnpaidAndCreditedOncePaid()
	{
		Game game = Home();
		game.Run("press HUDUIManager.BuyGemsButtonTapped");
		game.Run("press ShopItemEntry#1.BuyButtonPressed");
		// Without an approved purchase the buy fails and the balance stays 150; a bad receipt sent
		// straight to GameManager fails the same way.
		Assert.Contains("messageText: The purchase failed. IAP error 2", game.Run("show"));
		Assert.Equal("150", Hud(game, "gemText"));
		Assert.Contains("IAP purchase failed", game.Run("press GameManager.RequestIAPPurchase fishheads_small \"not a receipt\""));
		Assert.Equal("150", Hud(game, "gemText"));

		// Only the next purchase is approved, so this buy credits 100: 150 becomes 250.
		AndroidInAppPurchaseManager.TestApproveNextPurchase();
		game.Run("press ShopItemEntry#1.BuyButtonPressed");
		game.Run("wait 1");
		Assert.Contains("messageText: You bought 100", game.Run("show MessageScreenUIManager"));
		Assert.Equal("250", Hud(game, "gemText"));
	}

	[Fact]
	public void NotEnoughCandiesOffersTheCheapestBundleThatCoversThem()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.CardPacksButtonPressed");
		// Pack #4 spends every candy, leaving 0, so buying it again must open the popup instead of
		// a pack.
		game.Run("press ShopCardItemEntry#4.BuyButtonPressed");
		OpenPack(game);
		Assert.Equal("0", Hud(game, "coinsText"));

		string pressed = game.Run("press ShopCardItemEntry#4.BuyButtonPressed");
		Assert.DoesNotContain("OpenCardPackResult", pressed + game.Run("wait 1"));
		string popup = game.Run("show NotEnoughCurrencyPopupManager");
		Assert.Contains("[notEnoughCurrencyPopupPanel]", popup);
		// 2000 for $0.99 matches the Bag of Candies entry that the tab test expects.
		Assert.Equal("2000", Field(popup, "amountOfCurrencyText"));
		Assert.Equal("$0.99", Field(popup, "priceForItemText"));
	}

	[Fact]
	public void StoreTabsListTheirOwnItems()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.CardPacksButtonPressed");
		string cards = game.Run("show StoreScreenUIManager");
		Assert.Contains("nameText: Fishhead Pack", cards);
		Assert.DoesNotContain("Bonus Pack", cards);

		game.Run("press StoreSubScreen.CandyButtonPressed");
		string candies = game.Run("show");
		Assert.Contains("ShopItemEntry#1: nameText: Bag of Candies | descText: 2000 | priceText: 0.99", candies);
		Assert.Contains("Sack of Candies", candies);
		Assert.DoesNotContain("Fishheads", candies);
		Assert.DoesNotContain("ShopCardItemEntry", candies);

		game.Run("press StoreSubScreen.FishHeadButtonPressed");
		string fishheads = game.Run("show");
		// The fishhead tab lists exactly three bundles.
		Assert.Equal(3, Regex.Matches(fishheads, @"ShopItemEntry#\d: nameText: \w+ of Fishheads").Count);
		Assert.DoesNotContain("Candies", fishheads);
	}

	[Fact]
	public void FishheadPackAndItsBonusPackLandInTheDeck()
	{
		Game game = Home();
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		int before = gm.currentCharacterDeck.Length;
		game.Run("press HomeScreenUIManager.CardPacksButtonPressed");
		game.Run("press ShopCardItemEntry#1.BuyButtonPressed");
		List<string> shown = OpenPack(game);

		// Six cards are the pack plus its bonus pack, and it costs 100 fishheads: 150 becomes 50.
		Assert.Equal(6, shown.Count);
		Assert.Equal(before + 6, gm.currentCharacterDeck.Length);
		// Both sides are sorted, so only which cards were added is compared, not their order.
		Assert.Equal(shown.OrderBy(n => n), gm.currentCharacterDeck.Skip(before).Select(c => c.cardName).OrderBy(n => n));
		Assert.Equal("50", Hud(game, "gemText"));
		Assert.Contains("StoreScreenUIManager [cardPanel, storeOptionsPanel]", game.Run("show"));
	}

	[Fact]
	public void PackPastItsBuyLimitIsRefusedWithItsMessage()
	{
		Game game = Home();
		game.Run("press HomeScreenUIManager.CardPacksButtonPressed");
		// Pack #3 shows three cards and costs 50 (150 becomes 100); a second buy is refused with
		// no loading panel and no charge.
		game.Run("press ShopCardItemEntry#3.BuyButtonPressed");
		Assert.Equal(3, OpenPack(game).Count);

		game.Run("press ShopCardItemEntry#3.BuyButtonPressed");
		string shown = game.Run("wait 1") + game.Run("show");
		Assert.Contains("messageText: This card pack cannot be bought now.", shown);
		Assert.DoesNotContain("loadingPanel", shown);
		Assert.Equal("100", Hud(game, "gemText"));
	}

	[Fact]
	public void RewardAdPaysOneFishheadUntilTheDailyLimit()
	{
		Game game = Home();
		game.Run("press HUDUIManager.PlayerProfilePressed");
		game.Run("press CustomizeProfileScreenUIManager.AppLovinShowRewardAdButtonPressed");
		// The reward is paid only once the ad finishes after wait 6.
		Assert.Equal("150", Hud(game, "gemText"));
		game.Run("wait 6");
		Assert.Contains("Ad Reward Approved: Got 1 Fishhead!", game.Run("show MessageScreenUIManager"));
		Assert.Equal("151", Hud(game, "gemText"));

		// Nineteen more ads make 20 in all, so 150 becomes 170; the 21st pays nothing and shows
		// the limit message.
		for (int i = 1; i < 20; i++)
		{
			game.Run("press CustomizeProfileScreenUIManager.AppLovinShowRewardAdButtonPressed");
			game.Run("wait 6");
		}
		Assert.Equal("170", Hud(game, "gemText"));
		game.Run("press CustomizeProfileScreenUIManager.AppLovinShowRewardAdButtonPressed");
		game.Run("wait 6");
		Assert.Contains("You may have gotten your limit of 20 Fishheads for the day.", game.Run("show MessageScreenUIManager"));
		Assert.Equal("170", Hud(game, "gemText"));
	}
}
