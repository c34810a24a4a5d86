/*
 * Runs the card enhance flow: a grid of the current deck's cards, a panel for choosing how many
 * levels to add to one card, and the hand-off to the results screen. ShowMainEnhanceScreen fills
 * the grid through the PopulateDeck coroutine behind a loading screen, and ClearDeck destroys the
 * grid when it is hidden. Picking an enhanceable card stores it in cardToEnhance and swaps to the
 * level panel. The plus, minus and max buttons adjust cardLevelsToIncrease and
 * totalCardEnhanceCost against the player's coins and the rarity's max level. The enhance button
 * sends the request to GameManager, and EnhanceResultReceived applies the new level and opens the
 * results.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnhanceScreenUIManager : Singleton<EnhanceScreenUIManager>
{
    public GameObject enhanceItemPrefab;
    public GameObject deckCardLayoutGroup;

    //Enhance Screen
    public GameObject enhanceCardsPanel;
    public GameObject setEnhanceLevelPanel;
    public GameObject enhanceGridPanel;
    public GameObject statSortDropdown;
    public Text statSortDropdownText;
    public GameObject sortOrderDropdown;
    public Text sortOrderDropdownText;

    public GameObject cardEntryPrefab;

    [Header("Main Enhance")]
    public GameObject mainEnhanceBackButton;

    [Header("Enhance Level Panel")]
    public Image enhancingCardImage;
    public Button maxLevelButton;
    public Button plusLevelButton;
    public Button minusLevelButton;
    public Text cardLevelText;

    public Text enhanceButtonTextWithCost;
    public GameObject confirmEnhanceButton;

    public GameObject enhanceLevelBackButton;

    /// <summary>
    /// Kept parallel with deckCardItems: both are filled together in PopulateDeck and cleared
    /// together in ClearDeck.
    /// </summary>
    List<GameObject> deckCardObjects;
    List<EnhanceCardSlotItem> deckCardItems;
    /// <summary>
    /// Set by EnhanceCardEntrySelected. The level, cost and text methods all read it, so it must be
    /// set before the level panel is used.
    /// </summary>
    Card cardToEnhance;
    int cardCurrentLevel = 1;
    /// <summary>
    /// Levels selected above the card's current level. A value of 0 means nothing can be bought,
    /// and the enhance button then does nothing.
    /// </summary>
    int cardLevelsToIncrease = 1;
    /// <summary>
    /// Holds -1 until ShowSetEnhanceLevelScreen or a level button computes a real cost.
    /// </summary>
    int totalCardEnhanceCost = -1;
    /// <summary>
    /// The grid's position, captured in Awake and again after PopulateDeck. ClearDeck restores it
    /// so a scrolled grid reopens at this position.
    /// </summary>
    Vector3 gridStartLoc;

    /// <summary>
    /// Maps UIElements ids to the six objects added in Awake for ShowUIElement and GetUIElement.
    /// Any other id throws KeyNotFoundException.
    /// </summary>
    Dictionary<UIElements, GameObject> uiElements;

    // Use this for initialization
    void Awake()
    {
        deckCardObjects = new List<GameObject>();
        deckCardItems = new List<EnhanceCardSlotItem>();

        uiElements = new Dictionary<UIElements, GameObject>();

        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_EnhanceButton, confirmEnhanceButton);
        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_MaxButton, maxLevelButton.gameObject);
        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_MinusButton, minusLevelButton.gameObject);
        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_PlusButton, plusLevelButton.gameObject);
        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_BackButton, enhanceLevelBackButton);

        uiElements.Add(UIElements.EnhanceScreen_BackButton, mainEnhanceBackButton);

        gridStartLoc = deckCardLayoutGroup.GetComponent<RectTransform>().position;
    }

    void OnEnable()
    {
        // Subscribed in OnEnable and removed in OnDisable, so only an enabled manager reacts to
        // connection changes.
        GameManager.onIsConnected += ConnectionStatusChanged;
    }
    void OnDisable()
    {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

    void ConnectionStatusChanged(bool isConnected)
    {
        // On disconnect, the grid is closed and the map, home screen and HUD are shown again.
        if (!isConnected)
        {
            ShowMainEnhanceScreen(false);

            Singleton<MapManager>.Instance.ShowMap(true);
            Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(true);
            Singleton<HUDUIManager>.Instance.ShowHUD(true);
        }
    }

    public void OnScroll()
    {
        foreach (EnhanceCardSlotItem item in deckCardItems)
        {
            // Each grid item checks its own bounds whenever the list scrolls.
            item.CheckOutOfBounds();
        }
    }

    public void ShowMainEnhanceScreen(bool show)
    {
        enhanceCardsPanel.SetActive(show);
        enhanceGridPanel.SetActive(show);

        if (show)
        {
            HUDUIManager.Instance.ShowPlayerAvatarHUD(false);
            
            // PopulateDeck turns this loading screen off once the grid is built.
            LoadingScreenUIManager.Instance.Loading(true);
            //Populate Deck Cards
            StartCoroutine(PopulateDeck(SingletonPersistent<GameManager>.Instance.currentCharacterDeck));
        }
        else
        {
            ClearDeck();
        }
    }

    public void SetEnhanceNotEnoughCoins()
    {
        // Zero levels makes SetEnhanceLevelEnhanceButtonPressed ignore the press.
        cardLevelsToIncrease = 0;

        //Display message popup
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotEnoughCoinsEnhance", true);

        Debug.LogWarning("You don't have enough coins to enhance this card!");
    }

    public void ShowSetEnhanceLevelScreen(bool show)
    {
        setEnhanceLevelPanel.SetActive(show);

        if (show)
        {
            // Loads the card art from Resources as CardImages/<fileName>_512. Hiding the panel
            // unloads the same sprite.
            enhancingCardImage.sprite = Resources.Load<Sprite>("CardImages/" + cardToEnhance.fileName +"_512");

            //choose an amount
            if (cardToEnhance.level < SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(cardToEnhance.rarity))
            {
                // Prices a single level, capped at the rarity's max; for example, level 3 with a
                // max of 10 prices 3 to 4.
                totalCardEnhanceCost = SingletonPersistent<GameManager>.Instance.ComputeEnhanceCost(cardToEnhance.level, Mathf.Min(cardToEnhance.level + 1, SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(cardToEnhance.rarity)));

                if (SingletonPersistent<GameManager>.Instance.playerStats.currentCoins >= totalCardEnhanceCost)
                {
                    cardLevelsToIncrease = 1;
                }
                else
                {
                    // totalCardEnhanceCost keeps the one-level price here, so the button shows
                    // what one level would cost while the selection is 0.
                    SetEnhanceNotEnoughCoins();
                }
            }
            else
            {
                cardLevelsToIncrease = 0;
                totalCardEnhanceCost = 0;
                Debug.LogError("Card is already max level. You're not supposed to be here.");
            }

            UpdateTextFields();
        }
        else
        {
            Resources.UnloadAsset(enhancingCardImage.sprite);
        }
    }

    public void EnhanceCardEntrySelected(Card myCard)
    {
        // Taps are acted on only while the grid is visible.
        if (enhanceCardsPanel.activeInHierarchy)
        {
            cardToEnhance = myCard;
            cardCurrentLevel = cardToEnhance.level;

            // cardToEnhance is set above first because ResetEnhanceLevelData calls
            // UpdateTextFields, which reads it.
            ResetEnhanceLevelData();
            ShowMainEnhanceScreen(false);
            ShowSetEnhanceLevelScreen(true);
        }
    }

    public void EnhanceScreenBackButtonPressed()
    {
        //Return to Home Screen
        if (enhanceCardsPanel.activeInHierarchy)
        {
            ShowMainEnhanceScreen(false);

            HomeScreenUIManager.Instance.ShowHomeScreen(true);
        }
        //Return to Enhace Grid Panel
        else if (setEnhanceLevelPanel.activeInHierarchy)
        {
            ShowSetEnhanceLevelScreen(false);
            ShowMainEnhanceScreen(true);
        }
        //Return to Select Enhance Screen
        else if (UpgradeResultsScreenUIManager.Instance.resultsPanel.activeInHierarchy)
        {
            UpgradeResultsScreenUIManager.Instance.ShowResultsScreen(false, null, ResultScreenViewMode.Enhance);
            ShowMainEnhanceScreen(true);
        }
    }

    public void EnhanceScreenMenuButtonPressed()
    {
    }

    public void ResetEnhanceLevelData()
    {
        cardLevelsToIncrease = 1;
        totalCardEnhanceCost = -1;
        UpdateTextFields();
    }

    public void EnhanceResultReceived(bool success)
    {
        LoadingScreenUIManager.Instance.Loading(false);

        if (success)
        {
            //Pass card's current attack and defense as old values
            int oldAttackValue = SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(cardToEnhance) + cardToEnhance.attackBonus;
            int oldDefenseValue = SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(cardToEnhance) + cardToEnhance.defenseBonus;

            //Show card update success
            cardToEnhance.level += cardLevelsToIncrease;

            //Refresh HUD to show coin difference
            HUDUIManager.Instance.RefreshHUD(false);

            ShowSetEnhanceLevelScreen(false);

            // The old level is recovered by subtraction; for example, level 5 after a 2-level
            // increase passes 3.
            UpgradeResultsScreenUIManager.Instance.PassOldValues(cardToEnhance.level - cardLevelsToIncrease, oldAttackValue, oldDefenseValue, cardToEnhance.attackBonus, cardToEnhance.defenseBonus);
            UpgradeResultsScreenUIManager.Instance.ShowResultsScreen(true, cardToEnhance, ResultScreenViewMode.Enhance);
        }
        else
        {
            //Display message popup
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mServerErrorEnhance", true);
            Debug.LogWarning("Could not enhance card, check with server");
        }
    }

    public void SetEnhanceLevelEnhanceButtonPressed()
    {
        //Check if the player is confirming the player is allowed to enhance
        if (cardLevelsToIncrease > 0)
        {
            if (SingletonPersistent<GameManager>.Instance.UserAuthenticated)
            {
                SingletonPersistent<GameManager>.Instance.RequestCardEnhance(cardToEnhance, cardToEnhance.level + cardLevelsToIncrease);

                LoadingScreenUIManager.Instance.Loading(true);
            }
            else
            {
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotLoginEnhance", true);
                Debug.LogWarning("Cannot enhance, not logged in");
            }
        }
    }

    public void SetEnhanceMaxButtonPressed()
    {
        //Update level, cost and top bar text
        while (SingletonPersistent<GameManager>.Instance.ComputeEnhanceCost(cardToEnhance.level, cardToEnhance.level + cardLevelsToIncrease) < SingletonPersistent<GameManager>.Instance.playerStats.currentCoins && cardToEnhance.level + cardLevelsToIncrease + 1 <= SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(cardToEnhance.rarity))
        {
            int testCost = SingletonPersistent<GameManager>.Instance.ComputeEnhanceCost(cardToEnhance.level, Mathf.Min(cardToEnhance.level + cardLevelsToIncrease + 1, SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(cardToEnhance.rarity)));

            if (SingletonPersistent<GameManager>.Instance.playerStats.currentCoins < testCost)
            {
                break;
            }
            
            SetEnhancePlusButtonPressed();
            UpdateTextFields();
        }
    }

    public void SetEnhancePlusButtonPressed()
    {
        // Total cost of one level more than selected, capped at the max. If the player cannot
        // afford it, nothing changes.
        int testCost = SingletonPersistent<GameManager>.Instance.ComputeEnhanceCost(cardToEnhance.level, Mathf.Min(cardToEnhance.level + cardLevelsToIncrease + 1, SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(cardToEnhance.rarity)));

        if (SingletonPersistent<GameManager>.Instance.playerStats.currentCoins < testCost)
        {
            return;
        }

        // At the max, the capped target equals the current one, so the cost stays the same and
        // only the level check below blocks the increase.
        totalCardEnhanceCost = testCost;
        if (SingletonPersistent<GameManager>.Instance.playerStats.currentCoins >= totalCardEnhanceCost
             && cardToEnhance.level + cardLevelsToIncrease + 1 <= SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(cardToEnhance.rarity))
        {
            cardLevelsToIncrease++;

            UpdateTextFields();
        }
    }

    public void SetEnhanceMinusButtonPressed()
    {
        // The selection never goes below 1 level, and a blocked 0 stays 0.
        cardLevelsToIncrease = Mathf.Max(Mathf.Min(1, cardLevelsToIncrease), cardLevelsToIncrease - 1);
        // After lowering the selection, the cost is recomputed from scratch for the smaller range.
        CalculateEnhanceCost();
        UpdateTextFields();
    }

    public void CalculateEnhanceCost()
    {
        // Prices the whole range from the current level to the selected target, not just the last
        // step.
        totalCardEnhanceCost = SingletonPersistent<GameManager>.Instance.ComputeEnhanceCost(cardToEnhance.level, cardLevelsToIncrease + cardToEnhance.level);
    }

    public void UpdateTextFields()
    {
        //Update the buttons
        enhanceButtonTextWithCost.text = string.Empty + totalCardEnhanceCost;

        //Update top texts
        cardLevelText.text = I2.Loc.ScriptLocalization.Get("mLevel") + "\n" + (cardToEnhance.level + cardLevelsToIncrease) + "/" + SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(cardToEnhance.rarity);
    }

    IEnumerator PopulateDeck(Card[] cards)
    {
        // Waits one frame after the panel is activated before building the grid.
        yield return null;

        for (int a = 0; a < cards.Length; a++)
        {
            // Null entries and cards of type None get no grid item.
            if (cards[a] != null && cards[a].cardType != CardType.None)
            {
                GameObject newCardObject = Instantiate(enhanceItemPrefab);
                newCardObject.transform.SetParent(deckCardLayoutGroup.transform, false);

                Image cardImage = newCardObject.transform.Find("CardImage").GetComponent<Image>();

                // Sets the card image from Unity, loads the image and assigns it to our card
                if (cards[a].cardType == CardType.Creature)
                {
                    // Creature art comes from column 1 of creatureSprites, and its size scales
                    // with the creature's footprint; for example, a 2 by 1 creature becomes 140 by
                    // 93.
                    cardImage.sprite = SingletonPersistent<GameManager>.Instance.creatureSprites[cards[a].cardID, 1];
                    cardImage.rectTransform.sizeDelta = new Vector2(cards[a].creatureWidth * 70, cards[a].creatureHeight * 93);
                }
                else if (cards[a].cardType == CardType.StackCard)
                {
                    cardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[cards[a].cardID];
                }
                else
                {
                    cardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[cards[a].cardID];
                }

                EnhanceCardSlotItem newCardObjectDeckCard = newCardObject.GetComponent<EnhanceCardSlotItem>();
                newCardObjectDeckCard.AssignCard(cards[a]);

                //Disable cards that cant be enhancerd
                //Tint the card with a new color and set the bool
                if (cards[a].level >= SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(cards[a].rarity))
                {
                    newCardObjectDeckCard.canEnhance = false;
                    cardImage.color = new Color(.5f, .5f, .5f, 1);
                }
                else
                {
                    newCardObjectDeckCard.canEnhance = true;
                }

                deckCardObjects.Add(newCardObject);
                deckCardItems.Add(newCardObjectDeckCard);
            }
            else
            {
                continue;
            }
        }

        // Re-captured after building so ClearDeck restores the populated grid's position.
        gridStartLoc = deckCardLayoutGroup.GetComponent<RectTransform>().position;

        LoadingScreenUIManager.Instance.Loading(false);
    }

    void ClearDeck()
    {
        for (int a = 0; a < deckCardObjects.Count; a++)
        {
            Destroy(deckCardObjects[a]);
        }

        deckCardObjects.Clear();
        deckCardItems.Clear();

        deckCardLayoutGroup.transform.position = gridStartLoc;
    }

    public void EnhanceResultsOKButtonPressed()
    {
        UpgradeResultsScreenUIManager.Instance.ShowResultsScreen(false, null, ResultScreenViewMode.Enhance);
        // Closing the results rebuilds the grid from the current deck, so the enhanced card shows
        // its new level and state.
        ShowMainEnhanceScreen(true);
    }

    public void ShowUIElement(bool show, UIElements uiElement)
    {
        uiElements[uiElement].SetActive(show);
    }

    public GameObject GetUIElement(UIElements uiElement)
    {
        // Each value is already a GameObject, so .gameObject returns the same object.
        return uiElements[uiElement].gameObject;
    }
}
