using UnityEngine;

/// <summary>
/// One card pack in the store. Buying pays with one of the pack's tickets when the player holds
/// one, otherwise with the pack's currency; the server's reply opens the pack.
/// </summary>
public class ShopCardItemEntry : ShopItemEntry
{
	public GameObject ticketIcon;
	public Transform notEnoughCurrencyAnchor;

	[HideInInspector]
	public CardPack cardPack;
	private bool useTicket;

	public override string GetImageName()
	{
		return cardPack != null ? cardPack.thumbnailImageLoc : string.Empty;
	}

	public void SetCardPack(CardPack pack, bool ticketToUse)
	{
		cardPack = pack;
		useTicket = ticketToUse;
		ticketIcon.SetActive(ticketToUse);
	}

	public override void BuyButtonPressed()
	{
		Player player = SingletonPersistent<GameManager>.Instance.playerStats;
		if (!useTicket)
		{
			int owned = (cardPack.currency == InGameCurrency.Hard) ? player.currentGems : player.currentCoins;
			if (owned < cardPack.cost)
			{
				Singleton<NotEnoughCurrencyPopupManager>.Instance.ShowNotEnoughCurrencyPopup(true, cardPack.cost - owned, cardPack.currency, notEnoughCurrencyAnchor);
				return;
			}
		}

		// The opening screen reads the pack (its type and free pack) when the cards arrive.
		Singleton<CardPackOpeningManager>.Instance.lastCardPackOpened = cardPack;
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		SingletonPersistent<GameManager>.Instance.RequestOpenCardPack(cardPack.id);
	}
}
