/*
 * Drives the creature screen of the PvP mode, which has two modes tracked in currentState: a
 * carousel for picking a creature and reaching its journey map, and a key duel where the first
 * missing key piece is picked, opponents holding keys are downloaded and a battle is started.
 * ShowPVPCreatureSelect and ShowPVPCreatureScreen switch between the modes. Both end in
 * PopulateCreature, which may auto-select a piece and so start an opponent download whose
 * callback, PopulatePlayerTargets, fills the grid and then shows the stolen-key banner. Shared
 * state is the selected creature and piece ids plus GameManager data. The land-clear flow and a
 * two-step tutorial run on coroutines that poll public flags.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class PVPCreatureScreenUIManager : Singleton<PVPCreatureScreenUIManager>
{
    public GameObject mainPVPCreaturePanel;
    public GameObject backButton;
    public GameObject creatureRefillEnergyPromptPanel;

    [Header("Journey")]
    public GameObject journeyPanel;
    public GameObject landClearPanel;
    /// <summary>
    /// Indexed by creature id; ShowPVPCreatureSelect tells each map its own position in this list,
    /// and FadeInCreatureConstellation picks one by the quest's creature id.
    /// </summary>
    public List<JourneyCreatureMap> creatureMaps;
    public ScrollRectSnap creaturesMapSnap;
    public GameObject creatureFadingInBlocker;
    public GameObject landClearedButton;
    public Text fishHeadWonText;

    [Header("Creature Unlocked")]
    public GameObject creatureUnlockedPanel;

    [Header("Current Creature")]
    public Text currentCreatureNameText;
    public Text currentCreatureLevelText;
    public Text currentCreatureNameCageText;
    public Text currentCreatureLevelCageText;
    public Image[] currentCreatureDurabilityHearts;
    public PVPCreatureKeysGroup currentCreatureKeysGroup;
    public GameObject loadedPlayersGrid;
    public GameObject playersLoadedPrefab;
    public GameObject cardFrontlinePrefab;
    public GameObject creaturePiecePrefab;
    public GameObject creatureBottomPrefab;
    /// <summary>
    /// Spawned opponent entries; ClearPlayers destroys and empties them before each reload and when
    /// the key duel screen closes.
    /// </summary>
    public List<GameObject> targetPlayersList;
    public List<GameObject> frontLineList;
    public List<PVPFrontFormationEntryItem> frontLineListScript;
    public List<GameObject> creatureKeysList;
    public List<GameObject> creaturePlaceholderKeyInfoList;
    public List<GameObject> creatureBottomList;
    public List<PVPCreatureLowerInfo> creatureBottomListScript;
    public List<GameObject> highlightImageLocations;
    public GameObject highlightedKeyCursor;
    /// <summary>
    /// Key piece fought for; PopulateCreature sets it to the first missing piece, and
    /// StartPVPCreatureBattle overwrites it with the piece actually chosen.
    /// </summary>
    public int selectedCreaturePieceId;
    /// <summary>
    /// Creature id used to index creatures, creatureEyes, masterCreatureDeck and
    /// masterCreatureDeckByCardID; it is not an index into currentCreatureDeck.
    /// </summary>
    public int selectedCreatureId;
    /// <summary>
    /// Index into currentCreatureDeck for the selected creature. ShowPVPCreatureScreen resets it to
    /// -1, and SelectedNewCreaturePiece treats -1 as level 1.
    /// </summary>
    int currentCreatureIndex;
    public bool topIsMoving;
    public bool bottomIsMoving;
    PVPOpponent selectedOpponent;
    PVPPlayerEntryItem selectedEntryItem;
    private int highestCreatureIdVisible = 0;

    [Header("Help Boxes")]
    public HelpBoxItemComponents[] helpBoxItems;
    public HelpBoxItemComponents[] pvpKeyHelpBoxItems;

    [Header("Creatures")]
    public ScrollRect creatureScroll;
    public float creatureGridDivisor;
    public GameObject[] creatures;
    public GameObject[] creatureEyes;
    public List<int> creatureIDs;
    public GameObject playersPanel;
    public ScrollRectSnap creatureSnap;
    public ScrollRect creatureImageScroll;
    public PaginationDotView pageDots;
    public GameObject journeyButton;
    public GameObject rescueButton;

    /// <summary>
    /// Highest creature id the carousel may reach, taken from the current quest when the selection
    /// screen opens; SetScrollPosition clamps to it.
    /// </summary>
    int maxCreatureID;

    [Header("Key Stolen")]
    public GameObject keyStolenBanner;
    public Text keyStealersText;
    public UnityEngine.UI.Slider keyStolenTimeBar;

    /// <summary>
    /// Picks the Back and Help targets and decides whether hiding the screen also hides the journey
    /// panel.
    /// </summary>
    PVPScreenState currentState;

    [Header("Trigger One")]
    public GameObject starFirstPartTriggerOne;
    public GameObject starSecondPartTriggerOne;
    public GameObject lividRescueButton;
    public GameObject lividRescueGuideArrow;
    public GameObject lividBlockAllButRescuePanel;
    public Image lividConstellationBackgroundImage;
    public GameObject starPartOneSpeechBubbleAnchor;
    public GameObject starPartTwoSpeechBubbleAnchor;
    public bool doStarFirstStepTriggerOne;
    public bool doStarSecondStepTriggerOne;

    /// <summary>
    /// Set from outside through SetLastPlayerBattled so FightPreviousOpponent can rematch without a
    /// new pick.
    /// </summary>
    PVPOpponent lastPlayerBattled;

    void OnEnable()
    {
        // Subscribed only while enabled and removed in OnDisable, so a disabled manager never
        // reacts to connection changes.
        GameManager.onIsConnected += ConnectionStatusChanged;
        SetDefaultsOnEnable();
    }

    void OnDisable()
    {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

    /// <summary>
    /// Hides the tutorial visuals on every enable, but the doStar flags keep their values, so a
    /// tutorial step left pending still forces creature 0 in ShowPVPCreatureSelect.
    /// </summary>
    void SetDefaultsOnEnable()
    {
        starFirstPartTriggerOne.SetActive(false);
        starSecondPartTriggerOne.SetActive(false);
        lividRescueGuideArrow.SetActive(false);
    }

    void SetScrollPosition(int index)
    {
        // The clamp runs before the offset: with maxCreatureID 6, an index of 9 becomes 6, then
        // -2, giving x = -2 * creatureGridDivisor. Index 0 gives 4 * creatureGridDivisor.
        index = Mathf.Clamp(index, 0, maxCreatureID);
        index = -index + 4;
        Vector3 pos = creatureScroll.content.localPosition;
        pos.x = index * creatureGridDivisor;
        creatureScroll.content.localPosition = pos;

        // The image strip gets the same position so it stays aligned with the creature grid.
        creatureImageScroll.content.localPosition = pos;
    }

    public void SetLastPlayerBattled(PVPOpponent p)
    {
        lastPlayerBattled = p;
    }

    void Update()
    {
        if (mainPVPCreaturePanel.activeSelf)
        {
            // Escape acts only in the main gameplay scene with UI input enabled, and never while
            // the unlock cage panel is showing, so the unlock flow can't be skipped.
            if(SingletonPersistent<GameManager>.Instance.IsMainGameplayScene && Singleton<UIManager>.Instance.IsInputEnabled)
            {
                // back button
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    if (!creatureUnlockedPanel.activeSelf)
                    {
                        PVPCreatureBackButtonPressed();
                    }
                }
            }

            if (creatureScroll.enabled)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    // On mouse release the snap target is compared with the current selection. A
                    // change calls ShowPVPCreatureSelect again, and because the panel is already
                    // active only the refresh half of that method runs.
                    int targetIndex = creatureSnap.TargetIndex;
                    if (targetIndex != selectedCreatureId)
                    {
                        ShowPVPCreatureSelect(true, targetIndex);
                    }
                }
            }
        }
    }

    void ConnectionStatusChanged(bool isConnected)
    {
        // Leaves for Home only when the connection drops while this panel is visible.
        if(!isConnected && mainPVPCreaturePanel.activeSelf)
        {
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true);
        }
    }

    public void ShowPVPCreatureSelect(bool show, int creatureID)
    {
        // Quest setup runs only when the panel goes from hidden to shown; later calls with show
        // true just refresh the selection.
        if (show && !mainPVPCreaturePanel.activeSelf)
        {
            // The quest index is clamped to the last quest. With 5 quests and currentQuest 7,
            // quests[4] gives the reachable creature limit.
            maxCreatureID = SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, SingletonPersistent<GameManager>.Instance.quests.Length - 1)].QuestCreatureID;

            // One dot per creature from 0 through maxCreatureID inclusive, hence the +1.
            pageDots.InitWithDotCount(maxCreatureID + 1);
            pageDots.UpdateWithSelectedIndex(creatureID);

            creatureSnap.minIndex = 0;
            creatureSnap.maxIndex = maxCreatureID;
            journeyPanel.SetActive(show);
            for (var i = 0; i < creatureMaps.Count; i++)
            {
                creatureMaps[i].AssignCreatureIndex(i);
            }
            creaturesMapSnap.minIndex = 0;
            creaturesMapSnap.maxIndex = maxCreatureID;
            // While tutorial step two is pending, the carousel and the selected creature are both
            // forced to creature 0.
            if(doStarSecondStepTriggerOne)
            {
                creatureID = 0;
            }
            SetScrollPosition(creatureID);
            currentState = PVPScreenState.PVPCreatureSelection;
        }
        else if(!show)
        {
            // The journey panel is hidden only when closing from selection mode; closing from the
            // key duel leaves it as it is.
            if(currentState == PVPScreenState.PVPCreatureSelection)
            {
                journeyPanel.SetActive(show);
            }
        }
        
        mainPVPCreaturePanel.SetActive(show);
        
        if (show)
        {
            selectedCreatureId = creatureID;
            // With no pending unlock this is plain selection mode. A pending unlock skips straight
            // to the key duel screen, which shows the unlock cage.
            if(SingletonPersistent<GameManager>.Instance.newCreatureUnlocked == null)
            {
                // The carousel scroll stays enabled only in this mode; Update reads snap targets
                // only while it is enabled.
                creatureScroll.enabled = true;
                backButton.SetActive(true);
                creatureUnlockedPanel.SetActive(false);
                // Hiding the keys group here makes PopulateCreature skip the missing-piece search
                // and the auto key pick.
                currentCreatureKeysGroup.gameObject.SetActive(false);

                playersPanel.SetActive(false);
                pageDots.gameObject.SetActive(true);
                pageDots.UpdateWithSelectedIndex(selectedCreatureId);

                journeyButton.SetActive(true);
                rescueButton.SetActive(true);

                Singleton<MapManager>.Instance.SetCreatureID(creatureID);

                creatureSnap.TargetIndex = creatureID;
                Singleton<HUDUIManager>.Instance.RefreshPVPEnergy();
                PopulateCreature();
            }
            else
            {
                ShowPVPCreatureScreen(true, creatureID);
            }
        }
        else
        {
            creatureScroll.enabled = false;
        }
    }

    public void ShowPVPCreatureScreen(bool show, int creatureID)
    {
        mainPVPCreaturePanel.SetActive(show);
        // The carousel is locked whenever this method runs, whether showing or hiding.
        creatureScroll.enabled = false;
        if (show)
        {
            Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(false);
            Singleton<HUDUIManager>.Instance.ShowCurrencies(false);
            currentState = PVPScreenState.PVPCreatureKeyDuel;
            pageDots.gameObject.SetActive(false);
            currentCreatureKeysGroup.gameObject.SetActive(true);
            journeyButton.SetActive(false);
            rescueButton.SetActive(false);

            playersPanel.SetActive(true);
            selectedCreatureId = creatureID;
            // Reset to -1 so an old index is never used when the creature is not found in the deck
            // below.
            currentCreatureIndex = -1;
            if(SingletonPersistent<GameManager>.Instance.newCreatureUnlocked == null)
            {
                backButton.SetActive(true);
                creatureUnlockedPanel.SetActive(false);
            }
            else
            {
                backButton.SetActive(false);
                creatureUnlockedPanel.SetActive(true);
                loadedPlayersGrid.SetActive(false);
                // During an unlock the unlocked card replaces the requested creature id, and its
                // deck index and level are looked up here.
                selectedCreatureId = SingletonPersistent<GameManager>.Instance.newCreatureUnlocked.cardID;
                for (var i = 0; i <  SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; i++)
                {
                    if(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].cardID == selectedCreatureId)
                    {
                        currentCreatureIndex = i;
                        break;
                    }
                }
                // Shows the current level in the cage for now; PopulateCreature, called below,
                // writes the level texts again.
                string levelString = ScriptLocalization.Get("mLevel") + " " + SingletonPersistent<GameManager>.Instance.currentCreatureDeck[currentCreatureIndex].level;
                currentCreatureLevelCageText.text = levelString;
                currentCreatureLevelText.text = levelString;
            }
            
            SetScrollPosition(selectedCreatureId);
            Singleton<HUDUIManager>.Instance.RefreshPVPEnergy();
            PopulateCreature();
        }
        else
        {
            // Hiding destroys the downloaded opponent entries and brings back the avatar and
            // currency HUD hidden when the screen opened.
            ClearAllLists();
            Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(true);
            Singleton<HUDUIManager>.Instance.ShowCurrencies(true);
        }
    }

    public void JourneyButtonPressed()
    {
        var quests = SingletonPersistent<GameManager>.Instance.quests;
        var currentQuest = quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, quests.Length - 1)];
        // A creature that belongs to the current quest opens that quest's node directly.
        if(currentQuest.QuestCreatureID == selectedCreatureId)
        {
            Singleton<MapManager>.Instance.QuestNodeSelected(currentQuest.QuestID);
        }
        else
        {
            // Otherwise the first quest with this creature is opened on the map. If no quest
            // matches, only the currency HUD is shown again.
            for(int i = 0; i < quests.Length; i++)
            {
                if(quests[i].QuestCreatureID == selectedCreatureId)
                {
                    //Show old map
                    Singleton<MapManager>.Instance.ShowMap(true);
                    Singleton<MapManager>.Instance.QuestNodeSelected(quests[i].QuestID);
                    return;
                }
            }
            Singleton<HUDUIManager>.Instance.ShowCurrencies(true);
        }
    }

    public void RescueButtonPressed()
    {
        // Opens the key duel for the creature shown in the carousel through the UI state machine,
        // not by calling ShowPVPCreatureScreen directly.
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true, selectedCreatureId);
    }

    public void PVPCreatureUnlockedContinueButtonPressed()
    {
        backButton.SetActive(true);
        creatureUnlockedPanel.SetActive(false);
        
        // Level is capped at 5. A level of 1 means the creature was just unlocked, so play moves
        // on to the next creature; higher levels go to the deck builder.
        int level = Mathf.Min(5, SingletonPersistent<GameManager>.Instance.currentCreatureDeck[currentCreatureIndex].level);
        
        if (level == 1)
        {//Fight next monster
            // The next id is limited by both the master deck size and the current quest's
            // creature. If selected was 3 and the quest creature is 3, 4 is too high and it falls
            // back to 3.
            selectedCreatureId++;
            if (selectedCreatureId >= SingletonPersistent<GameManager>.Instance.masterCreatureDeck.Length
            || selectedCreatureId > SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, SingletonPersistent<GameManager>.Instance.quests.Length - 1)].QuestCreatureID)
            {
                selectedCreatureId = SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, SingletonPersistent<GameManager>.Instance.quests.Length - 1)].QuestCreatureID;
            }
            // Passing null clears the pending unlock, which lets the screen later show in plain
            // mode.
            SingletonPersistent<GameManager>.Instance.ShowCreatureUnlocked(null);
        }
        else
        {
            SingletonPersistent<GameManager>.Instance.ClearCreatureUnlocked();
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder, false, false);
            // The deck builder tab is pressed in a coroutine so it runs after the DeckBuilder
            // state change rather than inside it.
            StartCoroutine(SetDeckBuilderToCreatureTab());
        }
    }

    IEnumerator SetDeckBuilderToCreatureTab()
    {
        // Waits until the end of the current frame before pressing the tab.
        yield return new WaitForEndOfFrame();
        Singleton<DeckBuilderUIManager>.Instance.CreaturesTabPressed();
    }

    public void PVPCreatureBackButtonPressed()
    {
        // Back from the key duel goes to the quest path; back from selection goes Home.
        if(currentState == PVPScreenState.PVPCreatureKeyDuel)
        {
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.QuestPath);
        }
        else
        {
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home);
        }
    }

    public void PlayerSelected(PVPOpponent p, PVPPlayerEntryItem item)
    {
        selectedOpponent = p;
        selectedEntryItem = item;
    }

    public void PopulateCreature()
    {
        // These defaults apply when the creature is not in the player's deck: level 1, durability
        // 1 and unusable.
        int currentLevel = 1;
        int nextLevel = 1;
        int durability = 1;
        bool canUseCreature = false;

        for(int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; i++)
        {
            if(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].cardID == selectedCreatureId)
            {
                currentCreatureIndex = i;
                // nextLevel is the level one step up, capped at 5. For a level 3 creature it is 4,
                // and that is the value shown in the level text below.
                nextLevel = Mathf.Min(5, SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].level + 1);
                durability = SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].creatureDurability;
                currentLevel = SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].level;
                if(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].creatureDurability > 0)
                    canUseCreature = true;
                break;
            }
        }

        // The eyes object is shown for a creature that can't be used (not owned, or durability 0)
        // and hidden otherwise.
        creatureEyes[selectedCreatureId].SetActive(!canUseCreature);

        // For the creature just unlocked, the eyes are forced on and then hidden two seconds later
        // by DelayOpenCreatureEyes.
        if (SingletonPersistent<GameManager>.Instance.newCreatureUnlocked != null && SingletonPersistent<GameManager>.Instance.newCreatureUnlocked.cardID == selectedCreatureId)
        {
            if(!creatureEyes[selectedCreatureId].activeSelf)
            {
                creatureEyes[selectedCreatureId].SetActive (true);
            }

            // Steps back one level so the unlock shows the level reached rather than the next one.
            // A level 2 unlock has nextLevel 3, which becomes 2; a nextLevel of 1 is left alone.
            if (nextLevel != 1)
            {
                nextLevel--;
            }

            StartCoroutine (DelayOpenCreatureEyes (creatureEyes [selectedCreatureId]));
        }

        // Key list is open
        if (currentCreatureKeysGroup.gameObject.activeSelf)
        {
            currentCreatureKeysGroup.AssignCreatureInfo(selectedCreatureId, currentLevel);
            // Walks the creature's pieces in order and keeps the first one the player lacks. If
            // all are owned, selectedCreaturePieceId keeps its previous value.
            bool hasFirstMissingPiece = false;
            for (int i = 0; i < SingletonPersistent<GameManager>.Instance.piecesPerCreature; i++)
            {
                bool hasIt = false;
                if (SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces.Contains(SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[selectedCreatureId].creaturePieces[i]))
                {
                    hasIt = true;
                }
                if (!hasIt && !hasFirstMissingPiece)
                {
                    selectedCreaturePieceId = SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[selectedCreatureId].creaturePieces[i];
                    hasFirstMissingPiece = true;
                }
            }
        }


        // Auto-selecting starts an opponent download, so it happens only in the key duel with no
        // unlock showing.
        if (SingletonPersistent<GameManager>.Instance.newCreatureUnlocked == null && playersPanel.activeSelf)
        {
            // Auto select highlighted key
            SelectedNewCreaturePiece(selectedCreaturePieceId);
        }


        currentCreatureNameText.text = currentCreatureNameCageText.text = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[selectedCreatureId].cardName.ToString();

        if (currentLevel >= 5)
        {
            currentCreatureLevelText.text = currentCreatureLevelCageText.text = ScriptLocalization.Get("hMaxLevel");
        }
        else
        {
            // A creature missing from the player's deck always reads level 1, whatever nextLevel
            // holds.
            if (SingletonPersistent<GameManager>.Instance.GetCreatureCardFromPlayerDeck(selectedCreatureId) == null)
            {
                currentCreatureLevelText.text = currentCreatureLevelCageText.text = ScriptLocalization.Get("mLevel") + " 1";
            }
            else
            {
                currentCreatureLevelText.text = currentCreatureLevelCageText.text = ScriptLocalization.Get("mLevel") + " " + nextLevel.ToString();
            }
        }
    }

    IEnumerator DelayOpenCreatureEyes(GameObject creatureEyes)
    {
        yield return new WaitForSeconds(2f);
        // A destroyed Unity object compares equal to null, so this guards against the eyes object
        // being removed during the two-second wait.
        if(creatureEyes != null)
        {
            creatureEyes.SetActive (false);
        }
    }

    public void LoadNewPlayers()
    {
        // The loading screen stays up until PopulatePlayerTargets turns it off in the download
        // callback.
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        loadedPlayersGrid.SetActive(true);
        
        SingletonPersistent<GameManager>.Instance.DownloadPVPOpponentsForCreature(selectedCreatureId, PopulatePlayerTargets);
    }

    public void PopulatePlayerTargets()
    {
        // If the players panel was closed before the download finished, no entries are built, but
        // loading is still turned off and the stolen-key banner is still checked.
        if(playersPanel.activeSelf)
        {
            currentCreatureKeysGroup.HighlightKey(selectedCreaturePieceId);
            if (SingletonPersistent<GameManager>.Instance.currentPVPOpponents == null || SingletonPersistent<GameManager>.Instance.currentPVPOpponents.Length <= 0)
            {
                // No PVP Opponents
                // Show message panel
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoPVPOpponents", true);
                Debug.LogWarning("No PVP opponents downloaded");
            }
            else
            {
                // One entry per downloaded opponent, none selected. Each is tracked in
                // targetPlayersList so ClearPlayers can destroy it.
                for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentPVPOpponents.Length; i++)
                {
                    GameObject loadedItem = (GameObject)Instantiate(playersLoadedPrefab);
                    loadedItem.transform.SetParent(loadedPlayersGrid.transform, false);
                    PVPPlayerEntryItem loadedItemScript = loadedItem.GetComponent<PVPPlayerEntryItem>();
                    loadedItemScript.AssignPlayer(SingletonPersistent<GameManager>.Instance.currentPVPOpponents[i]);
                    loadedItemScript.SetSelected(false);
                    targetPlayersList.Add(loadedItem);
                }
            }
        }
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        DisplayStolenKeyNotification();
    }

    public void SelectedNewCreaturePiece(int pieceID)
    {
        // Counts how many copies of this piece id the player already owns, since creaturePieces
        // can hold duplicates.
        int pieceCount = 0;
        for (int i = 0; i < SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces.Count; i++)
        {
            if (SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces[i] == pieceID)
            {
                pieceCount++;
            }
        }

        int level = 1;
        if(currentCreatureIndex != -1)
        {
            level = SingletonPersistent<GameManager>.Instance.currentCreatureDeck[currentCreatureIndex].level;
        }

        // Limit the amount of duplicate keys a creature can have 
        if (level < SingletonPersistent<GameManager>.Instance.unlimitedKeysAtLevel &&
            pieceCount >= SingletonPersistent<GameManager>.Instance.maxKeyCount)
        {
            return;
        }

        SingletonPersistent<AudioManager>.Instance.creatureKeySelected.Play();
        selectedCreaturePieceId = pieceID;

        // Old entries are destroyed before the new download so the grid only lists opponents for
        // this piece.
        ClearPlayers();
        LoadNewPlayers();
    }

    public void FightPreviousOpponent()
    {
        // Relies on SetLastPlayerBattled having been called earlier; the battle checks below then
        // run as for a normal pick.
        selectedOpponent = lastPlayerBattled;
        PVPCreatureBattleButtonPressed();
    }

    public void PVPCreatureBattleButtonPressed()
    {
        // An empty key means no opponent was picked, so only a warning is logged.
        if (!string.IsNullOrEmpty(selectedOpponent.key))
        {
            Singleton<BattleUIManager>.Instance.GetBattleTip();
            // The order of checks is energy first, then formation. Only when both pass does
            // recording start and the battle coroutine run.
            if(SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy >= SingletonPersistent<GameManager>.Instance.pvpCreatureBattleEnergyCost)
            {  
                if(SingletonPersistent<GameManager>.Instance.IsPlayerFormationValid())
                {
                    if(SingletonPersistent<GameManager>.Instance.useEveryPlay)
                    {
                        Singleton<BattleUIManager>.Instance.TurnOffEveryPlayButtons();
                        SingletonPersistent<EveryPlayManager>.Instance.StartDuelRecording();
                    }
                    StartCoroutine(StartPVPCreatureBattle());
                }
                else
                {
                    // Prompt to show an invalid formation warning
                    Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoDeckFormation", true);
                }
            }
            else
            {
                // With no extra refills left the refill store opens; otherwise the in-screen
                // prompt offers to use one.
                if(SingletonPersistent<GameManager>.Instance.playerStats.extraEnergyRefills <= 0)
                {
                    Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EnergyRefill, true, false);
                }
                else
                {
                    ShowCreatureEnergyRefillPrompt(true);
                }
            }
        }
        else
        {
            Debug.LogWarning("No opponent to battle, select another creature piece");
        }
    }

    IEnumerator StartPVPCreatureBattle()
    {
        // The chosen entry flashes for 0.4 seconds with input disabled so no other tap can land
        // during the flash.
        if (selectedEntryItem != null)
        {
            Singleton<UIManager>.Instance.DisableInput();
            selectedEntryItem.FlashButton();
            yield return new WaitForSeconds(0.4f);
            Singleton<UIManager>.Instance.EnableInput();
        }
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        // The piece fought for is the chosen key when the opponent holds it, else random among
        // those they hold. It is -1 when they hold none.
        Singleton<BattleManager>.Instance.currentPVPCreaturePiece = ChooseCreaturePiece(selectedOpponent);

        // A battle started from this screen with no quest set gets a placeholder quest from the
        // current quest id and the selected creature, so later code that reads myCurrentQuest has
        // one.
        if (Singleton<BattleManager>.Instance.myCurrentQuest == null)
        {
            Quest q = new Quest();
            q.QuestID = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
            q.QuestCreatureID = selectedCreatureId;
            Singleton<BattleManager>.Instance.myCurrentQuest = q;
        }

        // The piece fought for becomes the selected one; the rival list is not reloaded while the
        // battle loads.
        selectedCreaturePieceId = Singleton<BattleManager>.Instance.currentPVPCreaturePiece;

        Debug.Log("creature piece " + Singleton<BattleManager>.Instance.currentPVPCreaturePiece);
        // The battle itself goes on in GameManager after this request; the loading screen turned
        // on above stays up.
        SingletonPersistent<GameManager>.Instance.RequestPVPDetails(selectedOpponent, true);
    }

    /// <summary>
    /// Returns the chosen key if the opponent holds it, -1 for an empty list, otherwise a
    /// uniformly random piece; Random.Range
    /// with ints excludes the upper bound.
    /// </summary>
    private int ChooseCreaturePiece(PVPOpponent opponent)
    {
        List<CreaturePiece> availableCreaturePieces = opponent.availableCreaturePieces;
        // Exists is checked before the count, and on an empty list it is false, so the empty case
        // still reaches the -1 return.
        if (availableCreaturePieces.Exists(p => p.creaturePieceID == selectedCreaturePieceId))
        {
            return selectedCreaturePieceId;
        }
        if (availableCreaturePieces.Count < 1)
        {
            return -1;
        }
        else if (availableCreaturePieces.Count == 1)
        {
            return availableCreaturePieces[0].creaturePieceID;
        }
        else
        {
            // With 3 pieces held, randomPieceIndex is 0, 1 or 2.
            int randomPieceIndex = Random.Range(0, availableCreaturePieces.Count);
            return availableCreaturePieces[randomPieceIndex].creaturePieceID;
        }
    }

    public void ShowCreatureEnergyRefillPrompt(bool show)
    {
        creatureRefillEnergyPromptPanel.SetActive(show);
    }

    public void EnergyRefillButtonPressed()
    {
        Debug.Log("Use energy potion!");

        // Requests a refill for the PvP creature battle type; whether the prompt closes afterwards
        // is left to that request.
        SingletonPersistent<GameManager>.Instance.RequestEnergyPurchase(BattleType.PVPCreatureBattle, false);

    }

    public void EnergyRefillBackButtonPressed()
    {
        ShowCreatureEnergyRefillPrompt(false);
    }

    private void ClearPlayers()
    {
        foreach(GameObject g in targetPlayersList)
        {
            Destroy(g);
        }
        targetPlayersList.Clear();
    }

    private void ClearAllLists()
    {
        ClearPlayers();
    }

    public void DisplayStolenKeyNotification()
    {
        // A count of 0 hides the banner and leaves keyStealers untouched.
        int count = SingletonPersistent<GameManager>.Instance.GetKeyStealersCountByCreatureID(selectedCreatureId);

        if (count == 0)
        {
            keyStolenBanner.SetActive(false);
            return;
        }

        keyStolenBanner.SetActive(true);
        string message = string.Empty;
        bool first = true;

        List<int> keysToRemove = new List<int>();

        // Every stealer in the whole dictionary is checked, and those whose stolen piece belongs
        // to another creature are skipped.
        foreach(KeyValuePair<int, KeyStealer> kvp in SingletonPersistent<GameManager>.Instance.keyStealers)
        {
            KeyStealer st = kvp.Value;
            string name = st.stealerName;
            int keyid = kvp.Key;
            Debug.Log(kvp.Value.stealerUserID + " aka " + name + " user stole your key" + keyid);
            var card = SingletonPersistent<GameManager>.Instance.GetCreatureCardFromPieceID(keyid);
            if (card.cardID != selectedCreatureId) continue;

            // Each entry after the first starts on a new line, so there is no leading or trailing
            // line break.
            if (!first)
            {
                message += "\n";
            }

            // keyid % 5 + 1 gives the key's number within its creature: piece 12 gives 12 % 5 = 2,
            // so 3 is passed for the numeral.
            message += name + " " + ScriptLocalization.Get("mKeyStolen") + " " + SingletonPersistent<GameManager>.Instance.GetCreatureNameFromPieceID(keyid) + " " +
                SingletonPersistent<GameManager>.Instance.ConvertNumberToRomanNumeral(keyid % 5 + 1);

            first = false;

            // Matching keys are removed after the loop, since removing entries from a Dictionary
            // while enumerating it throws. Removal means each theft is announced only once.
            keysToRemove.Add(kvp.Key);
        }

        // Remove from our list
        for (int i = 0; i < keysToRemove.Count; i++)
        {
            SingletonPersistent<GameManager>.Instance.keyStealers.Remove(keysToRemove[i]);
        }

        keyStealersText.text = message;

        // Each call starts its own countdown coroutine; the banner hides when the bar empties.
        StartCoroutine(AnimatingStolenKeyWindowBar());
    }

    private IEnumerator AnimatingStolenKeyWindowBar()
    {
        keyStolenTimeBar.value = 1;

        while(keyStolenTimeBar.value > 0)
        {
            // Losing 1/8 of the full bar per second, the bar goes from 1 to 0 in about eight
            // seconds at any frame rate.
            keyStolenTimeBar.value -= Time.deltaTime / 8;
            yield return null;
        }
        
        HideStolenKeyNotification();
        yield return null;
    }

    public void HideStolenKeyNotification()
    {
        keyStolenBanner.SetActive(false);
    }

    public void HelpButtonPressed()
    {
        // Help content follows the mode: the key duel gets the PvP key help, and selection gets
        // the general creature help.
        if (currentState == PVPScreenState.PVPCreatureKeyDuel)
        {
            Singleton<HelpBoxUIManager>.Instance.PVPCreatureScreenHelpBoxButtonPressed();
        }
        else
        {
            Singleton<HelpBoxUIManager>.Instance.CreatureScreenHelpBoxButtonPressed();
        }
    }

    // --------------- CREATURE LAND CLEAR LANDING ---------------
    public void JourneyPrepareCompletionEvents()
    {
        // The quest's creature id is used directly as the index into creatureMaps.
        int creatureIndex = Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID;
        StartCoroutine(FadeInCreatureConstellation(creatureIndex));
    }

    private IEnumerator FadeInCreatureConstellation(int creatureIndex)
    {
        yield return new WaitForEndOfFrame();
        // The blocker covers the screen during the 3 second fade, and the land-cleared button
        // appears only after the same wait.
        creatureFadingInBlocker.SetActive(true);
        creatureMaps[creatureIndex].FadeInCreatureImage(true, 3.0f);
        yield return new WaitForSeconds(3.0f); // Fade in time
        landClearedButton.SetActive(true);

        yield return null;
    }

    public void GoToLandClearPanelButtonPressed()
    {
        // Clears the fade overlay and button, grants the journey-clear achievement and then shows
        // the land-clear panel.
        landClearedButton.SetActive(false);
        creatureFadingInBlocker.SetActive(false);
        Singleton<BattleUIManager>.Instance.JourneyClearAchievementUnlocked();
        ShowLandClearPanel(true);
    }

    public void SetFishHeadWonText(int amount)
    {
        // The amount comes first, followed by the localized currency name.
        fishHeadWonText.text = amount + " " + ScriptLocalization.Get ("bFishheads");
    }

    

    public void ShowLandClearPanel(bool show)
    {
        landClearPanel.SetActive(show);
    }

    public void LandClearNextButtonPressed()
    {
        ShowLandClearPanel(false);
        // Moves the carousel to the creature after the one just cleared, through the snap
        // component on the scroll object.
        int nextCreatureIndex = Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID + 1;
        creatureScroll.gameObject.GetComponent<ScrollRectSnap>().ForceScrollToIndex(nextCreatureIndex);
    }

    public void ContinueTriggerOnePartOne()
    {
        // The flag is set before the wait coroutine starts, so the loop waits until
        // SetStarPartOneTriggerOneToFalse clears it.
        doStarFirstStepTriggerOne = true;
        ToggleStarFirstPartTriggerOne(true);
        StartCoroutine(WaitForTriggerOnePartOneToFinish());
    }

    public IEnumerator WaitForTriggerOnePartOneToFinish()
    {
        // Polls every 0.1 seconds instead of each frame.
        while (doStarFirstStepTriggerOne)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Singleton<HomeScreenUIManager>.Instance.SetJourneyTriggerOneNotificationToDisabled();
        // Step two is flagged as pending before the 0.5 second delay, so opening the selection
        // screen during the gap already forces creature 0.
        doStarSecondStepTriggerOne = true;
        ToggleStarFirstPartTriggerOne(false);
        // Invoke calls the method by name, so renaming StartTriggerOnePartTwo would stop step two
        // from starting.
        Invoke("StartTriggerOnePartTwo", 0.5f);
    }

    public void StartTriggerOnePartTwo()
    {
        doStarSecondStepTriggerOne = true;
        ToggleStarSecondPartTriggerOne(true);
        // The speech bubble is anchored to the step-two anchor with a bottom-left orientation.
        Singleton<SpeechBubbleManager>.Instance.ShowSpeechBubble(true, "trigOnePartTwo", starPartTwoSpeechBubbleAnchor.transform, SpeechBubbleOrientation.bottomLeft, false);
        StartCoroutine(WaitForTriggerOnePartTwoToFinish());
    }

    public IEnumerator WaitForTriggerOnePartTwoToFinish()
    {
        // Waits until SetStarPartTwoTriggerOneToFalse clears the flag, then hides the step and
        // records in PlayerPrefs that the tutorial was seen.
        while (doStarSecondStepTriggerOne)
        {
            yield return new WaitForSeconds(0.1f);
        }
        ToggleStarSecondPartTriggerOne(false);
        // Save writes the flag to disk right away rather than waiting for a normal quit.
        PlayerPrefs.SetInt("SeenTriggerOneJourney", 1);
        PlayerPrefs.Save();
    }

    public void ToggleStarFirstPartTriggerOne(bool _show)
    {
        // The rescue button is hidden while step one's star is shown and comes back when it is
        // hidden.
        starFirstPartTriggerOne.SetActive(_show);
        lividRescueButton.SetActive(!_show);
    }

    public void ToggleStarSecondPartTriggerOne(bool _show)
    {
        starSecondPartTriggerOne.SetActive(_show);
        // Step two shows a blocking panel and a guide arrow together with the star, so only the
        // rescue button can be reached.
        lividBlockAllButRescuePanel.SetActive(_show);
        lividRescueGuideArrow.SetActive(_show);
    }

    public void SetStarPartOneTriggerOneToFalse()
    {
        doStarFirstStepTriggerOne = false;
    }

    public void SetStarPartTwoTriggerOneToFalse()
    {
        doStarSecondStepTriggerOne = false;
    }

    public void CloseJourneyScreen()
    {
        journeyPanel.SetActive(false);
    }
}
