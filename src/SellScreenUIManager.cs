/*
 * Lists the deck's character cards that no character slot of the formation points at, one
 * instantiated item per card, with a parallel list of picked flags. Each pick, clear or rebuild
 * recomputes the shown count and price from those flags and hides the sell button while nothing is
 * picked. Selling stores the total, shows the loading screen and sends the request;
 * SellResultReceived closes the loading screen and, on success, refreshes the HUD, shows the
 * stored total and rebuilds the list if the panel is still open.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Sell tab of the collection: the player's character cards that are not in the formation,
/// any of which can be picked for selling. The total is GameManager's sell price of the picked
/// cards; selling sends them to the server, whose reply removes them and pays the coins.
/// </summary>
public class SellScreenUIManager : Singleton<SellScreenUIManager>
{
	public GameObject sellPanel;
	public GameObject sellCardsLayoutGroup;
	public GameObject sellCardItemPrefab;
	public Text totalPriceText;
	public Text selectedCountText;
	public GameObject sellButton;
	public Color selectedCardColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	[Header("Help Boxes")]
	public HelpBoxItemComponents[] helpBoxItems;

	/// <summary>
	/// sellItems and selected stay index for index: they are filled together in PopulateList and
	/// emptied together in ClearList.
	/// </summary>
	private List<UpgradeCardSlotItem> sellItems = new List<UpgradeCardSlotItem>();
	private List<bool> selected = new List<bool>();
	/// <summary>
	/// Saved at request time, because the reply has already removed the sold cards and their price
	/// can no longer be computed from the list.
	/// </summary>
	private int pendingCoins;

	public void ShowMainSellScreen(bool show)
	{
		sellPanel.SetActive(show);
		// Clearing on every call keeps a reopened panel from listing cards twice, and destroys the
		// items when the panel hides.
		ClearList();
		if (show)
		{
			PopulateList();
		}
	}

	public void ToggleCardSelected(int index)
	{
		SetCardSelected(index, !selected[index]);
	}

	public void SellButtonPressed()
	{
		Card[] cardsToSell = SelectedCards();
		if (cardsToSell.Length == 0)
		{
			return;
		}
		if (!SingletonPersistent<GameManager>.Instance.UserAuthenticated)
		{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Log in to sell cards.", true);
			return;
		}

		pendingCoins = TotalPrice(cardsToSell);
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		SingletonPersistent<GameManager>.Instance.RequestCardSell(cardsToSell);
	}

	/// <summary>
	/// The reply has replaced the deck and the coins, so the list is rebuilt from the new deck.
	/// </summary>
	public void SellResultReceived(bool success)
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		if (success)
		{
			Singleton<HUDUIManager>.Instance.RefreshHUD(false);
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "+" + pendingCoins + " " + I2.Loc.ScriptLocalization.Get("mfCandiesEx"), true);
			if (sellPanel.activeSelf)
			{
				ClearList();
				PopulateList();
			}
		}
		else
		{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Unable to sell cards", true);
		}
	}

	void SetCardSelected(int index, bool select)
	{
		selected[index] = select;
		sellItems[index].myCardImage.color = select ? selectedCardColor : Color.white;
		UpdateTotals();
	}

	void PopulateList()
	{
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		IEnumerable<Card> cards = gm.currentCharacterDeck
			.Where(x => x != null && x.cardType == CardType.Character)
			.Where(x => !gm.playerFormationCards.Any(f => f.cardType == CardType.Character && f.cardIndex == x.deckIndex));

		foreach (Card card in cards)
		{
			GameObject newItem = Instantiate(sellCardItemPrefab);
			newItem.transform.SetParent(sellCardsLayoutGroup.transform, false);
			UpgradeCardSlotItem item = newItem.GetComponent<UpgradeCardSlotItem>();
			item.AssignCard(card);
			item.myCardImage.sprite = gm.cardSprites[card.cardID];
			item.myCardImage.color = Color.white;

			// Read before the Add, so it equals the item's position, e.g. 0 for the first; each
			// listener captures its own copy.
			int index = sellItems.Count;
			if (item.myButton != null)
			{
				item.myButton.onClick.AddListener(() => ToggleCardSelected(index));
			}
			sellItems.Add(item);
			selected.Add(false);
		}
		UpdateTotals();
	}

	void ClearList()
	{
		foreach (UpgradeCardSlotItem item in sellItems)
		{
			Destroy(item.gameObject);
		}
		sellItems.Clear();
		selected.Clear();
		UpdateTotals();
	}

	void UpdateTotals()
	{
		Card[] cards = SelectedCards();
		totalPriceText.text = TotalPrice(cards).ToString();
		selectedCountText.text = cards.Length.ToString();
		sellButton.SetActive(cards.Length > 0);
	}

	Card[] SelectedCards()
	{
		// The indexed Where pairs each item with its flag at the same position.
		return sellItems.Where((item, i) => selected[i]).Select(item => item.myCard).ToArray();
	}

	int TotalPrice(Card[] cards)
	{
		return cards.Sum(x => SingletonPersistent<GameManager>.Instance.ComputeSellPrice(x));
	}
}
