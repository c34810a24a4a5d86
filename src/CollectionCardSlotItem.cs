/*
 * A collection grid slot. It shows a card in color from cardSprites when unlocked and tinted grey
 * from collectionSprites when locked. A click on an unlocked slot opens the full-screen viewer
 * with every owned copy of that card.
 */
using UnityEngine;
using System.Linq;

using UnityEngine.UI;

public class CollectionCardSlotItem : UpgradeCardSlotItem
{
	public bool cardUnlocked;

	public void UpdateCardStatus(bool unlocked)
	{
		cardUnlocked = unlocked;
		
		if(cardUnlocked)
		{
			// Sprites are looked up by cardID, so cardID must be a valid index into both sprite
			// arrays.
			myCardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[myCard.cardID];
			myCardImage.color = Color.white;

			// Replaces myCard with the first owned deck entry matching both ID and type, so later
			// reads see the player's copy.
			for(int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length; i++)
			{
				if(myCard.cardID == SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardID &&
				   myCard.cardType == SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardType)
				{
					myCard = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i];
					break;
				}
			}
		}
		else
		{
			myCardImage.sprite = SingletonPersistent<GameManager>.Instance.collectionSprites[myCard.cardID];
			// Locked cards are tinted 50% grey.
			myCardImage.color = new Color(0.5f,0.5f,0.5f);
		}
	}

	public void EnableButton(bool enable)
	{
		myButton.enabled = enable;
	}

	public void CardClicked()
	{
		if(!cardUnlocked)
			return;
		
		// Collects owned copies with the same ID and type, excluding type None. Ordering by
		// negative level puts the highest level first, and that copy opens first.
		var sortedCardList = SingletonPersistent<GameManager>.Instance.currentCharacterDeck
			.Where(x=>x.cardID == myCard.cardID)
				.Where(x=>x.cardType == myCard.cardType && x.cardType != CardType.None)
					.OrderBy(x=> -x.level).ToList();

		Singleton<FullScreenUpgradeableUIManager>.Instance.InitWithCardList(sortedCardList[0],FullScreenViewMode.Collections,sortedCardList);

	}

	public void SetAsEmpty()
	{
		// Clears the card and hides its image, border and rarity stars, leaving a blank slot.
		myCard = null;
		myCardImage.gameObject.SetActive(false);
		myBorder.gameObject.SetActive(false);
		rarityStars.ClearRarityStars();
	}
	
	public void SetAsShadow()
	{
	}
}
