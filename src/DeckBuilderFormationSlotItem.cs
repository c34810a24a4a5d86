using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cell of the deck builder's formation grid. It holds the card placed there (or a blank None
/// card, or a CreaturePart card for the cells a creature covers), the matching saved formation
/// entry, and shows the card on its images and texts. Tapping it goes to the deck builder.
/// </summary>
public class DeckBuilderFormationSlotItem : MonoBehaviour
{
	[HideInInspector]
	public Card myDeckCard;
	[HideInInspector]
	public PlayerFormationCard myFormationCard;
	[HideInInspector]
	public GridPosition myGridPosition;

	public Button myCardButton;
	public Image myCardImage;
	public Image myBorder;
	public Image myCreatureCardImage;
	public Image myHighlightImage;
	public Text myNameText;
	public Text myLevelText;
	public Text myAttackText;
	public Text myDefenseText;
	public Text myStackCardQuantityText;
	public Transform removeButtonAnchor;
	/// <summary>
	/// Size of one grid cell; creature art and creature highlights span width x height cells.
	/// </summary>
	public Vector2 cellSize = new Vector2(140f, 186f);

	private int currentStackCardQuantity;

	void Awake()
	{
		myCardButton.onClick.AddListener(SlotPressed);
		// While a creature is being placed the slot buttons are off, so its highlight takes the tap.
		Button highlightButton = myHighlightImage.GetComponent<Button>();
		if (highlightButton != null)
		{
			highlightButton.onClick.AddListener(SlotPressed);
		}
		myHighlightImage.gameObject.SetActive(false);
	}

	public int CurrentStackCardQuantity
	{
		get { return currentStackCardQuantity; }
		set
		{
			currentStackCardQuantity = value;
			myFormationCard.cardQuantity = value;
			if (myDeckCard != null && myDeckCard.cardType == CardType.StackCard)
			{
				myStackCardQuantityText.text = value.ToString();
				myAttackText.text = (myDeckCard.attack * value).ToString();
				myDefenseText.text = (myDeckCard.defense * value).ToString();
				myCardImage.color = new Color(1f, 1f, 1f, SingletonPersistent<GameManager>.Instance.GetStackCardVisibility(value));
			}
		}
	}

	public void SlotPressed()
	{
		DeckBuilderUIManager.Instance.FormationGridSlotSelected(this);
	}

	public void ChangeGridPosition(GridPosition position)
	{
		myGridPosition = position;
	}

	/// <summary>
	/// The formation entry follows the card: its type, and its index in the player's deck of that
	/// type, which is what the saved formation refers to.
	/// </summary>
	public void ChangeCard(Card newCard)
	{
		GameManager gm = SingletonPersistent<GameManager>.Instance;
		myDeckCard = newCard;
		myFormationCard.cardType = newCard.cardType;
		Card[] deck = newCard.cardType == CardType.Character ? gm.currentCharacterDeck
			: newCard.cardType == CardType.Creature ? gm.currentCreatureDeck
			: newCard.cardType == CardType.StackCard ? gm.currentStackCardDeck : null;
		int deckPosition = deck != null ? System.Array.IndexOf(deck, newCard) : -1;
		myFormationCard.cardIndex = deckPosition >= 0 ? deckPosition : newCard.deckIndex;
		if (newCard.cardType != CardType.StackCard)
		{
			currentStackCardQuantity = 0;
			myFormationCard.cardQuantity = 0;
		}

		ResetCreatureCardAndOutline();
		myStackCardQuantityText.gameObject.SetActive(newCard.cardType == CardType.StackCard);
		myCardImage.color = Color.white;

		if (newCard.cardType == CardType.None || newCard.cardType == CardType.CreaturePart)
		{
			myCardImage.enabled = false;
			myBorder.enabled = newCard.cardType == CardType.None;
			myBorder.color = Color.white;
			myNameText.text = string.Empty;
			myLevelText.text = string.Empty;
			myAttackText.text = string.Empty;
			myDefenseText.text = string.Empty;
			return;
		}

		myBorder.enabled = true;
		myNameText.text = newCard.cardName;
		myLevelText.text = newCard.cardType == CardType.StackCard ? string.Empty : newCard.level.ToString();

		if (newCard.cardType == CardType.Creature)
		{
			myCardImage.enabled = false;
			myBorder.color = GameManager.creatureCardColor;
			myCreatureCardImage.gameObject.SetActive(true);
			myCreatureCardImage.sprite = Resources.Load<Sprite>("CardImages/PVP_" + newCard.fileName + "_1");
			myCreatureCardImage.rectTransform.sizeDelta = new Vector2(cellSize.x * newCard.creatureWidth, cellSize.y * newCard.creatureHeight);
		}
		else
		{
			myCardImage.enabled = true;
			if (newCard.cardType == CardType.StackCard)
			{
				myCardImage.sprite = gm.stackCardSprites[newCard.cardID];
				myBorder.color = GameManager.stackCardColor;
				CurrentStackCardQuantity = currentStackCardQuantity;
				return;
			}
			myCardImage.sprite = gm.cardSprites[newCard.cardID];
			myBorder.color = gm.factionColors[(int)newCard.faction];
		}

		myAttackText.text = (gm.GetCardAttackByLevel(newCard) + newCard.attackBonus).ToString();
		myDefenseText.text = (gm.GetCardDefenseByLevel(newCard) + newCard.defenseBonus).ToString();
	}

	/// <summary>
	/// A cell under a creature holds a CreaturePart card, so no other card can go there; clearing
	/// it gives the cell a blank card again.
	/// </summary>
	public void SetCreaturePartStatus(bool isCreaturePart)
	{
		Card partCard = new Card();
		partCard.cardType = isCreaturePart ? CardType.CreaturePart : CardType.None;
		ChangeCard(partCard);
	}

	public void ResetCreatureCardAndOutline()
	{
		myCreatureCardImage.gameObject.SetActive(false);
		myCreatureCardImage.rectTransform.sizeDelta = cellSize;
		HighlightSlot(false, false, 0, 0);
	}

	/// <summary>
	/// A creature highlight covers the whole footprint the creature would take from this cell.
	/// </summary>
	public void HighlightSlot(bool highlight, bool isCreature, int height, int width)
	{
		myHighlightImage.gameObject.SetActive(highlight);
		if (highlight && isCreature)
		{
			myHighlightImage.rectTransform.sizeDelta = new Vector2(cellSize.x * width, cellSize.y * height);
		}
		else
		{
			myHighlightImage.rectTransform.sizeDelta = cellSize;
		}
	}

	public Vector3 GetRemoveButtonPos()
	{
		return removeButtonAnchor.position;
	}
}
