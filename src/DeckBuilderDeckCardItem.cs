/*
 * Drives one card slot in the deck builder list. ChangeCard stores the card and sets its look by
 * type (creature, character or stack card), including a sleep countdown and wake cost for resting
 * creatures. It must run before the IsPlaceable and CurrentStackCardQuantity setters, which read
 * myCard. Each frame, Update turns off every cached graphic and the button while the slot is
 * off-screen, turns them back on when it returns, and ticks the sleep countdown. Clicks are
 * forwarded to the deck builder managers. The tutorial methods save the slot's colours and restore
 * them later.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class DeckBuilderDeckCardItem : MonoBehaviour
{
	/// <summary>
	/// Translucent tints for the used overlay, one per faction, plus a darker tint at quarter alpha
	/// for stack cards.
	/// </summary>
	public static Color usedMischiefColor = new Color(0.337f, 0.431f, 0.278f, 0.5f);
	public static Color usedMiseryColor = new Color(0.259f, 0.349f, 0.557f, 0.5f);
	public static Color usedMayhemColor = new Color(0.569f, 0.231f, 0.220f, 0.5f);
	public static Color usedStackCardColor = new Color(0.1f, 0.1f, 0.1f, 0.25f);

	[HideInInspector]
	public Card myCard;
	public Image myCardImage;
	public GameObject myCreatureCardImageMask;
	public GameObject alignCreatureCardPanel;
	public Image myCreatureCardImage;
	public Image myCreatureEyesImage;
	public Image myBorder;
	public Image myRangeBox;
	public Image myRangeIcon;
	public Text myRangeLevelText;
	public Button myButton;
	public RarityStarsManager myRarityStars;
	public RectTransform myRectTransform;
	public CreatureHeartsManager myCreatureHearts;
	public Text myStackCardQuantityText;
	public GameObject myStackCardFillImage;
	public Image myUsedImage;
	public GameObject myCreatureInfoBox;
	public Image myCreatureShapeImage;
	public Text myCreatureLevelText;
	public GameObject myWakeningBar;
	public Transform notEnoughCurrencyAnchor;
	public Text myWakeningTimeText;
	public Text myCreatureDurabilityText;
	public Text myCreatureWakeCostText;
	public GameObject myDurabilityObject;
    private int currentStackCardQuantity;
	/// <summary>
	/// Multiplying white by 0.5 scales all four channels, so this colour both darkens the image and
	/// makes it half transparent.
	/// </summary>
	private Color unplaceableColor = Color.white * 0.5f;
	private bool isPlaceable;

	private bool isCreatureWakening;

	private Color tutorialInactiveColor = new Color(1f, 1f, 1f, 0.2f);
	private Color tutorialInactiveBorderColor = new Color(0f, 0f, 0f, 0.5f);

	/// <summary>
	/// Filled by TutorialSetAsInactiveCard and put back by TutorialSetAsActiveCard.
	/// </summary>
	private Color tutorialBufferedCardColor;
	private Color tutorialBufferedBorderColor;
	private Color tutorialBufferedUsedImageColor;

	/// <summary>
	/// True means the normal look. It guards both tutorial methods so a second call cannot
	/// overwrite the saved colours.
	/// </summary>
	private bool tutorialIsActive = true;
	private Vector2 rangeBoxOrigSize = new Vector2(40f, 40f);
	/// <summary>
	/// Non-stack cards double the range box width to make room for the level text.
	/// </summary>
	private Vector2 rangeBoxStretchedSize = new Vector2(80f, 40f);

	#region Events

	void Update()
	{
		CheckOutOfBounds();

		if(isCreatureWakening)
		{
			TickAwakeningTimer();
		}
	}

    #endregion

	#region Properties

    /// <summary>
    /// The setter changes the display only for stack cards. It keeps the image's RGB and takes the
    /// alpha from GameManager.GetStackCardVisibility for the new quantity.
    /// </summary>
    public int CurrentStackCardQuantity
    {
        get { return currentStackCardQuantity; }
        set 
        { 
            currentStackCardQuantity = value;
			if(myCard.cardType == CardType.StackCard)
			{
				myStackCardQuantityText.gameObject.SetActive(true);
				myStackCardFillImage.SetActive(true);
			    myStackCardQuantityText.text = currentStackCardQuantity.ToString ();
				myCardImage.color = new Color(myCardImage.color.r, myCardImage.color.g, myCardImage.color.b, SingletonPersistent<GameManager>.Instance.GetStackCardVisibility(currentStackCardQuantity));
			}
        }
    }

	/// <summary>
	/// Creatures skip the colour change because ChangeCard disables myCardImage for them; only the
	/// used overlay toggles.
	/// </summary>
	public bool IsPlaceable
	{
		get { return isPlaceable; }
		set 
		{ 
			isPlaceable = value;

			if(isPlaceable)
			{
				myUsedImage.gameObject.SetActive(false);

				if(myCard.cardType != CardType.Creature)
				{
					myCardImage.color = Color.white;
				}
			}
			else
			{
				myUsedImage.gameObject.SetActive(true);
				SetUsedSprite();

				if(myCard.cardType != CardType.Creature)
				{
					myCardImage.color = unplaceableColor;
				}
			}
		}
	}

	#endregion

	
	#region Public
	/// <summary>
	/// Cached in Awake and refreshed at the end of ChangeCard, then switched on and off as a group
	/// by CheckOutOfBounds.
	/// </summary>
	public UnityEngine.UI.MaskableGraphic[] uiGraphics;
    public bool isHidden;
	public EvolutionDotManager evolutionDotManager;

    void Awake()
    {
        uiGraphics = GetComponentsInChildren<UnityEngine.UI.MaskableGraphic>();
        isHidden = false;
        // Replaces any button assigned in the Inspector with this object's own Button.
        myButton = GetComponent<Button>();
    }

	/// <summary>
	/// The stack card check runs first, whatever the faction. A faction matching none of the
	/// branches keeps the previous overlay colour.
	/// </summary>
	public void SetUsedSprite()
	{
		if(myCard.cardType == CardType.StackCard)
		{
			myUsedImage.color = usedStackCardColor;
		}
		else if(myCard.faction == FactionType.Misery)
		{
			myUsedImage.color = usedMiseryColor;
		}
		else if(myCard.faction == FactionType.Mayhem)
		{
			myUsedImage.color = usedMayhemColor;
		}
		else if(myCard.faction == FactionType.Mischief)
		{
			myUsedImage.color = usedMischiefColor;
		}
	}
	
	/// <summary>
	/// Resets the range box, level text, stars and hearts first so nothing from the previous card
	/// carries over.
	/// </summary>
	public void ChangeCard(Card newCard)
	{
		myCard = newCard;

		myRangeBox.rectTransform.sizeDelta = rangeBoxOrigSize;
		myRangeLevelText.gameObject.SetActive(false);
		myRarityStars.ClearRarityStars();

		if(myCreatureHearts != null)
		{
			myCreatureHearts.ClearCreatureHearts();
		}

		if(myCard.cardType == CardType.Creature)
		{
			myCreatureCardImage.sprite = Resources.Load("CardImages/PVP_" + newCard.fileName + "_1", typeof(Sprite)) as Sprite;
			myBorder.enabled = true;
			myBorder.color = GameManager.creatureCardColor;
			myRangeBox.enabled = false;
			myRangeIcon.enabled = false;
			myCardImage.enabled = false;
			myCreatureInfoBox.SetActive(true);
			myCreatureCardImageMask.SetActive(true);
			myCreatureInfoBox.GetComponent<Image>().color = GameManager.creatureCardColor;

			myCreatureDurabilityText.text = myCard.level.ToString();

			// Rest time is deckCost × creatureDurabilityMinutesToRefill × 60 seconds, minus the
			// seconds since sleep. For example, a cost of 3 with 10 minutes per point gives 1800
			// s, and 600 s elapsed leaves 1200 s, shown as "0:20:00".
			TimeSpan timeSinceSleep = DateTime.UtcNow - myCard.sleep;
			int secondsUntilAwake = (myCard.deckCost * SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill * 60) - (int)timeSinceSleep.TotalSeconds;
			myWakeningTimeText.text = (secondsUntilAwake / 3600).ToString("D1") + ":" + ((secondsUntilAwake / 60) % 60).ToString("D2") + ":" + (secondsUntilAwake % 60).ToString("D2");

			// A creature counts as sleeping only while time remains and its durability is zero;
			// otherwise the durability display is shown instead.
			if(secondsUntilAwake > 0 && myCard.creatureDurability == 0)
			{
				myDurabilityObject.SetActive(false);

				ShowCreatureRestTime (true);

				isCreatureWakening = true;
			
				// The cost is the remaining whole minutes times creatureWakeCostPerMinute. For
				// example, (10 × 3) − 10 elapsed = 20 minutes, and at 2 per minute that gives 40.
				// The elapsed minutes are truncated, so a partial minute still counts as
				// remaining.
				int cost = (SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill * myCard.deckCost) - (int)timeSinceSleep.TotalMinutes;
				cost *= SingletonPersistent<GameManager>.Instance.creatureWakeCostPerMinute;
				myCreatureWakeCostText.text = cost.ToString();
				
				myCreatureEyesImage.gameObject.SetActive(true);
				myCreatureEyesImage.sprite = Resources.Load("CardImages/PVP_Sleeping_Eyes_" + newCard.fileName, typeof(Sprite)) as Sprite;
			}
			else
			{
				myDurabilityObject.SetActive(true);
				ShowCreatureRestTime(false);
				myCreatureEyesImage.gameObject.SetActive(false);
			}

			// Shape sprite index 0 is 2×2, 1 is 2×1 and 2 is 1×2; any other size keeps the
			// previous sprite.
			if(myCard.creatureWidth == 2 && myCard.creatureHeight == 2)
			{
				myCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[0];
			}
			else if(myCard.creatureWidth == 2 && myCard.creatureHeight == 1)
			{
				myCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[1];
			}
			else if(myCard.creatureWidth == 1 && myCard.creatureHeight == 2)
			{
				myCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[2];
			}

			myCreatureLevelText.text = myCard.level.ToString();

			myCreatureHearts.DisplayCreatureHearts(myCard.creatureDurability, myCard.level);

			// The horizontal offset comes from DeckBuilderUIManager's table, indexed by cardID.
			alignCreatureCardPanel.transform.localPosition = new Vector3(DeckBuilderUIManager.Instance.creatureCardFromCenterOffset[newCard.cardID], 0, 0);
		}
		else
		{
			if(myCard.cardType == CardType.Character)
			{
				myRarityStars.DisplayRarityStars(newCard.rarity);
				if (evolutionDotManager != null)
				{				
					evolutionDotManager.SetColors(newCard.faction, newCard.evolution);
				}
			}

			myCardImage.enabled = true;
			myCreatureEyesImage.gameObject.SetActive(false);
			myCreatureCardImageMask.SetActive(false);
			myBorder.enabled = true;
			myRangeBox.enabled = true;
			myRangeIcon.enabled = true;
			// The range enum's integer value indexes rangeIconSprites directly.
			myRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)newCard.range];
			myCreatureInfoBox.SetActive(false);

			if(myCard.cardType == CardType.StackCard)
			{
				myBorder.color = GameManager.stackCardColor;
				myRangeBox.color = GameManager.stackCardColor;
				myRangeBox.rectTransform.sizeDelta = rangeBoxOrigSize;
				myRangeLevelText.gameObject.SetActive(false);
				myCardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[myCard.cardID];
			}
			else
			{
				myBorder.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)newCard.faction];
				myRangeBox.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)newCard.faction];
				myRangeBox.rectTransform.sizeDelta = rangeBoxStretchedSize;
				myRangeLevelText.gameObject.SetActive(true);
				myRangeLevelText.text = newCard.level.ToString();
				myCardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[myCard.cardID];
			}
		}

        // GetComponentsInChildren skips inactive objects by default, so the cache is rebuilt after
        // the SetActive calls above to include the children that were just turned on.
        uiGraphics = GetComponentsInChildren<MaskableGraphic>();
	}

	#endregion

	#region Private

	/// <summary>
	/// A slot is off-screen when it is more than 1.55 widths past the left edge, or more than one
	/// width past the right edge. For example, with a width of 100 it is hidden when x &lt; −155 or
	/// x &gt; Screen.width + 100.
	/// </summary>
	bool IsOutsideScreen()
	{
		Vector3 pos = transform.position;
		return (pos.x < -myRectTransform.rect.width * 1.55f) 
			|| (transform.position.x - myRectTransform.rect.width > Screen.width);
	}

	/// <summary>
	/// isHidden makes each branch run only on a change of state, not every frame.
	/// </summary>
	public void CheckOutOfBounds()
	{
		if(IsOutsideScreen() && !isHidden)
		{
			ShowRarity(false);
			foreach(UnityEngine.UI.MaskableGraphic uiGraphic in uiGraphics)
			{
				if(uiGraphic != null)
				{
					uiGraphic.enabled = false;
				}
			}

			isHidden = true;
			myButton.enabled = false;
		}
		else if(!IsOutsideScreen() && isHidden)
		{
			ShowRarity(true);
			foreach(UnityEngine.UI.MaskableGraphic uiGraphic in uiGraphics)
			{
				if(uiGraphic != null)
				{
					uiGraphic.enabled = true;
				}
			}
			isHidden = false;

            // Re-enabling every graphic would also turn on myCardImage, the range box and the
            // range icon, which creatures keep off, and the used image that the tutorial turned off.
            if(myCard.cardType == CardType.Creature)
            {
                myCardImage.enabled = false;
                myRangeBox.enabled = false;
                myRangeIcon.enabled = false;
            }
            if(!tutorialIsActive)
            {
                myUsedImage.enabled = false;
            }

			myButton.enabled = true;
		}
	}

	public void ShowRarity(bool show)
	{
		myRarityStars.gameObject.SetActive(show);
	}

	/// <summary>
	/// Also starts or stops the per-frame countdown in Update.
	/// </summary>
	public void ShowCreatureRestTime(bool show)
	{
		myWakeningBar.SetActive (show);
		isCreatureWakening = show;
	}

	/// <summary>
	/// When the countdown ends or durability returns, only the bar is hidden; isCreatureWakening
	/// stays set, so the check repeats every frame.
	/// </summary>
	void TickAwakeningTimer()
	{
		TimeSpan timeSinceSleep = DateTime.UtcNow - myCard.sleep;
		int secondsUntilAwake = (myCard.deckCost * SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill * 60) - (int)timeSinceSleep.TotalSeconds;

		if(secondsUntilAwake > 0 && myCard.creatureDurability == 0)
		{
			myWakeningTimeText.text = (secondsUntilAwake / 3600).ToString("D1") + ":" + ((secondsUntilAwake / 60) % 60).ToString("D2") + ":" + (secondsUntilAwake % 60).ToString("D2");
		}
		else
		{
			myWakeningBar.SetActive(false);
		}
	}

	public void OnClick()
	{
		DeckBuilderUIManager.Instance.DeckCardSelected(this);
	}

	public void CreatureWakeButtonPressed()
	{
		DeckBuilderUIManager.Instance.CreatureWake(this, notEnoughCurrencyAnchor);
	}

	#endregion

	#region Events

	public void OnTutorialClick()
	{
		// Broadcasts to every PlayMaker state machine so the tutorial can move to its next step.
		PlayMakerFSM.BroadcastEvent("DeckBuilderCardSelected");
	}

	public void OnGuidedDeckBuilderClicked()
	{
		GuidedDeckBuilderUIManager.Instance.DeckCardSelected(this);

		PlayMakerFSM.BroadcastEvent("DeckCardSelected");
	}

	#endregion

	#region Tutorial

	public void TutorialSetAsInactiveCard()
	{
		if(!tutorialIsActive)
		{
			return;
		}

		// Copies the current colours before they are overwritten with the dimmed tutorial colours
		// below.
		tutorialBufferedCardColor = new Color(myCardImage.color.r, myCardImage.color.g, myCardImage.color.b, myCardImage.color.a);
		tutorialBufferedBorderColor = new Color(myBorder.color.r, myBorder.color.g, myBorder.color.b, myBorder.color.a);
		tutorialBufferedUsedImageColor = new Color(myUsedImage.color.r, myUsedImage.color.g, myUsedImage.color.b, myUsedImage.color.a);

		myBorder.color = tutorialInactiveBorderColor;
		myRangeBox.color = tutorialInactiveBorderColor;
		myCardImage.color = tutorialInactiveColor;
		myUsedImage.color = tutorialInactiveColor;
		// Keeps the icon's RGB and takes only the alpha (0.5) from the inactive border colour.
		myRangeIcon.color = new Color(myRangeIcon.color.r, myRangeIcon.color.g, myRangeIcon.color.b, tutorialInactiveBorderColor.a);
		myUsedImage.enabled = false;
		tutorialIsActive = false;
	}
	
	public void TutorialSetAsActiveCard()
	{       
		if(tutorialIsActive)
		{
			return;
		}
		
		myCardImage.color = tutorialBufferedCardColor;
		myBorder.color = tutorialBufferedBorderColor;
		myRangeBox.color = tutorialBufferedBorderColor;
		myUsedImage.color = tutorialBufferedUsedImageColor;
		// The range icon goes back to plain white rather than to a saved colour.
		myRangeIcon.color = Color.white;
		myUsedImage.enabled = true;
		tutorialIsActive = true;
	}

	#endregion
}
