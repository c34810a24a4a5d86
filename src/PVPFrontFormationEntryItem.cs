/*
 * Shows one card of a PVP front formation in a slot. SetCard picks a setter by card type, and each
 * setter takes a sprite from GameManager's sprite tables, sets the tint, and shows or hides the
 * stack background and count. Rarity stars are handed to the RarityStarsManager on
 * rarityStarsGrid. That manager only appends stars, so they are cleared before a new card is
 * drawn.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPFrontFormationEntryItem : MonoBehaviour {

    public GameObject rarityStarsGrid;
    public GameObject rarityStarPrefab;

    public Image myPic;
    public Image stackCardBackground;            //we change the bkg of the pic if it's a stack card, to indicate using multiple of those (in the case of stack cards)
    public Text stackCardCount;

    public Card myCard;                         //used only for image display purposes for now

    /// <summary>
    /// Faded white at 20% alpha marks an empty slot, while occupied slots use plain white.
    /// </summary>
    private Color emptySlotColor = new Color(1.0f, 1.0f, 1.0f, 0.2f);
    private Color occupiedSlotColor = Color.white;


    public void SetCard(Card c) {

        //blank out this slot, i.e. display a blank bkg (faded white slot)
        if (c == null || c.cardType == CardType.None) {
            SetBlankCard();
            myCard = null;
            return;
        }

        gameObject.SetActive(true);
        // Clears the earlier card's stars first, because DisplayRarityStars only adds stars;
        // without this a reused slot would show both cards' stars.
        HideRarityStars();

        this.myCard = c;

        if (c.cardType == CardType.Character)
        {
            SetCharacterImage(c.cardID);
            SetRarityStars(c.rarity);
        }
        else if (c.cardType == CardType.StackCard) {
            SetStackImage(c.cardID, c.stackCardQuantity);
        }
        else if (c.cardType == CardType.Creature || c.cardType == CardType.CreaturePart) {
            SetCreatureImage(c.cardID, 0);
        }
    }

    public void SetRarityStars(int rarity) {
        rarityStarsGrid.GetComponent<RarityStarsManager>().DisplayRarityStars(rarity);
    }

    public void HideRarityStars() {
        rarityStarsGrid.GetComponent<RarityStarsManager>().ClearRarityStars();
    }

    public void SetCharacterImage(int index) {
        myPic.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[index];
        myPic.color = occupiedSlotColor;

        stackCardBackground.gameObject.SetActive(false);
        stackCardCount.gameObject.SetActive(false);
    }

    public void SetCreatureImage(int creatureIndex, int creaturePart) {
        myPic.sprite = SingletonPersistent<GameManager>.Instance.creatureSprites[creatureIndex, 1]; //the 1 argument is creature Size
        myPic.color = occupiedSlotColor;

        stackCardBackground.gameObject.SetActive(false);
        stackCardCount.gameObject.SetActive(false);
    }

    public void SetStackImage(int index, int count) {
        myPic.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[index];
        myPic.color = occupiedSlotColor;
        stackCardCount.text = count.ToString();

        stackCardBackground.gameObject.SetActive(true);
        stackCardCount.gameObject.SetActive(true);

        HideRarityStars();
    }

    public void SetBlankCard() {
        myPic.sprite = null;
        myPic.color = emptySlotColor;

        stackCardBackground.gameObject.SetActive(false);
        stackCardCount.gameObject.SetActive(false);

        HideRarityStars();
    }
}
