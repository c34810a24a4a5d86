/*
 * Builds the collections screen, which shows each enabled card of the master character deck in one
 * grid cell per family and marks the ones found in the current character deck. Opening the panel
 * starts the PopulateDeck coroutine, which clears earlier cells, walks the families in familyOrder
 * or the first 16 FamilyType values, hides empty families and fills the rest with slot prefabs.
 * Closing the panel calls ClearDeck. A description scroll view holds one info tab per family,
 * reordered to match the grid. Page changes from the card scroll view's snap component keep the
 * dots and the description view on the same page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;

public class CollectionsScreenUIManager : Singleton<CollectionsScreenUIManager> {

    
    /**************************************
    * Public members
    **************************************/
    
    public GameObject                                collectionsPanel;
    public GameObject                                collectionsSlotPrefab;
    public GameObject                                collectionsEmptySlotPrefab;
    public GameObject                                collectionsLayoutGroup;
    public GameObject                                collectionsGridCellPrefab;
    public ScrollRect                                collectionsScrollRect;
    public ScrollRect                                descriptionsScrollRect;
    public ScrollRectSnapToTargetJust                collectionsScrollRectSnap;
    public ScrollRectSnapToTargetJust                descriptionScrollRectSnap;
    public Text                                      unlockCardCountLabel;
    public PaginationDotView                         paginatedDotView;
    /// <summary>
    /// When non-empty, this lists the families that are shown and their page order; when empty, the
    /// first 16 FamilyType values are used in numeric order.
    /// </summary>
    public List<FamilyType>							 familyOrder;

    [Header("Help Boxes")]
    public HelpBoxItemComponents[]                   helpBoxItems;

    /**************************************
    * Private members
    **************************************/
     
    private List<GameObject>                         collectionsCardObjects;
    /// <summary>
    /// Holds one grid cell per iterated family, including hidden empty ones, so that ClearDeck
    /// destroys them all.
    /// </summary>
    private List<GameObject>                         familyCellElements;
    /// <summary>
    /// Holds the slot components of the created cards, in the same order as collectionsCardObjects;
    /// OnScroll walks this list.
    /// </summary>
    private List<CollectionCardSlotItem>             collectionsCardItems;
    private Vector3                                  gridStartLoc;
    
    /**************************************
    * Initialization
    **************************************/

    private void Awake()
    {
        // The lists are created in Awake, which runs before any Start or OnEnable, so the first
        // ClearDeck finds them ready.
        collectionsCardObjects = new List<GameObject>();
        collectionsCardItems = new List<CollectionCardSlotItem>();
        familyCellElements = new List<GameObject>();
    }

    private void Start()
    {
        // Page changes of the card scroll view drive CollectionsViewIndexChanged, which keeps the
        // dots and the description view in step.
        collectionsScrollRectSnap.onIndexChange = CollectionsViewIndexChanged;
    }

    void OnEnable()
    {
        // The handler is subscribed only while the manager is enabled and is removed in OnDisable,
        // so a disabled manager receives no connection events.
        GameManager.onIsConnected += ConnectionStatusChanged;
    }
    void OnDisable()
    {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

    /**************************************
    * Updaters
    **************************************/
    
    void LateUpdate()
    {
        
    }


    /**************************************
    * Connection Helpers
    **************************************/

    private void ConnectionStatusChanged(bool isConnected)
    {
        // Losing the connection sends the player home, but only while the collections panel itself
        // is active.
        if (!isConnected && collectionsPanel.activeSelf)
        {
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home);
        }
    }

    
    /**************************************
    * Event handlers
    **************************************/

    public void ShowMainCollectionsPanel(bool show)
    {
        collectionsPanel.SetActive(show);
        if (show)
        {
            // The loading indicator turned on here is turned off at the end of PopulateDeck.
            Singleton<LoadingScreenUIManager>.Instance.Loading(true);
            StartCoroutine(PopulateDeck(SingletonPersistent<GameManager>.Instance.currentCharacterDeck));
        }
        else
        {
            // Hiding the panel destroys every created cell and slot; the next show rebuilds them
            // from scratch.
            ClearDeck();
        }
    }

    public void OnScroll()
    {
        // Each slot checks itself against the visible area on every scroll event.
        foreach (CollectionCardSlotItem collectionCardSlot in collectionsCardItems)
        {
            collectionCardSlot.CheckOutOfBounds();
        }

        float normalizedPosition = Mathf.Clamp01(collectionsScrollRect.horizontalNormalizedPosition);
        int currentBlockPosition = Mathf.FloorToInt(normalizedPosition * 8);
    }
    
    /**************************************
    * Helpers
    **************************************/

    public void CollectionsViewIndexChanged(int index)
    {
        // The same page index moves the dots and jumps the description view, so both show the
        // family whose grid is in view.
        paginatedDotView.UpdateWithSelectedIndex(index);
        descriptionScrollRectSnap.JumpToIndex(index);
        DeactivateInactiveCards(index);
    }

    public void DeactivateInactiveCards(int index)
    {
        // The page index counts the shown families only, in the order of their info tabs.
        FamilyType pageFamily = descriptionsScrollRect.content.GetComponentsInChildren<CollectionFamilyInfoTab>()[index].familyType;
        foreach (var item in collectionsCardItems)
        {
            if (item.myCard.family == pageFamily ||
                (item.myCard.family == FamilyType.Muerto && pageFamily == FamilyType.Pigs))
            {

            }
        }
    }

    /**************************************
     * Populate this with all enabled cards, marking those found in the given deck
     **************************************/

    IEnumerator PopulateDeck(Card[] cards)
    {
        // Waits one frame before building, so the work runs after ShowMainCollectionsPanel has
        // returned and the panel is active.
        yield return null;

        // First, clear everything
        ClearDeck();

        // Counts hidden families so that the dot count drops by one for each; for example, 16
        // families with 3 empty end with 13 dots.
        int emptyFamilies = 0;

        // Loop through all cards in order of family and then rarity
        bool usingCustomOrder = (familyOrder.Count > 0);
        // Without a custom order, the loop casts the values 0 to 15 to FamilyType.
        int familyCountUpperBound = (usingCustomOrder ? familyOrder.Count : 16);

        // The dots start at the full family count and are rebuilt lower each time an empty family
        // is found.
        paginatedDotView.InitWithDotCount(familyCountUpperBound);

        for (int familyIterator = 0; familyIterator < familyCountUpperBound; familyIterator++)
        {
            FamilyType targetFamily;
            if (usingCustomOrder)
            {
                targetFamily = familyOrder[familyIterator];
            }
            else
            {
                targetFamily = (FamilyType)familyIterator;
            }

            // Get the corresponding family info tab
            Transform descriptionCell = GetSiblingOfFamilyType(targetFamily);
            // The info tab is found by its familyType among the description content's children;
            // when no tab matches, GetSiblingOfFamilyType returns null.
            descriptionCell.GetComponent<CollectionFamilyInfoTab>().UpdateCountText();

            // Fix their positions; overrides prefab order but who cares right now
            descriptionCell.SetSiblingIndex(familyIterator);

            int cardsIter = 0;

            // Instantiate the grid slot that will hold all of this family's cards
            GameObject familyGridCell = Instantiate(collectionsGridCellPrefab);
            // Passing false keeps the prefab's local layout values rather than its world position
            // when it joins the layout group.
            familyGridCell.transform.SetParent(collectionsLayoutGroup.transform, false);
            // Cells are tracked even when they are hidden, so ClearDeck destroys them too.
            familyCellElements.Add(familyGridCell);

            // Get write all cards in this family into a list
            List<Card> familyCardList = SingletonPersistent<GameManager>.Instance.masterCharacterDeck.Where(x => (
                x.family == targetFamily
                || (targetFamily == FamilyType.Specials && x.family == FamilyType.Yokai)
                || (targetFamily == FamilyType.Pigs && x.family == FamilyType.Muerto)
            )).ToList<Card>();

            // Get list of current character enabled cards in this family
            familyCardList = familyCardList.Where(x => (x.isEnabled)).ToList<Card>();

            // HANDLE EMPTY FAMILY
            if (familyCardList.Count <= 0)
            {
                // Deactivate Grid Cell
                familyGridCell.SetActive(false);

                // Deactivate Info Cell (issue? showing up weird on other character deck)
                descriptionCell.gameObject.SetActive(false);

                // The dot view is reset and rebuilt with one dot fewer per empty family seen so
                // far; for example, the second empty family out of 16 leaves 14 dots.
                emptyFamilies++;
                paginatedDotView.Reset();
                paginatedDotView.InitWithDotCount(familyCountUpperBound - emptyFamilies);
            }
            else if (familyCardList.Count == 8)
            {
                // A family with exactly 8 enabled cards gets a grid constraint count of 2. That
                // count includes cards of type None, which the loop below skips.
                GridLayoutGroup targetGrid = familyGridCell.GetComponent<GridLayoutGroup>();
                if (targetGrid == null)
                {
                    Debug.LogError("ERROR! Target Grid for Special Family is null");
                }
                else
                {
                    targetGrid.constraintCount = 2;
                }
                // Tabs are set active again explicitly, because a population for another deck may
                // have hidden them and ClearDeck does not reactivate them.
                descriptionCell.gameObject.SetActive(true);
            }
            else
            {
                descriptionCell.gameObject.SetActive(true);
            }

            // Order this list by rarity; exception for specials/yokai and dust bunnies which we will order by card id
            if (targetFamily != FamilyType.Specials && targetFamily != FamilyType.DustBunnies)
            {
                // OrderBy is a stable sort, so cards of equal rarity keep their master deck order.
                familyCardList = familyCardList.OrderBy(x => x.rarity).ToList<Card>();
            }
            else
            {
                familyCardList = familyCardList.OrderBy(x => x.cardID).ToList<Card>();
            }

            // Loop through every card in this family
            for (int j = 0; j < familyCardList.Count; j++)
            {
                // Cards of type None get no slot at all.
                if (familyCardList[j].cardType == CardType.None)
                {
                    continue;
                }
                
                bool hasCard = false;

                // Check current deck to see if player currently has
                for (int k = 0; k < cards.Length; k++)
                {
                    // Ownership is matched on cardID against the character cards in the deck;
                    // duplicates in the deck just set the same flag again.
                    if (cards[k].cardType == CardType.Character && familyCardList[j].cardID == cards[k].cardID)
                    {
                        hasCard = true;
                    }
                }

                // Create actual card instance
                GameObject newCardObject = Instantiate(collectionsSlotPrefab);
                newCardObject.transform.SetParent(familyGridCell.transform, false);
                CollectionCardSlotItem newCardObjectDeckCard = newCardObject.GetComponent<CollectionCardSlotItem>();
                // The slot is given its card first and then its owned state from hasCard.
                newCardObjectDeckCard.AssignCard(familyCardList[j]);
                newCardObjectDeckCard.UpdateCardStatus(hasCard);
                // The object and its component are added together, which keeps both lists
                // index-aligned.
                collectionsCardObjects.Add(newCardObject);

                collectionsCardItems.Add(newCardObjectDeckCard);

                cardsIter++;
            }
        }

        // Hack to update mask for some reason -- not sure why this is necessary
        GameObject temp = descriptionsScrollRect.content.GetComponent<GridLayoutGroup>().gameObject;
        temp.GetComponent<GridLayoutGroup>().enabled = false;
        temp.GetComponent<GridLayoutGroup>().enabled = true;

        // Records the layout group's world position once all cells exist.
        gridStartLoc = collectionsLayoutGroup.GetComponent<RectTransform>().position;

        // Ends the loading state that ShowMainCollectionsPanel started.
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        // The label shows the distinct IDs in the current deck over the enabled master cards.
        unlockCardCountLabel.text = UnlockedCardCountString();
    }

    /// <summary>
    /// Resets both scroll views to their start and destroys every tracked slot and family cell.
    /// Destroy takes effect at the end of the frame, so the objects still exist for the rest of the
    /// current frame.
    /// </summary>
    private void ClearDeck()
    {
        // Reset content panel to home location
        collectionsScrollRect.horizontalNormalizedPosition = 0f;

        descriptionsScrollRect.horizontalNormalizedPosition = 0f;

        // Destroy all decks cards
        for (int i = 0; i < collectionsCardObjects.Count; i++)
        {
            Destroy(collectionsCardObjects[i]);
        }

        // Destroy all existing grid cells (family cells)
        foreach (GameObject gridCell in familyCellElements)
        {
            Destroy(gridCell);
        }

        // Clear lists
        collectionsCardObjects.Clear();
        collectionsCardItems.Clear();
        familyCellElements.Clear();

        // Clear any remaining objects that we might've missed
        foreach (Transform child in collectionsScrollRect.content)
        {
            // Any other child of the card scroll content is destroyed as well, which empties the
            // content even of objects the lists never tracked.
            Destroy(child.gameObject);
        }
    }

    public void CollectionsScreenBackButtonPressed()
    {
        // Does nothing unless the panel is active in the hierarchy; otherwise it clears the dots
        // and both snap views before going home.
        if (collectionsPanel.activeInHierarchy)
        {
            paginatedDotView.Reset();
            collectionsScrollRectSnap.Clear();
            descriptionScrollRectSnap.Clear();
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home);
        }
    }

    string UnlockedCardCountString ()
	{
        // Counts distinct card IDs across the whole current deck, so duplicates count once; for
        // example, IDs 3, 3 and 7 give 2.
        int unlockedCardCount = SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Select(x => x.cardID).Distinct().Count();
        // The total counts the enabled master cards, which is the same set the grids draw from.
        int totalCardCount = SingletonPersistent<GameManager>.Instance.masterCharacterDeck.Where(x => x.isEnabled).Count();
        // The text is the count, the localized hOutOf text, the total and the localized
        // hCardsCollected text, joined by single spaces.
        return (unlockedCardCount + " " + I2.Loc.ScriptLocalization.Get("hOutOf") + " " + totalCardCount + " " + I2.Loc.ScriptLocalization.Get("hCardsCollected"));
    }

    /// <summary>
    /// Searches the description content's children in order and returns the first match; every
    /// child must carry a CollectionFamilyInfoTab.
    /// </summary>
    private Transform GetSiblingOfFamilyType(FamilyType type)
    {
        foreach (Transform child in descriptionsScrollRect.content)
        {
            if (child.GetComponent<CollectionFamilyInfoTab>().familyType == type)
            {
                return child;
            }
        }

        return null;
    }

	public void HelpButtonPressed ()
	{		
        // Only forwards the press to HelpBoxUIManager.
        Singleton<HelpBoxUIManager>.Instance.CollectionScreenHelpBoxButtonPressed();
	}
}
