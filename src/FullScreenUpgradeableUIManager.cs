using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Full-screen view of a character card, opened from the deck builder or the collection with a
/// list of cards to page through. From here the shown card is enhanced (by the chosen number of
/// levels, for coins) or evolved with a duplicate copy; the server's reply is shown on the upgrade
/// results screen, and the opening screen is refreshed when this view closes.
/// </summary>
public class FullScreenUpgradeableUIManager : Singleton<FullScreenUpgradeableUIManager>
{
	public GameObject fullScreenPanel;
	public UpgradeCardListItem cardItem;
	public Text cardNameText;
	public Text cardLevelText;
	public Text cardAttackText;
	public Text cardDefenseText;
	public Text cardPageText;
	public GameObject nextCardButton;
	public GameObject previousCardButton;

	[Header("Enhance")]
	public GameObject enhancePanel;
	public Text enhanceLevelText;
	public Text enhanceCostText;

	[Header("Evolve")]
	public GameObject evolveButton;
	public Text evolveInfoText;

	/// <summary>
	/// The results are shown on the upgrade results screen, so its panel is this view's results
	/// panel.
	/// </summary>
	public GameObject resultsPanel
	{
		get { return Singleton<UpgradeResultsScreenUIManager>.Instance.resultsPanel; }
	}

	private FullScreenViewMode viewMode;
	private List<Card> cardList = new List<Card>();
	private int cardIndex;
	private int levelsToAdd = 1;
	private bool cardsEnhanced;
	private bool cardsEvolved;

	private Card pendingCard;
	private Card evolvePreview;
	private int oldLevel;
	private int oldAttack;
	private int oldDefense;

	private GameManager GM
	{
		get { return SingletonPersistent<GameManager>.Instance; }
	}

	private Card CurrentCard
	{
		get { return cardList[cardIndex]; }
	}

	public void InitWithCardList(Card card, FullScreenViewMode mode, List<Card> cards)
	{
		viewMode = mode;
		cardList = new List<Card>(cards);
		if (!cardList.Contains(card))
		{
			cardList.Insert(0, card);
		}
		cardIndex = cardList.IndexOf(card);
		cardsEnhanced = false;
		cardsEvolved = false;
		fullScreenPanel.SetActive(true);
		ShowCard();
	}

	public void NextCardButtonPressed()
	{
		cardIndex = (cardIndex + 1) % cardList.Count;
		ShowCard();
	}

	public void PreviousCardButtonPressed()
	{
		cardIndex = (cardIndex + cardList.Count - 1) % cardList.Count;
		ShowCard();
	}

	/// <summary>
	/// Closing refreshes the screen underneath: an evolve changes the deck itself (a copy is used
	/// up), so the deck builder or collection is rebuilt from the downloaded deck; an enhance only
	/// changed the cards shown, which are redrawn.
	/// </summary>
	public void FullScreenBackButtonPressed()
	{
		fullScreenPanel.SetActive(false);
		cardItem.UnloadImage();

		if (viewMode == FullScreenViewMode.DeckBuilder)
		{
			if (cardsEvolved)
			{
				DeckBuilderUIManager.Instance.ShowDeckBuilder(false);
				DeckBuilderUIManager.Instance.ShowDeckBuilder(true);
			}
			else if (cardsEnhanced && DeckBuilderUIManager.Instance.cardDetailPanel.activeSelf)
			{
				DeckBuilderUIManager.Instance.ShowCardDetailPanel(true);
			}
		}
		else if (cardsEvolved || cardsEnhanced)
		{
			Singleton<CollectionsScreenUIManager>.Instance.ShowMainCollectionsPanel(false);
			Singleton<CollectionsScreenUIManager>.Instance.ShowMainCollectionsPanel(true);
		}
	}

	public void EnhancePlusButtonPressed()
	{
		Card card = CurrentCard;
		int nextLevel = card.level + levelsToAdd + 1;
		if (nextLevel <= GM.GetCardMaxLevel(card.rarity) && GM.playerStats.currentCoins >= GM.ComputeEnhanceCost(card.level, nextLevel))
		{
			levelsToAdd++;
			UpdateEnhanceTexts();
		}
	}

	public void EnhanceMinusButtonPressed()
	{
		levelsToAdd = Mathf.Max(1, levelsToAdd - 1);
		UpdateEnhanceTexts();
	}

	public void EnhanceButtonPressed()
	{
		Card card = CurrentCard;
		if (card.level + levelsToAdd > GM.GetCardMaxLevel(card.rarity))
		{
			return;
		}
		if (GM.playerStats.currentCoins < GM.ComputeEnhanceCost(card.level, card.level + levelsToAdd))
		{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotEnoughCoinsEnhance", true);
			return;
		}
		if (!GM.UserAuthenticated)
		{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotLoginEnhance", true);
			return;
		}

		KeepOldValues(card);
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		GM.RequestCardEnhance(card, card.level + levelsToAdd);
	}

	/// <summary>
	/// The reply has replaced the player's decks; the new values are copied onto the Card the
	/// screens hold, so the deck builder and this list show them.
	/// </summary>
	public void EnhanceResultReceived(bool success)
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		if (!success)
		{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mServerErrorEnhance", true);
			return;
		}

		Card updated = GM.currentCharacterDeck.FirstOrDefault(x => x.deckIndex == pendingCard.deckIndex && x.cardID == pendingCard.cardID);
		if (updated != null)
		{
			pendingCard.level = updated.level;
			pendingCard.attackBonus = updated.attackBonus;
			pendingCard.defenseBonus = updated.defenseBonus;
			pendingCard.evolution = updated.evolution;
		}
		else
		{
			pendingCard.level += levelsToAdd;
		}
		cardsEnhanced = true;
		ShowUpgradeResults(pendingCard, ResultScreenViewMode.Enhance);
	}

	public void EvolveButtonPressed()
	{
		Card card = CurrentCard;
		Card partner = FindEvolvePartner(card);
		if (partner == null)
		{
			return;
		}
		if (!GM.UserAuthenticated)
		{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Log in to evolve cards.", true);
			return;
		}

		KeepOldValues(card);
		evolvePreview = GM.ProcessEvolution(card, partner);
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		GM.RequestCardEvolve(card, partner);
	}

	/// <summary>
	/// One copy was used up, so the list becomes the copies left in the downloaded deck, opened on
	/// the evolved card (the copy of the next evolution at level 1).
	/// </summary>
	public void EvolveResultReceived(bool success)
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		if (!success)
		{
			return;
		}

		cardList = GM.currentCharacterDeck
			.Where(x => x.cardType == CardType.Character && x.cardID == pendingCard.cardID)
			.OrderBy(x => -x.level).ToList();
		Card evolved = cardList.FirstOrDefault(x => evolvePreview != null && x.evolution == evolvePreview.evolution && x.level == 1);
		if (evolved == null)
		{
			evolved = cardList.OrderBy(x => -x.evolution).FirstOrDefault();
		}
		if (evolved == null)
		{
			cardList.Add(pendingCard);
			evolved = pendingCard;
		}
		cardIndex = cardList.IndexOf(evolved);
		cardsEvolved = true;
		ShowUpgradeResults(evolved, ResultScreenViewMode.Evolve);
	}

	/// <summary>
	/// Called when the results screen is closed over this view.
	/// </summary>
	public void ResultsClosed()
	{
		ShowCard();
	}

	void ShowUpgradeResults(Card card, ResultScreenViewMode mode)
	{
		Singleton<HUDUIManager>.Instance.RefreshHUD(false);
		UpgradeResultsScreenUIManager.Instance.PassOldValues(oldLevel, oldAttack, oldDefense, card.attackBonus, card.defenseBonus);
		UpgradeResultsScreenUIManager.Instance.ShowResultsScreen(true, card, mode);
	}

	void KeepOldValues(Card card)
	{
		pendingCard = card;
		oldLevel = card.level;
		oldAttack = GM.GetCardAttackByLevel(card) + card.attackBonus;
		oldDefense = GM.GetCardDefenseByLevel(card) + card.defenseBonus;
	}

	/// <summary>
	/// Another copy of the same character, below the top evolution and not placed in the
	/// formation (using it up would leave the formation pointing at a missing card).
	/// </summary>
	Card FindEvolvePartner(Card card)
	{
		if (card.evolution >= GM.maxCardEvolution)
		{
			return null;
		}
		return GM.currentCharacterDeck.FirstOrDefault(x => x.cardType == CardType.Character && x.cardID == card.cardID
			&& x.deckIndex != card.deckIndex && x.evolution < GM.maxCardEvolution
			&& !GM.playerFormationCards.Any(f => f.cardType == CardType.Character && f.cardIndex == x.deckIndex));
	}

	void ShowCard()
	{
		Card card = CurrentCard;
		cardItem.card = card;
		cardItem.LoadImage();
		cardItem.ShowEvolutionNoteBox(false);
		cardNameText.text = card.cardName;
		cardLevelText.text = ScriptLocalization.Get("mLevel") + " " + card.level + "/" + GM.GetCardMaxLevel(card.rarity);
		cardAttackText.text = (GM.GetCardAttackByLevel(card) + card.attackBonus).ToString();
		cardDefenseText.text = (GM.GetCardDefenseByLevel(card) + card.defenseBonus).ToString();
		cardPageText.text = (cardIndex + 1) + "/" + cardList.Count;
		nextCardButton.SetActive(cardList.Count > 1);
		previousCardButton.SetActive(cardList.Count > 1);

		levelsToAdd = 1;
		enhancePanel.SetActive(card.level < GM.GetCardMaxLevel(card.rarity));
		UpdateEnhanceTexts();

		// The evolve button shows the bonuses the evolved card would get.
		Card partner = FindEvolvePartner(card);
		Card preview = partner != null ? GM.ProcessEvolution(card, partner) : null;
		evolveButton.SetActive(preview != null);
		evolveInfoText.text = preview != null ? "+" + preview.attackBonus + " / +" + preview.defenseBonus : string.Empty;
	}

	void UpdateEnhanceTexts()
	{
		Card card = CurrentCard;
		int maxLevel = GM.GetCardMaxLevel(card.rarity);
		int finalLevel = Mathf.Min(card.level + levelsToAdd, maxLevel);
		enhanceLevelText.text = ScriptLocalization.Get("mLevel") + " " + finalLevel + "/" + maxLevel;
		enhanceCostText.text = GM.ComputeEnhanceCost(card.level, finalLevel).ToString();
	}
}
