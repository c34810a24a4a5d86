/*
 * Runs the deck builder screen. It builds a formation grid of slot items from the saved formation
 * and fills a scrolling deck with items for character, stack and creature cards. The player moves
 * cards between the two through a single detail panel. Selection state lives in shared fields
 * (mode, current card, deck item, target slot, pending stack count): ShowCardDetails and
 * FormationGridSlotSelected set them, and closing the panel clears them. A pass counter hides the
 * loading screen once the grid and the three deck passes finish, saving writes the slots back to
 * GameManager, and the same class drives the guided tutorial's tip buttons and the help panels.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;

public class DeckBuilderUIManager : Singleton<DeckBuilderUIManager>
{
    /// <summary>
    /// Records what the detail panel shows: None when closed, DeckCard when a deck item was picked
    /// and may be placed, FormationCard when a filled slot was picked and may be edited or removed.
    /// Stack quantity changes and the remove button depend on it.
    /// </summary>
    public enum DetailPanelMode
    {
        None = 0,
        DeckCard,
        FormationCard
    }

    public GameObject deckBuilderPanel;
    public GameObject sortPanel;
    public GameObject formationSlotItemPrefab;
    public Transform formationGridObject;
    public Text currentFormationDeckCost;
    public Text maxFormationDeckCost;
    public Text formationAttack;
    public Text formationDefense;

    /// <summary>
    /// Every slot item in row-major creation order, so index i*formationColumns + j holds grid cell
    /// (i, j); saving relies on this order.
    /// </summary>
    [HideInInspector]
    public List<DeckBuilderFormationSlotItem> formationSlots;
    /// <summary>
    /// Slot the current action targets; set on placement or formation selection and cleared when
    /// the panel closes or a placement is refused.
    /// </summary>
    private DeckBuilderFormationSlotItem currentFormationSlot;
    /// <summary>
    /// The same slot items as formationSlots, addressed by row and column so creature footprints
    /// can be checked and marked cell by cell.
    /// </summary>
    private DeckBuilderFormationSlotItem[,] currentFormation;

    public GameObject deckCardItemPrefab;
    public GameObject deckCardLayoutGroup;
    public ScrollRect deckScrollRect;
    private GridLayoutGroup deckCardGridScript;
    /// <summary>
    /// Number of passes before loading ends: one for the formation grid plus three PopulateDeck
    /// calls.
    /// </summary>
    private int gridsToPopulate = 4;
    private DeckBuilderDeckCardItem currentDeckCard;
    private List<GameObject> deckCardItems;
    /// <summary>
    /// Sort applied to characters when the deck is built and reused by RefreshSort.
    /// </summary>
    private SortType deckSortType = SortType.Level;
    /// <summary>
    /// Deck item components matching deckCardItems one for one; lookups compare their Card by
    /// reference.
    /// </summary>
    [HideInInspector]
    public List<DeckBuilderDeckCardItem> deckCards;

    [Header("Card Detail View")]
    public GameObject cardDetailPanel;
    public Image cardDetailCardImage;
    public GameObject cardDetailCreatureCardMask;
	public GameObject movingPanelForCreatureImages;
    public Image cardDetailCreatureCardImage;
    public Image cardDetailCreatureEyesImage;
    /// <summary>
    /// Horizontal offsets indexed by a creature's cardID, so it needs an entry for every creature
    /// ID shown.
    /// </summary>
    public float[] creatureCardFromCenterOffset;
    public Image cardDetailBorder;
    public Image cardDetailRangeBox;
    public Image cardDetailRangeIcon;
    public Text cardDetailName;
    public Text cardDetailSkill;
    public Text cardDetailSkillHeader;
    public GameObject cardDetailStackCardPanel;
    public Text cardDetailStackCardQuantity;
    public GameObject cardDetailStackCardPlusButton;
    public GameObject cardDetailStackCardMinusButton;
    public GameObject cardDetailRemoveButton;
    public Text cardDetailAttack;
    public Text cardDetailDefense;
    public Text cardDetailRange;
    public Text cardDetailDeckCost;
    public Text cardDetailLevel;
    public Image[] cardDetailRarityStars;
    public EvolutionDotManager cardDetailEvolutionDotManager;
    public GameObject cardDetailCreatureInfoBox;
    public Image cardDetailCreatureShapeImage;
    public Text cardDetailCreatureLevelText;
    public GameObject enhanceCardButton;
    public CreatureHeartsManager cardDetailCreatureHearts;
    public GameObject cardDetailCreatureAwakeningTab;
    public Text cardDetailAwakeningText;
    public Text cardDetailDurability;

    [Header("Card Full Screen View")]
    public GameObject cardFullScreenPanel;
    public Image cardFullScreenImage;
    public Text cardFullScreenName;
    public Text cardFullScreenDescription;

    /// <summary>
    /// Passes finished since the last ShowDeckBuilder, compared against gridsToPopulate.
    /// </summary>
    private int gridsPopulated;
    private Card currentCard;
    /// <summary>
    /// In DeckCard mode, the copies of the selected stack card held by the panel and not yet in a
    /// slot; in FormationCard mode, the selected slot's count. Pending copies are subtracted from
    /// the deck item's free count and added back when the panel is backed out of.
    /// </summary>
    private int currentDetailStackCardQuantity;
    /// <summary>
    /// Set to Character when the builder opens and passed to SetActiveDeck; UpdateFormationStats
    /// refreshes stack counts only while it is StackCard.
    /// </summary>
    private CardType currentCardDeckType;
    /// <summary>
    /// Set by any placement, removal or quantity change; decides whether leaving asks to save.
    /// </summary>
    private bool changesMadeToFormation;
    private DetailPanelMode currentDetailMode;
    /// <summary>
    /// Deck item awaiting a wake reply from CreatureWake, read in CreatureWakeResult.
    /// </summary>
    private DeckBuilderDeckCardItem currentCreatureItemToWake;

    public GameObject deckSavePanel;

    public GameObject removeCardPanel;

    [Header("Other")]
    public GameObject formationHelpPanel;

    public GameObject helpOptionsPanel;

    public RectTransform helpOptionPanelRectTransform;
    /// <summary>
    /// Help options sizes and positions for the three aspect bands chosen in
    /// HelpOptionsButtonPressed.
    /// </summary>
    private Vector2 helpOptionsWidthPhone = new Vector2(750, 275);
    private Vector2 helpOptionsWidthTablet = new Vector2(440, 275);
    private Vector2 pivotBottomRight = new Vector2(1, 0);
    private Vector2 pivotMiddleCenter = new Vector2(0.5f, 0.5f);
    private Vector2 helpOptionsPositionPhone = new Vector2(0f, -511f);
    private Vector2 helpOptionsPositionTablet23 = new Vector2(170f, -465f);
    private Vector2 helpOptionsPositionTablet34 = new Vector2(225f, -465f);

    [Header("Category Stuff")]
    public Image characterIconImage;
    public Image creatureIconImage;
    public Image stackIconImage;
    public Sprite characterIconOn;
    public Sprite characterIconOff;
    public Sprite creatureIconOn;
    public Sprite creatureIconOff;
    public Sprite stackIconOn;
    public Sprite stackIconOff;
    public Image[] rangeGridSlotItems;
    public Text characterText;
    public Text creatureText;
    public Text stackText;

    [Header("Help Boxes")]
    public HelpBoxItemComponents[] helpBoxItems;

    /// <summary>
    /// Lists are created here so the populate coroutines and the clear methods can use them from
    /// the first call. The detail and stack panels start hidden with the mode at None, and the tip
    /// buttons start grey until ForceShowTips colors them.
    /// </summary>
    void Awake ()
	{
        deckCardItems = new List<GameObject>();
        formationSlots = new List<DeckBuilderFormationSlotItem>();
        deckCards = new List<DeckBuilderDeckCardItem>();
        cardDetailStackCardPanel.SetActive(false);
        cardDetailPanel.SetActive(false);
        currentDetailMode = DetailPanelMode.None;
        helpOptionsPanel.SetActive(false);
        deckCardGridScript = deckCardLayoutGroup.GetComponent<GridLayoutGroup>();

        infoButtonImage.color = StyleSheet.Instance.mainTextColor();

        tipButton1Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
        tipButton2Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
        tipButton3Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
        tipButton4Image.color = StyleSheet.Instance.DisabledDarkGreyColor();

        currentKilleTipSignal.SetActive(false);
    }

    void FixedUpdate()
    {
    }

    /// <summary>
    /// The handler is attached only while this component is enabled; OnDisable detaches it so a
    /// disabled manager does not react.
    /// </summary>
    void OnEnable()
    {
        GameManager.onIsConnected += ConnectionStatusChanged;
    }

    void OnDisable()
    {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

   

	/// <summary>
	/// Escape on the open builder closes the detail panel first and leaves the builder only when no
	/// detail is open. While the full-screen upgrade results panel is up with the detail open,
	/// Escape does nothing here.
	/// </summary>
	void LateUpdate()
	{
		if(GameManager.Instance.IsMainGameplayScene)
		{
			if(Input.GetKeyDown( KeyCode.Escape ) && deckBuilderPanel.activeSelf)
			{
				if(cardDetailPanel.activeSelf && !(FullScreenUpgradeableUIManager.Instance.resultsPanel.activeSelf))
				{
					CardDetailBackButtonPressed();
				}else if(!cardDetailPanel.activeSelf)
				{
					DeckBuilderBackButtonPressed();
				}
			}
		}
	}

    /// <summary>
    /// Losing the connection sends the UI back to Home, leaving the builder without the save
    /// prompt.
    /// </summary>
    void ConnectionStatusChanged(bool isConnected)
    {
        if (!isConnected)
        {
            UIManager.Instance.ChangeUIState(UIStateType.Home, true, true);
        }
    }

    /// <summary>
    /// Showing resets the loading counters and starts both population coroutines with the character
    /// tab selected. Hiding closes the detail panel and destroys every slot and deck item, so each
    /// showing rebuilds from GameManager data. The pending stack quantity is zeroed either way.
    /// </summary>
    public void ShowDeckBuilder(bool show)
    {
        deckBuilderPanel.SetActive(show);
        currentDetailStackCardQuantity = 0;
        if (show)
        {

            
            ForceShowTips();
            // The loading screen stays up until CheckIfDeckBuilderLoadingComplete counts four
            // finished passes.
            LoadingScreenUIManager.Instance.Loading(true);
            gridsPopulated = 0;
            gridsToPopulate = 4;
            StartCoroutine(PopulateFormationGrid(GameManager.Instance.playerFormationCards));

            currentCardDeckType = CardType.Character;

            StartCoroutine(PopulateEntireDeck());

            // Starts clean, so backing out right away skips the save prompt.
            changesMadeToFormation = false;
        }
        else
        {
            ShowCardDetailPanel(false);
            ClearFormation();
            ClearDeck();
        }
    }

    /// <summary>
    /// Reads cardFormation in row-major order through a running index, so it needs at least
    /// formationRows*formationColumns entries; with 3 columns, cell (1, 2) reads entry 5. Each
    /// entry's cardIndex points into the current deck array for its type.
    /// </summary>
    IEnumerator PopulateFormationGrid(PlayerFormationCard[] cardFormation)
    {
        // Waits for the end of the frame before creating slots.
        yield return new WaitForEndOfFrame();
        currentFormation = new DeckBuilderFormationSlotItem[GameManager.Instance.formationRows, GameManager.Instance.formationColumns];
        int iterator = 0;
        List<DeckBuilderFormationSlotItem> creatureList = new List<DeckBuilderFormationSlotItem>();
        for (int i = 0; i < GameManager.Instance.formationRows; i++)
        {
            for (int j = 0; j < GameManager.Instance.formationColumns; j++)
            {
                GameObject newCard = Instantiate(formationSlotItemPrefab);
                newCard.transform.SetParent(formationGridObject, false);
                DeckBuilderFormationSlotItem newCardSlotItem = newCard.GetComponent<DeckBuilderFormationSlotItem>();
                newCardSlotItem.ChangeGridPosition(new GridPosition(i, j));

                if (cardFormation[iterator].cardType == CardType.Character)
                {
                    newCardSlotItem.ChangeCard(GameManager.Instance.currentCharacterDeck[cardFormation[iterator].cardIndex]);
                }
                else if (cardFormation[iterator].cardType == CardType.Creature)
                {
                    newCardSlotItem.ChangeCard(GameManager.Instance.currentCreatureDeck[cardFormation[iterator].cardIndex]);
                    creatureList.Add(newCardSlotItem);
                }
                else if (cardFormation[iterator].cardType == CardType.StackCard)
                {
                    newCardSlotItem.ChangeCard(GameManager.Instance.currentStackCardDeck[cardFormation[iterator].cardIndex]);
                    // Stack slots also take their saved copy count.
                    newCardSlotItem.CurrentStackCardQuantity = cardFormation[iterator].cardQuantity;
                }
                else if (cardFormation[iterator].cardType == CardType.None)
                {
                    // Empty cells get a fresh blank Card of type None.
                    Card blankCard = new Card();
                    blankCard.cardType = CardType.None;
                    newCardSlotItem.ChangeCard(blankCard);
                }

                currentFormation[i, j] = newCardSlotItem;
                formationSlots.Add(newCardSlotItem);

                iterator++;
            }
        }
        // Creature footprints are marked only after the loop, because the cells to the right of
        // and below a creature's anchor do not exist yet when the anchor itself is built.
        if (creatureList.Count > 0)
        {
            foreach (var slot in creatureList)
            {
                ToggleAvailabilityOnCreaturePieces(slot, true);
            }
        }
        // Counts as one of the four loading passes.
        gridsPopulated++;
        CheckIfDeckBuilderLoadingComplete();
    }

    /// <summary>
    /// Each slot resets its creature card and outline before being destroyed. Destroy takes effect
    /// at the end of the frame, while the list is emptied at once.
    /// </summary>
    private void ClearFormation()
    {
        foreach (var formationSlot in formationSlots)
        {
			formationSlot.ResetCreatureCardAndOutline();
            Destroy(formationSlot.gameObject);
        }
        formationSlots.Clear();
    }

    /// <summary>
    /// Builds deck items for all three types, with characters shown and the rest hidden, then lets
    /// SetActiveDeck show the current tab. Each PopulateDeck call counts as one loading pass.
    /// </summary>
    IEnumerator PopulateEntireDeck()
    {
        yield return new WaitForEndOfFrame();
        if (GameManager.Instance.IsTutorialScene)
        {
            // The tutorial keeps the character deck in its stored order; elsewhere characters are
            // sorted by deckSortType, highest first.
            PopulateDeck(GameManager.Instance.currentCharacterDeck, true, deckCardItemPrefab);
        }
        else
        {
            PopulateDeck(GameManager.Instance.SortCardArray(GameManager.Instance.currentCharacterDeck, deckSortType, SortOrder.Descending), true, deckCardItemPrefab);
        }
        // Stack and creature items are created hidden until SetActiveDeck shows their tab.
        PopulateDeck(GameManager.Instance.currentStackCardDeck, false, deckCardItemPrefab);
        PopulateDeck(GameManager.Instance.currentCreatureDeck, false, deckCardItemPrefab);

        SetActiveDeck(currentCardDeckType);
        // The scroll position is reset a frame later so it applies after the layout group has
        // placed the new items.
        yield return new WaitForEndOfFrame();
        deckScrollRect.horizontalNormalizedPosition = 0f;
        yield return null;
    }

	/// <summary>
	/// Sets the sort to Level, destroys the deck items and rebuilds them through the coroutine,
	/// then marks cards already in the formation as not placeable.
	/// </summary>
	public void SortDeckTEST()
	{
		deckSortType = SortType.Level;

		ClearDeck();
		
		StartCoroutine(PopulateEntireDeck());
		UpdateDeckCardsPlaceability();
	}

	/// <summary>
	/// Reapplies the current sort to the visible tab, but only while the builder is open.
	/// </summary>
	public void RefreshSort()
	{
		if (this.deckBuilderPanel.activeSelf)
			SortDeckBy(deckSortType.ToString());
	}

	/// <summary>
	/// Parses the sort name into SortType; an unknown name logs a warning and returns with the sort
	/// and panel unchanged. Otherwise the sort panel closes, and only the active deck items,
	/// gathered last child first, go to SortCardsInGrid in descending order, so hidden tabs stay
	/// unsorted.
	/// </summary>
	public void SortDeckBy(string sortName)
	{
        SortType sortType = SortType.None;
        try
        {
            sortType = (SortType)System.Enum.Parse(typeof(SortType), sortName);
        }
        catch(System.Exception)
        {
            Debug.LogWarning("Warning! The sorting id " + sortName + " was not found!");
            return;
        }

        deckSortType = sortType;

		ShowSortPanel(false);

		List<CardGridTransform> temp = new List<CardGridTransform>();

        for (int i = deckCardLayoutGroup.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = deckCardLayoutGroup.transform.GetChild(i);
            Card card = child.GetComponent<DeckBuilderDeckCardItem>().myCard;

            if (child.gameObject.activeSelf)
            {
                temp.Add(new CardGridTransform(card, child));
            }
        }

        GameManager.Instance.SortCardsInGrid(temp, deckSortType, SortOrder.Descending);
    }

	public void ShowSortPanel(bool show)
	{
		sortPanel.SetActive(show);
	}

    /// <summary>
    /// Runs after each pass. Once the count reaches the target, the loading screen hides, stack
    /// counts are set from the formation, and the completion event is broadcast.
    /// </summary>
    void CheckIfDeckBuilderLoadingComplete()
    {
        if (gridsPopulated >= gridsToPopulate)
        {
            LoadingScreenUIManager.Instance.Loading(false);
            UpdateStackCardDeckQuantities();
            //tell playmaker scene is loaded and ready to update the ui
            PlayMakerFSM.BroadcastEvent("DeckBuilderLoadingComplete");
        }
    }

    /// <summary>
    /// Creates one deck item per card, skipping null and None entries. Stack cards stay placeable,
    /// since several slots may share one stack. Any other card already held by a formation slot
    /// (same Card reference) starts as not placeable. Items go into both tracking lists, then the
    /// formation stats refresh and the pass is counted.
    /// </summary>
    void PopulateDeck(Card[] cards, bool isActive, GameObject cardPrefab)
    {
        for (int i = 0; i < cards.Length; i++)
        {
            if (cards[i] == null || cards[i].cardType == CardType.None)
                continue;

            GameObject newCard = Instantiate(cardPrefab);
            newCard.transform.SetParent(deckCardLayoutGroup.transform, false);

            DeckBuilderDeckCardItem deckCardItem = newCard.GetComponent<DeckBuilderDeckCardItem>();
            deckCardItem.ChangeCard(cards[i]);

            deckCardItem.IsPlaceable = true;

            if (cards[i].cardType != CardType.StackCard)
            {
                for (int j = 0; j < formationSlots.Count; j++)
                {
                    if (formationSlots[j].myDeckCard == cards[i])
                    {
                        deckCardItem.IsPlaceable = false;
                        break;
                    }
                }
            }
            newCard.SetActive(isActive);
            deckCardItems.Add(newCard);
            deckCards.Add(deckCardItem);
        }
        UpdateFormationStats();
        gridsPopulated++;
        CheckIfDeckBuilderLoadingComplete();
    }

    /// <summary>
    /// Copies still free for the deck: the owned count minus the copies in every stack slot with
    /// the same cardID. For example, 5 owned with slots holding 2 and 1 leaves 2.
    /// </summary>
    int FindStackCardQuantity(Card stackCard)
    {
        int quantityInFormation = 0;
        for (int i = 0; i < formationSlots.Count; i++)
        {
            if (formationSlots[i].myDeckCard.cardType == CardType.StackCard && formationSlots[i].myDeckCard.cardID == stackCard.cardID)
            {
                quantityInFormation += formationSlots[i].CurrentStackCardQuantity;
            }
        }

        return (stackCard.stackCardQuantity - quantityInFormation);
    }

    /// <summary>
    /// Destroys every deck item object and empties both lists so a rebuild starts fresh.
    /// </summary>
    void ClearDeck()
    {
        for (int i = 0; i < deckCardItems.Count; i++)
        {
            Destroy(deckCardItems[i]);
        }

        deckCardItems.Clear();
        deckCards.Clear();
    }

    /// <summary>
    /// Lets each deck item check whether it has scrolled outside the visible area.
    /// </summary>
    public void OnScroll()
    {
        foreach (var card in deckCards)
        {
            card.CheckOutOfBounds();
        }
    }

    /// <summary>
    /// With unsaved changes the save prompt opens and its buttons finish leaving; otherwise the UI
    /// returns Home directly.
    /// </summary>
    public void DeckBuilderBackButtonPressed()
    {
        if (changesMadeToFormation)
        {
            deckSavePanel.SetActive(true);
        }
        else
        {
            UIManager.Instance.ChangeUIState(UIStateType.Home, true, true);
        }
    }

    /// <summary>
    /// Backing out of a deck stack card returns its pending copies to the deck item so none are
    /// lost; in formation mode the counts already live in the slot.
    /// </summary>
    public void CardDetailBackButtonPressed()
    {
        if (currentDetailMode == DetailPanelMode.DeckCard)
        {
            if (currentDeckCard.myCard.cardType == CardType.StackCard)
            {
                currentDeckCard.CurrentStackCardQuantity += currentDetailStackCardQuantity;
            }
        }
        ShowCardDetailPanel(false);
    }

    public void StackCardPlusButtonPressed()
    {
        ChangeStackCardQuantity(1);
    }

    public void StackCardMinusButtonPressed()
    {
        ChangeStackCardQuantity(-1);
    }

    /// <summary>
    /// Moves one copy at a time between the deck item's free count and the pending or slot count.
    /// In DeckCard mode, a copy is taken only while the item has free copies and pending is below
    /// stackCardMaxQuantity, and one is returned only while pending stays at least 1. FormationCard
    /// mode does the same against the slot's count and also undoes the step if the formation cost
    /// then exceeds the level's capacity. Every call ends by refreshing detail and formation stats.
    /// </summary>
    void ChangeStackCardQuantity(int amount)
    {
        if (currentDetailMode == DetailPanelMode.DeckCard)
        {
            if (amount > 0 && currentDeckCard.CurrentStackCardQuantity > 0)
            {
                if (currentDetailStackCardQuantity < GameManager.Instance.stackCardMaxQuantity)
                {
                    changesMadeToFormation = true;

                    currentDetailStackCardQuantity++;
                    currentDeckCard.CurrentStackCardQuantity -= 1;
                }
                else
                {
                    MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mStackLimit", true);
                }
            }
            else if (amount < 0 && currentDetailStackCardQuantity > 1)
            {
                changesMadeToFormation = true;

                currentDetailStackCardQuantity--;
                currentDeckCard.CurrentStackCardQuantity += 1;
            }
        }
        else if (currentDetailMode == DetailPanelMode.FormationCard)
        {
            if (amount > 0 && currentDeckCard.CurrentStackCardQuantity > 0)
            {
                if (currentFormationSlot.CurrentStackCardQuantity < GameManager.Instance.stackCardMaxQuantity)
                {
                    changesMadeToFormation = true;

                    currentDetailStackCardQuantity++;
                    currentFormationSlot.CurrentStackCardQuantity += 1;
                    currentDeckCard.CurrentStackCardQuantity -= 1;
                    // Cost is checked after the change is applied and rolled back if over; with
                    // capacity 45 and a new total of 46, all three counts return to their old
                    // values.
                    int currentFormationDeckCost = GetFormationStatTotals().deckCost;

                    if (currentFormationDeckCost > GameManager.Instance.GetMaxDeckCapacity(GameManager.Instance.playerStats.currentLevel))
                    {
                        MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNotIncreaseSoulCards", true);

                        currentDetailStackCardQuantity--;
                        currentFormationSlot.CurrentStackCardQuantity -= 1;
                        currentDeckCard.CurrentStackCardQuantity += 1;
                        // Returns before the stats refresh at the end, since the counts are back
                        // where they started.
                        return;
                    }
                }
                else
                {
                    MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mStackLimit", true);
                }
            }
            else if (amount < 0 && currentFormationSlot.CurrentStackCardQuantity > 1)
            {
                changesMadeToFormation = true;

                currentDetailStackCardQuantity--;
                currentFormationSlot.CurrentStackCardQuantity -= 1;
                currentDeckCard.CurrentStackCardQuantity += 1;
            }

        }

        UpdateCardDetailStats();
        UpdateFormationStats();
    }

    /// <summary>
    /// Removes the selected slot's card and closes the detail panel; ChangeCardInFormationSlot
    /// needs currentFormationSlot and currentDeckCard to be set.
    /// </summary>
    public void RemoveButtonPressed()
    {
        ChangeCardInFormationSlot(null);
        ShowCardDetailPanel(false);
    }

    /// <summary>
    /// Stack cards show totals for the pending count: attack and defense are the level value times
    /// the count, cost comes from GetDeckCostOfStack, and the card image's alpha from
    /// GetStackCardVisibility. Other cards show their level value plus bonus, their own cost and
    /// level, with an opaque image.
    /// </summary>
    void UpdateCardDetailStats()
    {
        if (currentCard.cardType == CardType.StackCard)
        {
            cardDetailStackCardQuantity.text = currentDetailStackCardQuantity.ToString();

            cardDetailSkill.text = string.Empty;
            cardDetailSkillHeader.gameObject.SetActive(false);
            cardDetailAttack.text =
                (GameManager.Instance.GetCardAttackByLevel(currentCard) * currentDetailStackCardQuantity).ToString();
            cardDetailDefense.text =
                (GameManager.Instance.GetCardDefenseByLevel(currentCard) * currentDetailStackCardQuantity).ToString();

            cardDetailDeckCost.text = ScriptLocalization.Get(
                "mBattleCost") + " " + GameManager.Instance.GetDeckCostOfStack(currentDetailStackCardQuantity).ToString();
            cardDetailLevel.text = ScriptLocalization.Get("mStackingCard");
            cardDetailCardImage.color = new Color(cardDetailCardImage.color.r,
                cardDetailCardImage.color.g, cardDetailCardImage.color.b,
                GameManager.Instance.GetStackCardVisibility(currentDetailStackCardQuantity));

            // When browsing from the deck with no target slot, empty slots are highlighted only
            // while at least one copy is pending.
            if (currentFormationSlot == null)
            {
                if (currentDetailStackCardQuantity > 0)
                {
                    HighlightAvailableFormationSlots(true, CardType.None);
                }
                else
                {
                    HighlightAvailableFormationSlots(false, CardType.None);
                }
            }
        }
        else
        {
            cardDetailAttack.text =
                (GameManager.Instance.GetCardAttackByLevel(currentCard) + currentCard.attackBonus).ToString();
            cardDetailDefense.text =
                (GameManager.Instance.GetCardDefenseByLevel(currentCard) + currentCard.defenseBonus).ToString();
            cardDetailDeckCost.text = ScriptLocalization.Get("mBattleCost") + " " + currentCard.deckCost.ToString();
            cardDetailLevel.text = ScriptLocalization.Get("mLevel") + " " + currentCard.level.ToString();
            cardDetailCardImage.color = Color.white;
        }
    }

    /// <summary>
    /// Deck mode passes every character deck item sharing the current cardID, so duplicates of one
    /// character can be paged; formation mode passes every character in the formation.
    /// </summary>
    public void ShowCardFullScreenPanel()
    {
        List<Card> cards;
        if (currentDetailMode == DetailPanelMode.DeckCard)
        {
            cards =
                deckCards.Where(x => x.myCard.cardType == CardType.Character)
                    .Where(x => x.myCard.cardID == currentCard.cardID)
                    .Select(x => x.myCard)
                    .ToList();
        }
        else
        {
            cards =
                 formationSlots.Where(x => x.myDeckCard.cardType == CardType.Character).Select(x => x.myDeckCard).ToList();
        }

        FullScreenUpgradeableUIManager.Instance.InitWithCardList(currentCard, FullScreenViewMode.DeckBuilder, cards);
    }

    /// <summary>
    /// Hides the full-screen view and unloads its sprite asset through Resources.
    /// </summary>
    public void CardFullScreenBackButtonPressed()
    {
        cardFullScreenPanel.SetActive(false);
        Resources.UnloadAsset(cardFullScreenImage.sprite as Object);
    }

    /// <summary>
    /// Writes the cost, the capacity for the player's level, and the attack and defense totals to
    /// the header texts. Stack deck counts are recomputed only when currentCardDeckType is
    /// StackCard.
    /// </summary>
    void UpdateFormationStats()
    {
        FormationStats currentFormationStats = GetFormationStatTotals();
        currentFormationDeckCost.text = currentFormationStats.deckCost.ToString();
        maxFormationDeckCost.text =
            GameManager.Instance.GetMaxDeckCapacity(GameManager.Instance.playerStats.currentLevel).ToString();
        formationAttack.text = currentFormationStats.attackTotal.ToString();
        formationDefense.text = currentFormationStats.defenseTotal.ToString();

        if (currentCardDeckType == CardType.StackCard)
        {
            UpdateStackCardDeckQuantities();
        }
    }

    /// <summary>
    /// Sums over every slot. Stack slots add GetDeckCostOfStack of their count, plus base attack
    /// and defense times the count. Character and creature slots add their deck cost and their
    /// level value plus bonus. Empty and creature-part slots add nothing, so a creature counts
    /// once, through its anchor.
    /// </summary>
    FormationStats GetFormationStatTotals()
    {
        FormationStats formationStats = new FormationStats();
        formationStats.deckCost = 0;
        formationStats.attackTotal = 0;
        formationStats.defenseTotal = 0;

        for (int i = 0; i < formationSlots.Count; i++)
        {
            if (formationSlots[i].myDeckCard.cardType == CardType.StackCard)
            {
                formationStats.deckCost += GameManager.Instance.GetDeckCostOfStack(formationSlots[i].CurrentStackCardQuantity);
                formationStats.attackTotal += formationSlots[i].myDeckCard.attack * formationSlots[i].CurrentStackCardQuantity;
                formationStats.defenseTotal += formationSlots[i].myDeckCard.defense * formationSlots[i].CurrentStackCardQuantity;
            }
            else if (formationSlots[i].myDeckCard.cardType == CardType.Character || formationSlots[i].myDeckCard.cardType == CardType.Creature)
            {
                formationStats.deckCost += formationSlots[i].myDeckCard.deckCost;
                formationStats.attackTotal += GameManager.Instance.GetCardAttackByLevel(formationSlots[i].myDeckCard) + formationSlots[i].myDeckCard.attackBonus;
                formationStats.defenseTotal += GameManager.Instance.GetCardDefenseByLevel(formationSlots[i].myDeckCard) + formationSlots[i].myDeckCard.defenseBonus;
            }
        }

        return formationStats;
    }

    /// <summary>
    /// Updates the deck cards placeability after creating/clearing the formation slots
    /// </summary>
    void UpdateDeckCardsPlaceability()
    {
        // Only clears placeability and never restores it; matches are by Card reference, and stack
        // cards are included.
        for (int i = 0; i < formationSlots.Count; i++)
        {
            if (formationSlots[i].myFormationCard.cardType != CardType.None)
            {
                for (int j = 0; j < deckCards.Count; j++)
                {
                    if (deckCards[j].myCard == formationSlots[i].myDeckCard)
                    {
                        deckCards[j].IsPlaceable = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets each stack deck item's shown count to its free copies as computed by
    /// FindStackCardQuantity.
    /// </summary>
    void UpdateStackCardDeckQuantities()
    {
        for (int i = 0; i < deckCards.Count; i++)
        {
            if (deckCards[i].myCard.cardType == CardType.StackCard)
            {
                deckCards[i].CurrentStackCardQuantity = FindStackCardQuantity(deckCards[i].myCard);
            }
        }
    }

    /// <summary>
    /// Copies each slot's deck card into GameManager.playerFormation by grid position and builds a
    /// saved array, sized rows times columns, in slot order. Creature-part cells are saved as None,
    /// so only the anchor cell records the creature, and loading rebuilds the footprint from its
    /// size. Each entry's quantity comes from the slot's stack count.
    /// </summary>
    public void DeckSaveYesButtonPressed()
    {
        PlayerFormationCard[] playerFormation = new PlayerFormationCard[GameManager.Instance.formationRows*GameManager.Instance.formationColumns];
        for (int i = 0; i < formationSlots.Count; i++)
        {
            GameManager.Instance.playerFormation[formationSlots[i].myGridPosition] = formationSlots[i].myDeckCard;
            playerFormation[i] = formationSlots[i].myFormationCard;
            if (playerFormation[i].cardType == CardType.CreaturePart)
            {
                playerFormation[i].cardType = CardType.None;
            }
            playerFormation[i].cardQuantity = formationSlots[i].CurrentStackCardQuantity;
        }
        GameManager.Instance.SavePlayerFormation(playerFormation);

        deckSavePanel.SetActive(false);
        UIManager.Instance.ChangeUIState(UIStateType.Home, true, true);
    }

    /// <summary>
    /// Discards edits by blanking the slots on screen only; GameManager data is untouched, and the
    /// next showing rebuilds the saved formation.
    /// </summary>
    public void DeckSaveNoButtonPressed()
    {
        for (int i = 0; i < formationSlots.Count; i++)
        {
            Card blankCard = new Card();
            blankCard.cardType = CardType.None;
            formationSlots[i].ChangeCard(blankCard);
        }

        deckSavePanel.SetActive(false);
        UIManager.Instance.ChangeUIState(UIStateType.Home, true, true);
    }

    /// <summary>
    /// Places newCard in the target slot, or empties the slot when given null. Placing a stack sets
    /// the slot count to the pending quantity; placing anything else marks its deck item as not
    /// placeable, and a creature also marks its footprint. Removing clears a creature's footprint,
    /// returns stack copies to the deck item, blanks the slot, and makes a non-stack deck item
    /// placeable again. Both branches use currentDeckCard, so it must be the card's deck item.
    /// </summary>
    void ChangeCardInFormationSlot(Card newCard)
    {
        if (currentFormationSlot != null)
        {
            SingletonPersistent<AudioManager>.Instance.deckPlaceCard.Play();

            changesMadeToFormation = true;
            if (newCard != null)
            {
                currentFormationSlot.ChangeCard(newCard);

                if (newCard.cardType == CardType.StackCard)
                {
                    currentFormationSlot.CurrentStackCardQuantity = currentDetailStackCardQuantity;
                }
                else
                {
                    currentDeckCard.IsPlaceable = false;
                }

                if (newCard.cardType == CardType.Creature)
                {
                    ToggleAvailabilityOnCreaturePieces(currentFormationSlot, true);
                }
            }
            else
            {
                if (currentFormationSlot.myDeckCard.cardType == CardType.Creature)
                {
                    ToggleAvailabilityOnCreaturePieces(currentFormationSlot, false);
                }
                else if (currentFormationSlot.myDeckCard.cardType == CardType.StackCard)
                {
                    currentDeckCard.CurrentStackCardQuantity += currentDetailStackCardQuantity;
                }

                Card blankCard = new Card();
                blankCard.cardType = CardType.None;
                currentFormationSlot.ChangeCard(blankCard);

                if (currentDeckCard.myCard.cardType != CardType.StackCard)
                {
                    currentDeckCard.IsPlaceable = true;
                }
            }
            // Writes the slot back into the grid array at its own position.
            currentFormation[currentFormationSlot.myGridPosition.row, currentFormationSlot.myGridPosition.column] = currentFormationSlot;
        }
        else
        {
            Debug.LogError("Unable to change formation slot card");
        }
    }

    /// <summary>
    /// The enhance button is offered only for character cards.
    /// </summary>
    void SetEnhanceButtonVisibility()
    {
        if (currentCard.cardType == CardType.Character)
        {
            enhanceCardButton.SetActive(true);
        }
        else
        {
            enhanceCardButton.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the detail for the picked item, then highlights targets: creatures get the slots their
    /// footprint fits, characters any empty slot, and stack cards empty slots only when copies
    /// remain.
    /// </summary>
    public void DeckCardSelected(DeckBuilderDeckCardItem cardItem)
    {
        ShowCardDetails(true, cardItem);

        SingletonPersistent<AudioManager>.Instance.deckPickUpCard.Play();

        switch (currentDeckCard.myCard.cardType)
        {
            case CardType.Creature:
                HighlightAvailableFormationSlots(true, currentDeckCard.myCard.cardType);
                break;
            case CardType.StackCard:
                if (currentDeckCard.CurrentStackCardQuantity > 0)
                {
                    HighlightAvailableFormationSlots(true, CardType.None);
                }
                break;
            case CardType.Character:
                HighlightAvailableFormationSlots(true, CardType.None);
                break;
        }
    }

    /// <summary>
    /// Selecting a deck item makes it the current deck card in DeckCard mode. For a stack card,
    /// pending starts at 0 and takes one copy if any are free; opening the panel then calls
    /// SetStackCardMaxPlaceable to take more.
    /// </summary>
    public void ShowCardDetails(bool show, DeckBuilderDeckCardItem cardItem)
    {
        if (show)
        {
            // Copies still pending on an open stack card's detail go back to its deck item first.
            if (cardDetailPanel.activeSelf && currentDetailMode == DetailPanelMode.DeckCard && currentDeckCard.myCard.cardType == CardType.StackCard)
            {
                currentDeckCard.CurrentStackCardQuantity += currentDetailStackCardQuantity;
            }
            currentDeckCard = cardItem;
            currentDetailMode = DetailPanelMode.DeckCard;
            currentCard = currentDeckCard.myCard;

            if (currentDeckCard.myCard.cardType == CardType.StackCard)
            {
                currentDetailStackCardQuantity = 0;
                if (currentDeckCard.CurrentStackCardQuantity > 0)
                {
                    ChangeStackCardQuantity(1);
                }
            }
            SetEnhanceButtonVisibility();
            ShowCardDetailPanel(show);
        }
        else
        {
            ShowCardDetailPanel(false);
        }
    }

    /// <summary>
    /// Without highlight, every slot's highlight is cleared and all buttons are re-enabled. For a
    /// creature, each empty slot is tested as the top-left anchor of a height-by-width block: the
    /// block must stay inside the grid, and every cell in it must be empty. For example, a 2-wide
    /// creature anchored in the last column fails when k reaches formationColumns. Other types
    /// highlight every empty slot with buttons enabled.
    /// </summary>
    void HighlightAvailableFormationSlots(bool hightlight, CardType cardType)
    {
        bool isCreature = false;
        if (cardType == CardType.Creature)
            isCreature = true;

        if (!hightlight)
        {
            foreach (var slots in formationSlots)
            {
                slots.HighlightSlot(false, isCreature, 0, 0);
            }
            EnableAllFormationSlotButtons(true);
        }
        else
        {
            if (cardType == CardType.Creature)
            {
                int width = currentDeckCard.myCard.creatureWidth;
                int height = currentDeckCard.myCard.creatureHeight;

                for (int i = 0; i < formationSlots.Count; i++)
                {
                    if (formationSlots[i].myDeckCard.cardType == CardType.None)
                    {
                        bool fits = true;
                        for (int j = formationSlots[i].myGridPosition.row; j < formationSlots[i].myGridPosition.row + height; j++)
                        {
                            if (j >= GameManager.Instance.formationRows)
                            {
                                fits = false;
                                break;
                            }
                            for (int k = formationSlots[i].myGridPosition.column; k < formationSlots[i].myGridPosition.column + width; k++)
                            {
                                if (k >= GameManager.Instance.formationColumns)
                                {
                                    fits = false;
                                    break;
                                }
                                if (currentFormation[j, k].myDeckCard.cardType != CardType.None)
                                {
                                    fits = false;
                                    break;
                                }
                            }
                        }
                        if (fits)
                        {
                            formationSlots[i].HighlightSlot(true, true, height, width);
                        }
                    }
                }
                // After the creature highlights are set, all slot buttons are disabled.
                EnableAllFormationSlotButtons(false);
            }
            else
            {
                EnableAllFormationSlotButtons(true);
                foreach (var slots in formationSlots)
                {
                    if (slots.myDeckCard.cardType == CardType.None)
                    {
                        slots.HighlightSlot(true, isCreature, 0, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles each slot's button. The button's graphic is toggled too, except on creature and
    /// creature-part slots, and only when a graphic is assigned.
    /// </summary>
    void EnableAllFormationSlotButtons(bool enable)
    {
        foreach (var slot in formationSlots)
        {
            slot.myCardButton.enabled = enable;
            if (slot.myDeckCard.cardType != CardType.Creature && slot.myDeckCard.cardType != CardType.CreaturePart && slot.myCardButton.targetGraphic != null)
            {
                slot.myCardButton.targetGraphic.enabled = enable;
            }
        }
    }

    /// <summary>
    /// Opens or closes the detail panel. Opening lays the panel out for the current card and mode.
    /// Closing clears highlights when a mode was set, hides the stack panel and resets every
    /// selection field, so callers must set currentCard and the mode again before reopening.
    /// Formation stats refresh either way.
    /// </summary>
    public void ShowCardDetailPanel(bool show)
    {
        cardDetailPanel.SetActive(show);
        
        Image[] images = {
            tipButton1Image, tipButton2Image, tipButton3Image, tipButton4Image
        };
        // The tutorial keeps the tips hidden, and with every tip claimed the marker stays hidden.
        foreach (var img in images)
        {
            img.gameObject.SetActive(!show && !GameManager.Instance.IsTutorialScene);
        }

        currentKilleTipSignal.gameObject.SetActive(!show && !GameManager.Instance.IsTutorialScene && GameManager.Instance.playerStats.achievementInGameRewardsGottenOrNot[3] != 1);

        // Hearts are cleared on every call and redrawn only for creatures.
        cardDetailCreatureHearts.ClearCreatureHearts();

        if (show)
        {

            if (currentCard.cardType == CardType.Creature)
            {
                // Creature art loads from Resources by file name; if no asset is found, the image
                // gets no sprite.
                cardDetailCreatureCardImage.sprite =
                    UnityEngine.Resources.Load<Sprite>("CardImages/PVP_" + currentCard.fileName + "_1");
                cardDetailBorder.color = GameManager.creatureCardColor;
                cardDetailRangeBox.enabled = false;
                cardDetailRangeIcon.enabled = false;
                cardDetailCardImage.enabled = false;
                cardDetailCreatureCardMask.SetActive(true);
                cardDetailCreatureInfoBox.SetActive(true);
                cardDetailCreatureInfoBox.GetComponent<Image>().color = GameManager.creatureCardColor;

                // The shape sprite follows the footprint: 2x2 uses index 0, 2 wide by 1 high index
                // 1, and 1 wide by 2 high index 2; any other size keeps the previous sprite.
                if (currentCard.creatureWidth == 2 && currentCard.creatureHeight == 2)
                {
                    cardDetailCreatureShapeImage.sprite = GameManager.Instance.creatureShapeSprites[0];
                }
                else if (currentCard.creatureWidth == 2 && currentCard.creatureHeight == 1)
                {
                    cardDetailCreatureShapeImage.sprite = GameManager.Instance.creatureShapeSprites[1];
                }
                else if (currentCard.creatureWidth == 1 && currentCard.creatureHeight == 2)
                {
                    cardDetailCreatureShapeImage.sprite = GameManager.Instance.creatureShapeSprites[2];
                }
                cardDetailCreatureLevelText.text = currentCard.level.ToString();
                cardDetailDurability.text = currentCard.level.ToString();
                // Time left asleep is deckCost times the refill minutes, in seconds, minus the
                // time since sleep. With cost 3 and 20 minutes that is 3600 seconds, so after 1000
                // seconds 2600 remain.
                var timePassedSinceSleep = System.DateTime.UtcNow - currentCard.sleep;
                int secondsToAwake = (currentCard.deckCost * GameManager.Instance.creatureDurabilityMinutesToRefill *
                                      60) - (int)timePassedSinceSleep.TotalSeconds;
                // The sleep tab and timer show only for a creature with zero durability that is
                // still within its sleep time.
                if (secondsToAwake > 0 && currentCard.creatureDurability == 0)
                {
                    StopCoroutine(TickCreatureAwakeningTimer());
                    cardDetailCreatureAwakeningTab.SetActive(true);
                    // Formats as hours:minutes:seconds; 3725 seconds gives 1, 62 % 60 = 2 and 5,
                    // shown as 1:02:05.
                    cardDetailAwakeningText.text = (secondsToAwake / 3600).ToString("D1") + ":" +
                                                   (secondsToAwake / 60 % 60).ToString("D2") + ":" +
                                                   (secondsToAwake % 60).ToString("D2");
                    StartCoroutine(TickCreatureAwakeningTimer());
                    cardDetailCreatureEyesImage.enabled = true;
                    cardDetailCreatureEyesImage.sprite = UnityEngine.Resources.Load<Sprite>("CardImages/PVP_Sleeping_Eyes_" + currentCard.fileName);
                }
                else
                {
                    cardDetailCreatureEyesImage.enabled = false;
                    cardDetailCreatureAwakeningTab.SetActive(false);
                }

                cardDetailCreatureHearts.DisplayCreatureHearts(currentCard.creatureDurability, currentCard.level);

				// The creature image offset is looked up by cardID in
				// creatureCardFromCenterOffset.
				movingPanelForCreatureImages.transform.localPosition = new Vector3(creatureCardFromCenterOffset[currentCard.cardID], 0,0);

            }
            else
            {
                cardDetailCardImage.enabled = true;
                cardDetailCardImage.sprite = UnityEngine.Resources.Load<Sprite>("CardImages/" + currentCard.fileName + "_512");
                cardDetailBorder.color = GameManager.stackCardColor;
                cardDetailRangeBox.enabled = true;
                cardDetailRangeIcon.enabled = true;
                cardDetailRangeBox.color = GameManager.stackCardColor;
                // The range icon is indexed by the card's range value.
                cardDetailRangeIcon.sprite = GameManager.Instance.rangeIconSprites[(int)currentCard.range];
                cardDetailCreatureEyesImage.enabled = false;
                cardDetailCreatureCardMask.SetActive(false);
                cardDetailCreatureInfoBox.SetActive(false);
                cardDetailCreatureAwakeningTab.SetActive(false);
            }
            // Characters override the border and range box with their faction color, set the
            // evolution dots and light the first rarity stars; rarity 3 with five stars lights the
            // first three.
            if (currentCard.cardType == CardType.Character)
            {
                cardDetailBorder.color = GameManager.Instance.factionColors[(int)currentCard.faction];
                cardDetailRangeBox.color = GameManager.Instance.factionColors[(int)currentCard.faction];

                cardDetailEvolutionDotManager.SetColors(currentCard.faction, currentCard.evolution);

                for (int i = 0; i < cardDetailRarityStars.Length; i++)
                {
                    if (i < currentCard.rarity)
                    {
                        cardDetailRarityStars[i].enabled = true;
                    }
                    else
                    {
                        cardDetailRarityStars[i].enabled = false;
                    }
                }

                // The formation slot and deck item holding this same Card instance are redrawn
                // through ChangeCard so they show its current values; only the first match of each
                // is updated.
                foreach (var formationSlot in formationSlots)
                {
                    if (formationSlot.myDeckCard == currentCard)
                    {
                        formationSlot.ChangeCard(currentCard);
                        break;
                    }
                }

                foreach (var deckCard in deckCards)
                {
                    if (deckCard.myCard == currentCard)
                    {
                        deckCard.ChangeCard(currentCard);
                        break;
                    }
                }
            }
            else
            {
                cardDetailEvolutionDotManager.HideEvolutionDots();

                foreach (Image star in cardDetailRarityStars)
                {
                    star.enabled = false;
                }
            }

            if (currentCard.ability != -1)
            {
                // Turning the skill text off and on again makes Unity run its disable and enable
                // callbacks.
                cardDetailSkill.gameObject.SetActive(false);
                cardDetailSkill.gameObject.SetActive(true);
                cardDetailSkillHeader.gameObject.SetActive(true);

                
            }
            else
            {
                cardDetailSkill.gameObject.SetActive(false);
                cardDetailSkillHeader.gameObject.SetActive(false);
            }

            if (currentCard.cardType == CardType.StackCard)
            {
                cardDetailStackCardPanel.SetActive(true);
                // Only in DeckCard mode does opening a stack card take as many copies as possible;
                // formation mode shows the slot's count.
                if (currentDetailMode == DetailPanelMode.DeckCard)
                {
                    SetStackCardMaxPlaceable();
                }
            }
            else
            {
                cardDetailStackCardPanel.SetActive(false);
            }

            cardDetailName.text = currentCard.cardName;

            UpdateCardDetailStats();

            // Remove is offered only for a card picked from the formation.
            if (currentDetailMode == DetailPanelMode.DeckCard)
            {
                cardDetailRemoveButton.SetActive(false);
            }
            else
            {
                cardDetailRemoveButton.SetActive(true);
            }
        }
        else
        {
            if (currentDetailMode != DetailPanelMode.None)
            {
                HighlightAvailableFormationSlots(false, currentCard.cardType);
            }

            cardDetailStackCardPanel.SetActive(false);

            ClearAllSelections();
        }
        UpdateFormationStats();
    }

    /// <summary>
    /// Takes further copies until pending reaches the smaller of the owned count and the per-stack
    /// max, counting the one already taken; with 5 owned and a max of 3, the loop adds 2 more. Each
    /// step still stops when the deck item has no free copies.
    /// </summary>
    public void SetStackCardMaxPlaceable()
    {
        int amount = Mathf.Min(currentCard.stackCardQuantity, GameManager.Instance.stackCardMaxQuantity);
        for (int i = 0; i < amount - 1; i++)
        {
            ChangeStackCardQuantity(1);
        }
    }

    /// <summary>
    /// Updates the sleep countdown once a second by starting a fresh copy of itself while the
    /// creature sleeps. It ends when the time runs out, when the card wakes or is not a creature,
    /// or when currentCard is null because the panel closed.
    /// </summary>
    private IEnumerator TickCreatureAwakeningTimer()
    {
        yield return new WaitForSeconds(1);
        if (currentCard != null)
        {
            var timePassedSinceSleep = System.DateTime.UtcNow - currentCard.sleep;
            int secondsToAwake = (currentCard.deckCost * GameManager.Instance.creatureDurabilityMinutesToRefill *
                                  60) - (int)timePassedSinceSleep.TotalSeconds;
            if (secondsToAwake > 0 && currentCard.creatureDurability == 0 &&
                currentCard.cardType == CardType.Creature)
            {
                cardDetailAwakeningText.text = (secondsToAwake / 3600).ToString("D1") + ":" +
                                               (secondsToAwake / 60 % 60).ToString("D2") + ":" +
                                               (secondsToAwake % 60).ToString("D2");
                yield return null;
                StartCoroutine(TickCreatureAwakeningTimer());
            }
            else{
                cardDetailCreatureAwakeningTab.SetActive(false);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Finds the first slot, in row-major order, holding a character (not empty, creature part,
    /// stack or creature), selects it as a formation card and opens its full-screen view.
    /// </summary>
    public void SelectFirstFormationCard()
    {
        for (int i = 0; i < formationSlots.Count; i++)
        {
            if (formationSlots[i].myDeckCard.cardType != CardType.None && formationSlots[i].myDeckCard.cardType != CardType.CreaturePart && formationSlots[i].myDeckCard.cardType != CardType.StackCard && formationSlots[i].myDeckCard.cardType != CardType.Creature)
            {
                FormationGridSlotSelected(formationSlots[i]);
                ShowCardFullScreenPanel();
                break;
            }
        }
    }

    /// <summary>
    /// With a deck card picked, this tries to place it in the slot; otherwise it opens the detail
    /// of the slot's card. Placement checks run in order, and each failure shows a message and
    /// returns: the card must be placeable, the slot must not hold a stack, and a stack must have
    /// pending copies. A creature or creature-part slot accepts only a creature of the same size, a
    /// creature needs durability, and the cost must fit.
    /// </summary>
    public void FormationGridSlotSelected(DeckBuilderFormationSlotItem slotItem)
    {
        if (currentDetailMode == DetailPanelMode.DeckCard)
        {
            if (!currentDeckCard.IsPlaceable)
            {
                MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCannotPlace", true);
                return;
            }
            if (slotItem.myDeckCard.cardType == CardType.StackCard)
            {
                MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCannotReplaceSoul", true);
                return;
            }
            if (currentDeckCard.myCard.cardType == CardType.StackCard && currentDetailStackCardQuantity <= 0)
            {
                MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderZeroSoulPlace", true);
                return;
            }

            if (slotItem.myDeckCard.cardType != CardType.None)
            {
                if (slotItem.myDeckCard.cardType == CardType.Creature || slotItem.myDeckCard.cardType == CardType.CreaturePart)
                {
                    if (currentDeckCard.myCard.cardType != CardType.Creature)
                    {
                        MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderRemoveCreatureFirst", true);
                        currentFormationSlot = null;
                        return;
                    }
                }
            }
            if (slotItem.myDeckCard.cardType == CardType.Creature)
            {
                if (slotItem.myDeckCard.creatureWidth != currentDeckCard.myCard.creatureWidth || slotItem.myDeckCard.creatureHeight != currentDeckCard.myCard.creatureHeight)
                {
                    MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCreatureSizeNotMatch", true);
                    currentFormationSlot = null;
                    return;
                }
            }
            if (currentDeckCard.myCard.cardType == CardType.Creature && currentDeckCard.myCard.creatureDurability <= 0)
            {
                MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCreatureNoDurability", true);
                currentFormationSlot = null;
                return;
            }

            // The cost check adds the new card to the current total, using the pending stack cost
            // for stacks; with a total of 40, capacity 45 and a cost of 6, the resulting 46 is
            // refused. A replaced card's cost is not subtracted.
            int currentFormationDeckCost = GetFormationStatTotals().deckCost;

            if (currentDeckCard.myCard.cardType == CardType.StackCard)
            {
                currentFormationDeckCost += GameManager.Instance.GetDeckCostOfStack(currentDetailStackCardQuantity);
            }
            else
            {
                currentFormationDeckCost += currentDeckCard.myCard.deckCost;
            }

            if (currentFormationDeckCost >
                GameManager.Instance.GetMaxDeckCapacity(GameManager.Instance.playerStats.currentLevel))
            {
                MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mSurpassDeckCap", true);

                return;
            }

            currentFormationSlot = slotItem;

            // When the slot already holds a card, that card's deck item becomes placeable again
            // before it is replaced.
            if (currentFormationSlot.myFormationCard.cardType != CardType.None)
            {
                for (int i = 0; i < deckCards.Count; i++)
                {
                    if (deckCards[i].myCard == currentFormationSlot.myDeckCard)
                    {
                        deckCards[i].IsPlaceable = true;
                        break;
                    }
                }
            }

            ChangeCardInFormationSlot(currentDeckCard.myCard);

            // Placement closes the panel, which clears the highlights and resets every selection
            // field.
            if (currentDeckCard.myCard.cardType == CardType.StackCard)
            {
                currentDetailMode = DetailPanelMode.FormationCard;
                currentCard = currentFormationSlot.myDeckCard;
                currentDetailStackCardQuantity = currentFormationSlot.CurrentStackCardQuantity;
                ShowCardDetailPanel(false);
            }
            else
            {
                ShowCardDetailPanel(false);
            }

        }
        else
        {
            // An empty slot just closes the panel. A filled slot becomes the target and the detail
            // switches to FormationCard with the slot's stack count. The remove button moves to
            // the slot, and the deck item holding the same Card is found so stack changes and
            // removal can update it.
            if (currentDetailMode == DetailPanelMode.None || currentDetailMode == DetailPanelMode.FormationCard)
            {
                if (slotItem.myDeckCard.cardType == CardType.None)
                {
                    
                    ShowCardDetailPanel(false);
                    return;
                }

                currentDetailMode = DetailPanelMode.FormationCard;

                currentFormationSlot = slotItem;
                currentCard = currentFormationSlot.myDeckCard;
                currentDetailStackCardQuantity = currentFormationSlot.CurrentStackCardQuantity;
                cardDetailRemoveButton.transform.position = slotItem.GetRemoveButtonPos();
                SetEnhanceButtonVisibility();

                for (int i = 0; i < deckCards.Count; i++)
                {
                    if (deckCards[i].myCard == currentFormationSlot.myDeckCard)
                    {
                        currentDeckCard = deckCards[i];
                        break;
                    }
                }
                ShowCardDetailPanel(true);
            }
        }
    }

    /// <summary>
    /// Resets the mode and all selection references; TickCreatureAwakeningTimer stops once
    /// currentCard is null.
    /// </summary>
    void ClearAllSelections()
    {
        currentDetailMode = DetailPanelMode.None;
        currentCard = null;
        currentFormationSlot = null;
        currentDeckCard = null;
    }

    /// <summary>
    /// Marks every cell of the creature's height-by-width block except the anchor as a creature
    /// part, or clears them when isCreaturePart is false. A 2x2 creature at (1, 2) marks (1, 3),
    /// (2, 2) and (2, 3). A block past the grid edge logs an error and stops that row or the whole
    /// loop.
    /// </summary>
    void ToggleAvailabilityOnCreaturePieces(DeckBuilderFormationSlotItem slotItem, bool isCreaturePart)
    {
        for (int i = slotItem.myGridPosition.row; i < slotItem.myGridPosition.row + slotItem.myDeckCard.creatureHeight; i++)
        {
            if (i >= GameManager.Instance.formationRows)
            {
                Debug.LogError("Not enough space to place creature");
                break;
            }
            for (int j = slotItem.myGridPosition.column; j < slotItem.myGridPosition.column + slotItem.myDeckCard.creatureWidth; j++)
            {
                if (j >= GameManager.Instance.formationColumns)
                {
                    Debug.LogError("Not enough space to place creature");
                    break;
                }
                if (i != slotItem.myGridPosition.row || j != slotItem.myGridPosition.column)
                {
                    currentFormation[i, j].SetCreaturePartStatus(isCreaturePart);
                }
            }
        }
    }

    public void CharactersTabPressed()
    {
        SetActiveDeck(CardType.Character);
    }

    public void StacksTabPressed()
    {
        SetActiveDeck(CardType.StackCard);
    }

    public void CreaturesTabPressed()
    {
        SetActiveDeck(CardType.Creature);
    }

    /// <summary>
    /// Creature cards get larger cells in a single constrained line; characters and stacks use
    /// smaller cells, two per line. The chosen tab's icon and text are lit, and only deck items of
    /// that type stay active. Any other type leaves the layout and icons unchanged.
    /// </summary>
    void SetActiveDeck(CardType cardType)
    {
        if (cardType == CardType.Creature)
        {
            deckCardGridScript.cellSize = new Vector2(280f, 372f);
            deckCardGridScript.spacing = new Vector2(80f, 20f);
            deckCardGridScript.constraintCount = 1;
			creatureIconImage.sprite = creatureIconOn;
			characterIconImage.sprite = characterIconOff;
			stackIconImage.sprite = stackIconOff;
			creatureText.color = StyleSheet.Instance.EnabledSubGreenColor();
			characterText.color = StyleSheet.Instance.DisabledDarkGreyColor();
			stackText.color = StyleSheet.Instance.DisabledDarkGreyColor();

        }
        else if (cardType == CardType.Character || cardType == CardType.StackCard)
        {
            deckCardGridScript.cellSize = new Vector2(140f, 186f);
            deckCardGridScript.spacing = new Vector2(20f, 20f);
            deckCardGridScript.constraintCount = 2;

            if (cardType == CardType.Character)
            {
				creatureIconImage.sprite = creatureIconOff;
				characterIconImage.sprite = characterIconOn;
				stackIconImage.sprite = stackIconOff;
				creatureText.color = StyleSheet.Instance.DisabledDarkGreyColor();
				characterText.color = StyleSheet.Instance.EnabledSubGreenColor();
				stackText.color = StyleSheet.Instance.DisabledDarkGreyColor();
            }
            else
            {
				creatureIconImage.sprite = creatureIconOff;
				characterIconImage.sprite = characterIconOff;
				stackIconImage.sprite = stackIconOn;
				creatureText.color = StyleSheet.Instance.DisabledDarkGreyColor();
				characterText.color = StyleSheet.Instance.DisabledDarkGreyColor();
				stackText.color = StyleSheet.Instance.EnabledSubGreenColor();
            }
        }

        foreach (var deckCard in deckCards)
        {
            if (deckCard.myCard.cardType == cardType)
            {
                deckCard.gameObject.SetActive(true);
            }
            else
            {
                deckCard.gameObject.SetActive(false);
            }
        }
       // The scroll resets to the start after the layout updates.
       StartCoroutine(SnapScrollRectToFront());
    }

    /// <summary>
    /// Waits for the end of the frame so the new layout is applied before the reset.
    /// </summary>
    IEnumerator SnapScrollRectToFront()
    {
        yield return new WaitForEndOfFrame();
        deckScrollRect.horizontalNormalizedPosition = 0f;
        yield return null;
    }

    /// <summary>
    /// Confirms removal of the card in currentFormationSlot; the slot and the deck card must
    /// already be set.
    /// </summary>
    public void RemoveCardYesButtonPressed()
    {
        ChangeCardInFormationSlot(null);
        removeCardPanel.SetActive(false);
    }

    /// <summary>
    /// Cancels by dropping the target slot.
    /// </summary>
    public void RemoveCardNoButtonPressed()
    {
        currentFormationSlot = null;
        removeCardPanel.SetActive(false);
    }

	/// <summary>
	/// The wake cost is the remaining sleep in whole minutes times the per-minute gem price. With
	/// 20 refill minutes, cost 3 and 25 minutes passed, 35 minutes remain; at 2 gems a minute that
	/// is 70 gems. With enough gems, the item is stored and the request sent, and the reply comes
	/// back through CreatureWakeResult. Too few gems opens the not-enough-currency popup at the
	/// given anchor.
	/// </summary>
	public void CreatureWake(DeckBuilderDeckCardItem creatureItem, Transform _notEnoughCurrencyAnchor)
    {
        var card = creatureItem.myCard;
        var timePassedSinceSleep = System.DateTime.UtcNow - card.sleep;
        int timeToRefill = GameManager.Instance.creatureDurabilityMinutesToRefill * card.deckCost -
                           (int)timePassedSinceSleep.TotalMinutes;
        int gemCost = timeToRefill*GameManager.Instance.creatureWakeCostPerMinute;
        if (GameManager.Instance.playerStats.currentGems >= gemCost)
        {
            currentCreatureItemToWake = creatureItem;
            GameManager.Instance.RequestCreatureWake(card);
        }
        else
        {
			NotEnoughCurrencyPopupManager.Instance.ShowNotEnoughCurrencyPopup(true, gemCost, InGameCurrency.Hard, _notEnoughCurrencyAnchor);
        }
    }

    /// <summary>
    /// On success, the item is redrawn with the deck's updated card, found by cardID; on failure, a
    /// message shows. It relies on CreatureWake having stored the item first.
    /// </summary>
    public void CreatureWakeResult(bool success)
    {
        if (success)
        {
            for (int i = 0; i < GameManager.Instance.currentCreatureDeck.Length; i++)
            {
                if (GameManager.Instance.currentCreatureDeck[i].cardID == currentCreatureItemToWake.myCard.cardID)
                {
                    currentCreatureItemToWake.ChangeCard(GameManager.Instance.currentCreatureDeck[i]);
                    break;
                }
            }
        }
        else
        {
            MessageScreenUIManager.Instance.ShowMessagePanel(true, "Unable to wake creature", true);
        }
    }

    public void HelpButtonPressed()
    {
        HelpOptionsButtonPressed();
        HelpBoxUIManager.Instance.DeckBuilderHelpBoxButtonPressed();
    }

    /// <summary>
    /// Picks the help panel size and position by screen aspect. Up to 0.565 (9:16 is 0.5625) uses
    /// the phone layout, up to 0.67 (2:3 is about 0.667) the first tablet position, and wider
    /// screens such as 3:4 the second. Each press then toggles the panel.
    /// </summary>
    public void HelpOptionsButtonPressed()
    {
        if (UnityEngine.Camera.main.aspect <= .565)
        {
            helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthPhone;
            helpOptionPanelRectTransform.localPosition = helpOptionsPositionPhone;
            
        }
        else if (UnityEngine.Camera.main.aspect <= .67)
        {
            helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
            helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet23;
        }
        else
        {
            helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
            helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet34;
        }

        helpOptionsPanel.SetActive(!helpOptionsPanel.activeSelf);
    }

    public void HelpFAQButtonPressed()
    {
        HelpFAQUIManager.Instance.DeckBuilderFAQButtonPressed();
    }

    public void ShowFormationHelpPanel()
    {
        formationHelpPanel.SetActive(!formationHelpPanel.activeSelf);
    }
    

    /// <summary>
    /// Guided tutorial references; ShowCardDetailPanel also shows or hides the four tip buttons and
    /// the current-tip marker.
    /// </summary>
    [Header("Guided Tutorial")]

    public GameObject guidePanel;
    public GameObject killerTipsBackgroundPanel;

    public Image infoButtonImage;
    
    public Image tipButton1Image;
    public Button tipButton1Button;

    public Image tipButton2Image;
    public Button tipButton2Button;

    public Image tipButton3Image;
    public Button tipButton3Button;

    public Image tipButton4Image;
    public Button tipButton4Button;
    
    public Sprite tipButtonAchieved;
    public Color currentTipButtonColor; 

    public Sprite tipButton1Sprite;
    public Sprite tipButton2Sprite;
    public Sprite tipButton3Sprite;

    public GameObject infoButtonNotification;
    public GameObject currentKilleTipSignal;
    /// <summary>
    /// Set by ContinueTriggerTwo and cleared by ToggleGuidePanel; WaitForTriggerTwoToFinish polls
    /// it.
    /// </summary>
    public bool doFirstClickIntoKillerTips = false;


    /// <summary>
    /// Updates the next ability description.
    /// </summary>
    public void UpdateAbilityDescription()
    {
        // Nothing happens without a current card or for a card with a negative ability index.
        if (currentCard == null)
        {
            Debug.LogWarning("Warning. Current card is null!");
            return;
        }
        if (currentCard.ability < 0)
            return;

        // The fallback text stays for ability types with no template below.
        string desc = "Ability no description";
        Ability ability = GameManager.Instance.availableAbilities[currentCard.ability];
        switch (ability.abilityType)
        {
            case AbilityType.StartBuff:
            case AbilityType.BattleBuff:
                desc = ScriptLocalization.Get("mAbilityInitialBuff");
                break;
            case AbilityType.StartHex:
            case AbilityType.BattleHex:
                desc = ScriptLocalization.Get("mAbilityInitialHex");
                break;
            case AbilityType.StartBuffMagic:
                desc = ScriptLocalization.Get("mAbilityIncreaseMagic");
                break;
            case AbilityType.StartBuffProtection:
                desc = ScriptLocalization.Get("mAbilityIncreaseProtection");
                break;
            case AbilityType.StartHexMagic:
            case AbilityType.BattleHexMagic:
                desc = ScriptLocalization.Get("mAbilityDecreaseMagic");
                break;
            case AbilityType.StartHexProtection:
            case AbilityType.BattleHexProtection:
                desc = ScriptLocalization.Get("mAbilityDecreaseProtection");
                break;
            case AbilityType.BattleBuffMagic:
                desc = ScriptLocalization.Get("mAbilityPassiveBuffAttack");
                break;
            case AbilityType.BattleBuffProtection:
                desc = ScriptLocalization.Get("mAbilityPassiveBuffDefense");
                break;
            case AbilityType.Heal:
                desc = ScriptLocalization.Get("mAbilityHeal");
                break;
            case AbilityType.BattleRandomHit:
                desc = ScriptLocalization.Get("mAbilityRandomHit");
                break;
        }
        // For the start types and the two battle buff types, the percent is the multiplier's
        // distance from 1, so 1.25 and 0.8 give 25 and 20. Heal and random hit use the value
        // itself, so 0.15 gives 15. Other types leave it at 0.
        float percent = 0;
        if (ability.abilityType == AbilityType.StartBuff ||
            ability.abilityType == AbilityType.StartHex ||
            ability.abilityType == AbilityType.StartBuffMagic ||
            ability.abilityType == AbilityType.StartBuffProtection ||
            ability.abilityType == AbilityType.StartHexMagic ||
            ability.abilityType == AbilityType.StartHexProtection
            )
        {
            percent = Mathf.Round(Mathf.Abs(ability.abilityEffectPercentage - 1) * 100);
        }
        else if (ability.abilityType == AbilityType.BattleBuffMagic ||
                 ability.abilityType == AbilityType.BattleBuffProtection)
        {
            percent = Mathf.Round(Mathf.Abs(ability.abilityEffectPercentage - 1) * 100);
        }
        else if (ability.abilityType == AbilityType.Heal)
        {
            percent = Mathf.Round(Mathf.Abs(ability.abilityEffectPercentage)*100);
        }
        else if (ability.abilityType == AbilityType.BattleRandomHit)
        {
            percent = Mathf.Round(Mathf.Abs(ability.abilityEffectPercentage) * 100);
            // Only the random hit template gets its trigger chance filled in.
            desc = desc.Replace("{CHANCE}", ability.abilityTriggerChance.ToString());
        }
        string targetType = ability.targetFaction.ToString();
        desc = desc.Replace("{TARGET_TYPE}", targetType);
        desc = desc.Replace("{PERCENT}", percent.ToString());
        // The finished text is stored in Localize.MainTranslation.
        I2.Loc.Localize.MainTranslation = desc;
    }

    /// <summary>
    /// Hides every fish-head-won layer.
    /// </summary>
    private void CloseFishHeadWonLayers()
    {
        for (int i = 0; i < fishHeadWonLayer.Count; i++)
        {
            fishHeadWonLayer[i].SetActive(false);
        }
    }
    /// <summary>
    /// Lights the info button and sets the four tip buttons from the reward flags, checked from the
    /// last one down. Flag 3 set means all tips are done: the marker hides, every button is enabled
    /// and grey, and tips 1 to 3 get their own sprites. Otherwise the highest set flag n marks tips
    /// up to n+1 as achieved and makes tip n+2 current, with the marker on it. With no flag set,
    /// tip 1 is current. In the tutorial the buttons are simply hidden.
    /// </summary>
    public void ForceShowTips()
    {
        infoButtonImage.color = StyleSheet.Instance.EnabledSubGreenColor();

		if (GameManager.Instance.IsTutorialScene)
		{
			
			tipButton1Image.gameObject.SetActive(false);
			tipButton2Image.gameObject.SetActive(false);
			tipButton3Image.gameObject.SetActive(false);
			tipButton4Image.gameObject.SetActive(false);
		}
		else
		{
        if (GameManager.Instance.playerStats.achievementInGameRewardsGottenOrNot[3] == 1)
        {

            currentKilleTipSignal.SetActive(false);

            tipButton1Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
            tipButton1Button.enabled = true;
            tipButton1Image.sprite = tipButton1Sprite;

            tipButton2Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
            tipButton2Button.enabled = true;
            tipButton2Image.sprite = tipButton2Sprite;

            tipButton3Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
            tipButton3Button.enabled = true;
            tipButton3Image.sprite = tipButton3Sprite;

            tipButton4Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
            tipButton4Button.enabled = true;
            
            youMayWinFishHeads.SetActive(false);
        }
        else if (GameManager.Instance.playerStats.achievementInGameRewardsGottenOrNot[2] == 1)
        {
            currentKilleTipSignal.SetActive(true);
            currentKilleTipSignal.transform.SetParent(tipButton4Button.transform);
            currentKilleTipSignal.transform.localPosition = new Vector2(0f, 0f);

            tipButton1Button.enabled = false;
            tipButton1Image.color = StyleSheet.Instance.mainTextColor();
            tipButton1Image.sprite = tipButtonAchieved;

            tipButton2Button.enabled = false;
            tipButton2Image.color = StyleSheet.Instance.mainTextColor();
            tipButton2Image.sprite = tipButtonAchieved;

            tipButton3Button.enabled = false;
            tipButton3Image.color = StyleSheet.Instance.mainTextColor();
            tipButton3Image.sprite = tipButtonAchieved;

            tipButton4Button.enabled = true;
            tipButton4Image.color = currentTipButtonColor;
        }
        else if (GameManager.Instance.playerStats.achievementInGameRewardsGottenOrNot[1] == 1)
        {
            currentKilleTipSignal.SetActive(true);
            currentKilleTipSignal.transform.SetParent(tipButton3Button.transform);
            currentKilleTipSignal.transform.localPosition = new Vector2(0f, 0f);

            tipButton1Button.enabled = false;
            tipButton1Image.color = StyleSheet.Instance.mainTextColor();
            tipButton1Image.sprite = tipButtonAchieved;

            tipButton2Button.enabled = false;
            tipButton2Image.color = StyleSheet.Instance.mainTextColor();
            tipButton2Image.sprite = tipButtonAchieved;

            tipButton3Button.enabled = true;
            tipButton3Image.color = currentTipButtonColor;

            tipButton4Button.enabled = false;
        }
        else if (GameManager.Instance.playerStats.achievementInGameRewardsGottenOrNot[0] == 1)
        {
            currentKilleTipSignal.SetActive(true);
            currentKilleTipSignal.transform.SetParent(tipButton2Button.transform);
            currentKilleTipSignal.transform.localPosition = new Vector2(0f, 0f);

            tipButton1Button.enabled = false;
            tipButton1Image.color = StyleSheet.Instance.mainTextColor();
            tipButton1Image.sprite = tipButtonAchieved;

            tipButton2Button.enabled = true;
            tipButton2Image.color = currentTipButtonColor;

            tipButton3Button.enabled = false;
            tipButton4Button.enabled = false;
        }
        else
        {
            currentKilleTipSignal.SetActive(true);
            currentKilleTipSignal.transform.SetParent(tipButton1Button.transform);
            currentKilleTipSignal.transform.localPosition = new Vector2(0f, 0f);

            tipButton2Button.enabled = false;
            tipButton3Button.enabled = false;
            tipButton4Button.enabled = false;
            tipButton1Image.color = currentTipButtonColor;
            tipButton1Button.enabled = true;
        }
		}
    }

    /// <summary>
    /// Hides any open won layers and clears the first-click flag, which ends
    /// WaitForTriggerTwoToFinish. Then it toggles the guide and its background together: opening
    /// refreshes the tips, and closing returns the info button to the text color.
    /// </summary>
    public void ToggleGuidePanel()
    {
        CloseFishHeadWonLayers();
        if (doFirstClickIntoKillerTips)
        {
            doFirstClickIntoKillerTips = false;
           
        }

        guidePanel.SetActive(!guidePanel.activeSelf);
        killerTipsBackgroundPanel.SetActive(guidePanel.activeSelf);

        if (guidePanel.activeSelf)
            ForceShowTips();
        else
        {
            infoButtonImage.color = StyleSheet.Instance.mainTextColor();
        }
    }
    [Header("Guided Tutorial - Game Objects")]
    public List<GameObject> fishHeadWonLayer;
    public GameObject youMayWinFishHeads;
    /// <summary>
    /// Opens the won layer indexed by the current guided step, so the list needs one entry per
    /// step, then shows the guide with refreshed tips.
    /// </summary>
    public void ShowFishHeadWonWindow()
    {

        GuidedDeckBuilderStep currentStep = GuidedDeckBuilderUIManager.Instance.GetCurrentDeckBuilderStep();
        fishHeadWonLayer[(int)currentStep].SetActive(true);
        ForceShowTips();
        guidePanel.SetActive(true);
        killerTipsBackgroundPanel.SetActive(guidePanel.activeSelf);

    }

    /// <summary>
    /// Converts the step number to a guided step, opens that guided builder and hides the won
    /// layers.
    /// </summary>
    public void LoadGuidedDeckBuilder(int step)
    {
        GuidedDeckBuilderStep gdbstep = (GuidedDeckBuilderStep)step;


        GuidedDeckBuilderUIManager.Instance.ShowGuidedDeckBuilder(true, gdbstep);

        this.CloseFishHeadWonLayers();
    }
    /// <summary>
    /// Raises the first-click flag and shows the info notification until the player opens the
    /// guide.
    /// </summary>
    public void ContinueTriggerTwo()
    {
        doFirstClickIntoKillerTips = true;
        infoButtonNotification.SetActive(true);
        StartCoroutine(WaitForTriggerTwoToFinish());
    }
    /// <summary>
    /// Polls every 0.2 seconds until ToggleGuidePanel clears the flag, then turns off both
    /// notifications and records in PlayerPrefs that the trigger was seen, saving at once.
    /// </summary>
    public IEnumerator WaitForTriggerTwoToFinish()
    {

        while (doFirstClickIntoKillerTips)
        {
            yield return new WaitForSeconds(.2f);
        }
        HomeScreenUIManager.Instance.SetDeckbuilderTriggerTwoNotificationToDisabled();
        infoButtonNotification.SetActive(false);

        PlayerPrefs.SetInt("SeenTriggerTwoDeckbuilder", 1);
        PlayerPrefs.Save();

    }





}
