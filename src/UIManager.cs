/*
 * A state machine for the game's screens. ChangeUIState hides the message panel, tears down the
 * screen of the current state, saves that state and its HUD flags as previous, shows or hides the
 * HUD parts, sets up the new screen and only then stores the new state. Several setups read
 * previousUIState, chiefly on return from EnergyRefill, where refilledEnergy decides whether to
 * resume the last fight. ReturnToPreviousUIState replays the saved state. Input is toggled through
 * the GraphicRaycaster of the canvas tagged "MainUI", found in Awake.
 */
using UnityEngine;
using System.Collections;

public class UIManager : Singleton<UIManager>
{
	public Color	categoryButtonOnStateColor;
	public Color	categoryButtonOffStateColor;
	public Color[] 	ticketColors;
	public Color[]  ticketProgressBarColors;
	public Color 	ghostTicketColor;
	public Color 	ghostTicketTextColor;
    public Color[] questRewardDropCloudColors;
    public Color[] ticketTextColors;
    public Color[] ticketTextShadowColors;
    public Sprite[] currencySprites;
    public Color[] currencyBackgroundColors;

    private UIStateType currentUIState;
    private bool currentHUDActive;
    private bool currentHUDProfileActive;
    private bool currentHUDCandiesActive;
    private bool currentHUDFishheadsActive;

    private UIStateType previousUIState;
    private bool previousHUDActive;
    private bool previousHUDProfileActive;
    private bool previousHUDCandiesActive;
    private bool previousHUDFishheadsActive;

    private Canvas mainCanvas;
    private UnityEngine.UI.GraphicRaycaster mainCanvasRaycaster;

	void Awake()
	{
        // Starting as Home means the first ChangeUIState call runs the Home teardown and hides the
        // home screen.
        currentUIState = UIStateType.Home;
        currentHUDActive = true;
        currentHUDProfileActive = true;

        // EnableInput, DisableInput and IsInputEnabled use the raycaster found here, so they need
        // a canvas tagged "MainUI" with a GraphicRaycaster.
        GameObject mainCanvasObject = GameObject.FindGameObjectWithTag("MainUI");
        if (mainCanvasObject != null)
        {
            mainCanvas = mainCanvasObject.GetComponent<Canvas>();
        }
        if (mainCanvas != null)
        {
            mainCanvasRaycaster = mainCanvas.GetComponent<UnityEngine.UI.GraphicRaycaster>();
        }
        else
        {
            Debug.LogError("UIManager could not find main ui canvas.");
        }
    }

    public void ReturnToPreviousUIState()
    {
        // No additional parameter is passed, so PVPCreature and QuestPath fall back to the
        // selected creature id; since ChangeUIState overwrites previous with current, two calls in
        // a row swap between the same two states.
        ChangeUIState(previousUIState, previousHUDActive, previousHUDProfileActive);
    }

    public UIStateType GetCurrentUIState()
    {
        return currentUIState;
    }

    public UIStateType GetPreviousUIState()
    {
        return previousUIState;
    }

    public void ChangeUIState( UIStateType newState, bool showHUD = true, bool showHUDProfile = true, object additionalParameter = null )
    {
        // Runs on every call, including calls that then return early below.
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(false, string.Empty);

        //hide old UI states
        switch (currentUIState)
        {
            case UIStateType.Splash:
                Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(false);
                //Show Beta Panel
                if (SingletonPersistent<GameManager>.Instance.isBeta)
                {
                    Singleton<SplashScreenUIManager>.Instance.ShowBetaPanel(true);
                }
                break;
            case UIStateType.Home:
                Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(false);
                break;
            case UIStateType.Quest:
                // From Quest or DeckBuilder, any store state is refused: the method returns before
                // anything else changes, so the current state, previous state and HUD stay as they
                // were.
                if (newState == UIStateType.StoreCandies || newState == UIStateType.StoreCardPacks || newState == UIStateType.StoreFishheads)
                {
                    //Found a bug where after you buy a premium pack during quest battle, it breaks.
                    //You don't strictly need to stop current battle, so let's just prevent UI state from chaging
                    return;
                }
                // Leaving Quest for EnergyRefill keeps the battle UI so the battle can resume; any
                // other target hides it and brings back the energy timers.
                if (newState != UIStateType.EnergyRefill)
                {
                    Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.Hidden);
                    Singleton<HUDUIManager>.Instance.ShowEnergyTimers(true);
                }
                break;
            case UIStateType.DeckBuilder:
                //Sometimes when you're on low battery mode, you can access the store from DeckBuilder scene
                //Because it doesn't have 'systemMessageOverlayCamera' attached to it.
                //Hence this code block below.
                if (newState == UIStateType.StoreCandies || newState == UIStateType.StoreCardPacks || newState == UIStateType.StoreFishheads)
                {
                    //Found a bug where after you buy a premium pack during quest battle, it breaks.
                    //You don't strictly need to stop current battle, so let's just prevent UI state from chaging
                    return;
                }
                Singleton<DeckBuilderUIManager>.Instance.ShowDeckBuilder(false);
                break;
            case UIStateType.Collection:
                Singleton<CollectionsScreenUIManager>.Instance.ShowMainCollectionsPanel(false);
                Singleton<CollectionTabsController>.Instance.ShowCollectionOptionsTab(false);
                break;
            case UIStateType.Sell:
                Singleton<CollectionTabsController>.Instance.ShowCollectionOptionsTab(false);
                Singleton<SellScreenUIManager>.Instance.ShowMainSellScreen(false);
                break;
            case UIStateType.StoreCardPacks:
                Singleton<StoreScreenUIManager>.Instance.ShowCardPanel(false,SingletonPersistent<GameManager>.Instance.availableCardPacks);
                break;
            case UIStateType.StoreCandies:
                Singleton<StoreScreenUIManager>.Instance.ShowShopPanel(false,InGameCurrency.Soft);
                break;
            case UIStateType.StoreFishheads:
                Singleton<StoreScreenUIManager>.Instance.ShowShopPanel( false, InGameCurrency.Hard );
                break;
            case UIStateType.PVPCreature:
               Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureScreen(false, 0);
                break;
            case UIStateType.CreatureUnlocked:
                Singleton<CreatureUnlockUIManager>.Instance.ShowCreatureUnlockPanel(false,null,null);
                break;
            case UIStateType.DailyReward:
                Singleton<DailyRewardUIManager>.Instance.ShowDailyRewardPanel(false,null);
                break;
            case UIStateType.CardPackOpen:
                //nothing to do
                //the system automatically goes to the previous state after card opening
                //leave this state as empty, so that we can go back to the last state from previousUIState
                break;
            case UIStateType.EventResult:
                Singleton<EventResultsScreenUIManager>.Instance.ShowEventResults(false);
                break;
            case UIStateType.EventRanking:
                Singleton<EventScreenUIManager>.Instance.ShowEventRewardsListPanel(false, EventTypes.Daily);
                break;
            case UIStateType.QuestPath:
                Singleton<MapUIManager>.Instance.ShowMapScreen(false);
                Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureSelect(false, 0);
                break;
            case UIStateType.EnergyRefill:
                Singleton<EnergyRefillUIManager>.Instance.ShowEnergyRefillUI(false, BattleType.QuestBattle);
                break;
            case UIStateType.Leaderboard:
                Singleton<LeaderboardUIManager>.Instance.ShowLeaderboardPanel(false);
                break;
        }

        // Saved after teardown and before setup, so the setup cases below see previousUIState as
        // the state being left; the candies and fishheads flags are copied but
        // ReturnToPreviousUIState uses only the HUD and profile flags.
        previousUIState = currentUIState;
        previousHUDActive = currentHUDActive;
        previousHUDCandiesActive = currentHUDCandiesActive;
        previousHUDFishheadsActive = currentHUDFishheadsActive;
        previousHUDProfileActive = currentHUDProfileActive;

        // Showing the HUD also refreshes its texts and PvP strip.
        Singleton<HUDUIManager>.Instance.ShowHUD(showHUD);
        Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(showHUDProfile);

        currentHUDActive = showHUD;
        currentHUDProfileActive = showHUDProfile;

        Debug.Log(previousUIState.ToString()+" to "+newState.ToString());
        switch (newState)
        {
            case UIStateType.Splash:
                break;
            case UIStateType.FactionSelection:
                Singleton<FactionSelectionScreenUIManager>.Instance.ShowFactionSelectionPanel(true);
                break;
            case UIStateType.Home:
                Singleton<MapManager>.Instance.ShowMap(false);
                Singleton<HUDUIManager>.Instance.ShowCurrencies(true);
                Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(true);
                SingletonPersistent<AudioManager>.Instance.BeginMainMusic(false);
                
                    try
                    {
                        // Any exception from starting the particles is swallowed so the Home setup
                        // still completes.
                        Singleton<HomeScreenBackgroundManager>.Instance.HomeScreenParticlesStart();
                    }
                    catch { }
                    
                break;
            case UIStateType.Quest:
                if( previousUIState == UIStateType.QuestPath )
                {
                    SingletonPersistent<AudioManager>.Instance.BeginQuestingMusic( true );
                }
                // Coming back from EnergyRefill pauses the battle only if energy was refilled, and
                // resets that flag; without a refill the battle UI is left unchanged.
                if (previousUIState != UIStateType.EnergyRefill)
                {
                    Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.ReadyToBattle);
                }
                else if (previousUIState == UIStateType.EnergyRefill && Singleton<EnergyRefillUIManager>.Instance.refilledEnergy==true)
                {
                    Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.BattlePaused);
                    Singleton<EnergyRefillUIManager>.Instance.refilledEnergy = false;
                }
                Singleton<HUDUIManager>.Instance.ShowEnergyTimers(false);
                break;
            case UIStateType.DeckBuilder:
                Singleton<MapManager>.Instance.ShowMap(false);
                Singleton<DeckBuilderUIManager>.Instance.ShowDeckBuilder(true);
                Singleton<SpeechBubbleManager>.Instance.HideSpeechBubble();
                break;
            case UIStateType.DeckBuilderEnhance:
                // Stored as DeckBuilder, so later teardown and GetCurrentUIState treat it as the
                // plain deck builder.
                newState = UIStateType.DeckBuilder;
                Singleton<MapManager>.Instance.ShowMap(false);
                Singleton<DeckBuilderUIManager>.Instance.ShowDeckBuilder(true);
                // Make sure we set the no enhancement possible modal to return back to home page.
                previousUIState = UIStateType.Home;
                previousHUDActive = true;
                previousHUDProfileActive = true;
                // The first formation card is selected two frames later, not in this call.
                StartCoroutine(DelayedDeckBuilderEnhance());
                break;
            case UIStateType.Collection:
                Singleton<MapManager>.Instance.ShowMap(false);
                Singleton<CollectionsScreenUIManager>.Instance.ShowMainCollectionsPanel(true);
                Singleton<CollectionTabsController>.Instance.ShowCollectionOptionsTab(true);
                break;
            case UIStateType.Sell:
                Singleton<CollectionTabsController>.Instance.ShowCollectionOptionsTab(true);
                Singleton<SellScreenUIManager>.Instance.ShowMainSellScreen(true);
                break;
            case UIStateType.StoreCardPacks:
                Singleton<StoreScreenUIManager>.Instance.ShowCardPanel(true,SingletonPersistent<GameManager>.Instance.availableCardPacks);
                break;
            case UIStateType.StoreCandies:
                Singleton<StoreScreenUIManager>.Instance.ShowShopPanel(true,InGameCurrency.Soft);
                break;
            case UIStateType.StoreFishheads:
                Singleton<StoreScreenUIManager>.Instance.ShowShopPanel(true,InGameCurrency.Hard);
                break;
            case UIStateType.CreatureUnlocked:
                Singleton<CreatureUnlockUIManager>.Instance.ShowCreatureUnlockPanel(true, null, null);
                break;
            case UIStateType.PVPCreature:
                // After a refill the previous opponent is fought again directly, skipping the
                // screen, music and map changes.
                if (previousUIState == UIStateType.EnergyRefill && Singleton<EnergyRefillUIManager>.Instance.refilledEnergy == true)
                {
                    Singleton<EnergyRefillUIManager>.Instance.refilledEnergy = false;
                    Singleton<PVPCreatureScreenUIManager>.Instance.FightPreviousOpponent();
                }
                else
                {
                    SingletonPersistent<AudioManager>.Instance.BeginPlayerMatchingMusic();
                    Singleton<MapManager>.Instance.ShowMap(false);
                    // The parameter is unboxed with an int cast, so a caller must pass a boxed int
                    // or null.
                    if (additionalParameter == null)
                    {
                        additionalParameter = Singleton<PVPCreatureScreenUIManager>.Instance.selectedCreatureId;
                    }
                    Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureScreen(true, (int)additionalParameter);
                }
                break;
            case UIStateType.PVPBattle:
                Singleton<HomeScreenBackgroundManager>.Instance.HomeScreenParticlesStop();
                Singleton<BattleUIManager>.Instance.PVPOpponentStartBattle();
                
                //android keeps sleeping after PVP match start, onBattleEnd it resets to SleepTimeout.NeverSleep
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                break;
            case UIStateType.DailyReward:
                Singleton<DailyRewardUIManager>.Instance.ShowDailyRewardPanel(true, SingletonPersistent<GameManager>.Instance.dailyRewards);
                break;
            case UIStateType.CardPackOpen:
                // A parameter of any other type than Card[] reaches the card pack opener as null.
                Singleton<CardPackOpeningManager>.Instance.CardPackResultReceived(true, additionalParameter as Card[]);
                break;
            case UIStateType.EventResult:
                Singleton<EventResultsScreenUIManager>.Instance.ShowEventResults(true);
                break;
            case UIStateType.EventRanking:
                Singleton<HomeScreenBackgroundManager>.Instance.HomeScreenParticlesStop();
                SingletonPersistent<AudioManager>.Instance.BeginPlayerMatchingMusic();
                // Same refill check as PVPCreature, but for the event's previous PvP opponent.
                if (previousUIState == UIStateType.EnergyRefill && Singleton<EnergyRefillUIManager>.Instance.refilledEnergy == true)
                {
                    Singleton<EnergyRefillUIManager>.Instance.refilledEnergy = false;
                    Singleton<EventScreenUIManager>.Instance.FightPreviousPVPOpponent();
                }
                else
                {
                    Singleton<LoadingScreenUIManager>.Instance.Loading(true);
                    Singleton<EventScreenUIManager>.Instance.ShowEventRewardsListPanel(true, EventTypes.Daily);
                    Singleton<HomeScreenBackgroundManager>.Instance.ShowHomeScreenBackground(true);
                }
                break;
            case UIStateType.QuestPath:
                SingletonPersistent<AudioManager>.Instance.BeginMainMusic( false );
                Singleton<MapManager>.Instance.ShowMap(true);
                Singleton<MapManager>.Instance.MoveToMapView();
                if (additionalParameter == null)
                {
                    additionalParameter = Singleton<PVPCreatureScreenUIManager>.Instance.selectedCreatureId;
                }
                Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureSelect(true, (int)additionalParameter);
                // Arriving from EnergyRefill also runs the battle teardown that Quest skipped when
                // it went to EnergyRefill.
                if (previousUIState == UIStateType.EnergyRefill)
                {
                    Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.Hidden);
                    Singleton<HUDUIManager>.Instance.ShowEnergyTimers(true);
                }
                // A pending creature unlock closes the journey screen straight after it is shown.
                if (SingletonPersistent<GameManager>.Instance.newCreatureUnlocked != null)
                {
                    Singleton<PVPCreatureScreenUIManager>.Instance.CloseJourneyScreen();
                }
                break;
            case UIStateType.EnergyRefill:
                // The refill type follows the origin: PVPCreature and EventRanking get the PvP
                // refill, any other origin the quest refill, which is what those states'
                // refilledEnergy checks rely on.
                if (previousUIState == UIStateType.PVPCreature || previousUIState == UIStateType.EventRanking)
                {
                    Singleton<EnergyRefillUIManager>.Instance.ShowEnergyRefillUI(true, BattleType.PVPCreatureBattle);
                }
                else
                {
                    Singleton<EnergyRefillUIManager>.Instance.ShowEnergyRefillUI(true, BattleType.QuestBattle);
                }
                break;
           case UIStateType.Leaderboard:
                Singleton<LeaderboardUIManager>.Instance.ShowLeaderboardPanel(true);
                break;
        }

        // Stored last, so the next call tears down the screen that was actually set up.
        currentUIState = newState;
    }

    IEnumerator DelayedDeckBuilderEnhance() {
        // Waits for the end of two frames before the selection runs.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Singleton<DeckBuilderUIManager>.Instance.SelectFirstFormationCard();

    }

    public void EnableInput() {
        // Only raycasts on the main canvas are switched; other canvases keep receiving input.
        mainCanvasRaycaster.enabled = true;
    }


    public void DisableInput() {
        mainCanvasRaycaster.enabled = false;
    }

    public bool IsInputEnabled
    {
        get { return mainCanvasRaycaster.enabled; }
    }
}
