/*
 * Holds the game's tuning values, the catalogs downloaded from the server and the signed-in
 * player's state. It sits between the UI managers and a NetworkController: request methods forward
 * to the controller, and the matching result methods store each reply and drive the UI. Start
 * builds a placeholder player and an empty player formation, then connects. DownloadMasterData
 * sends the catalog requests, and each counted reply passes through DataSetDownloaded; after
 * twelve replies, outside the tutorial scene, that method logs in a stored account or starts
 * faction selection or the tutorial. Formations are dictionaries keyed by GridPosition, filled row
 * by row from flat card arrays, and the remaining methods derive costs, stats, tiers and sort
 * orders from the stored data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;
using System.Linq;
using System;
using UnityEngine.SocialPlatforms;
using Facebook.Unity;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Other scripts reach this object through SingletonPersistent&lt;GameManager&gt;.Instance, and
/// several of its own methods use that route too. Start also calls DontDestroyOnLoad, so the
/// downloaded data survives the switch between the tutorial scene and the main scene.
/// </summary>
public class GameManager : SingletonPersistent<GameManager>
{

	#region Constants or Properties
	[HeaderAttribute("UI and Canvas")]
	public CanvasScaler canvasScaler;

	[HeaderAttribute("Card Images")]
	public Sprite[] smallCardImages;
	/// <summary>
	/// BuildStackCardSpriteDictionary searches these for fileName + "_140" of each master stack
	/// card.
	/// </summary>
	public Sprite[] smallStackCardImages;
	/// <summary>
	/// A sprite is used for a creature only if its name starts with the creature's fileName,
	/// contains "_140" and ends in a single digit from 1 to 5, which selects the creature level
	/// slot.
	/// </summary>
	public Sprite[] smallCreatureImages;
	/// <summary>
	/// BuildCollectionSpriteDictionary matches a character card's fileName followed by
	/// "_Shadow_140".
	/// </summary>
	public Sprite[] smallCollectionCardImages;
	public Sprite[] creatureKeyImages;

	/// <summary>
	/// The raw formation from the server. Each entry holds a card type and an index into the
	/// player's own deck of that type. PlayerFormationDownloaded resolves the indices, and
	/// IsPlayerFormationValid reads this array directly.
	/// </summary>
	[HideInInspector] public PlayerFormationCard[] playerFormationCards;
	/// <summary>
	/// Keyed by GridPosition(row, col). Start fills every slot with a CardType.None card.
	/// PlayerFormationDownloaded replaces the whole dictionary with the one BuildFormation returns.
	/// </summary>
	public Dictionary<GridPosition,Card> playerFormation;
	/// <summary>
	/// Cleared and refilled by BuildOpponentFormation, CreatePlaceholderOpponentFormation,
	/// PVPDetailsReceived and QuestDetailsReceived. Unlike playerFormation, the placeholder path
	/// can store null values for empty slots.
	/// </summary>
	public Dictionary<GridPosition,Card> opponentFormation;
	public Quest[] quests;
	public PlayerLevel[] playerLevels;

	[HideInInspector] public int currentFormationDeckCost;
	[HideInInspector] public int[] achievementInGameRewardsGottenOrNot;
	/// <summary>
	/// Start sets this to false in the editor. CompleteLoginGameSetup initializes the advertising
	/// plugins only while it is true.
	/// </summary>
	[HideInInspector] public bool useAppLovin;

	[HeaderAttribute("Build and Versioning")]
	public string gameVersion;
	public TestGroup currentTestGroup;
	/// <summary>
	/// When true, a first run with no stored token also shows the beta panel on the splash screen.
	/// </summary>
	public bool isBeta;

	[HeaderAttribute("Common Icons")]
	public Sprite[] rangeIconSprites;
	public Sprite[] factionIconSprites;
	public Sprite[] creatureShapeSprites;
	public Sprite[] creatureHeartLevelSprites;
	public Sprite[] romanNumeralSprites;

	public bool quickBattleModePvp;
	public bool useOnlyShortRangeAttacks;

	[HeaderAttribute("Other Settings")]
	public bool useDevelopmentServer;
	public ServerType currentServer;
	public bool loadTutorial;

	#region Player Data
	[HideInInspector]
	public Player playerStats;
	[HideInInspector]
	public int preLevelUpPlayerQuestEnergy;
	[HideInInspector]
	public int preLevelUpPlayerMaxQuestEnergy;
	[HideInInspector]
	public int preLevelUpPlayerXP;
	[HideInInspector]
	public int preLevelUpPlayerMaxXP;
	[HideInInspector]
	public Card[] masterCharacterDeck;
	[HideInInspector]
	public Card[] masterStackCardDeck;
	[HideInInspector]
	public Card[] masterCreatureDeck;
	[HideInInspector]
	public Card[] currentCharacterDeck;
	[HideInInspector]
	public Card[] currentStackCardDeck;
	[HideInInspector]
	public Card[] currentCreatureDeck;
	[HideInInspector]
	public Dictionary<int,Card> masterCharacterDeckByCardID;
	[HideInInspector]
	public Dictionary<int,Card> masterStackCardDeckByCardID;
	[HideInInspector]
	public Dictionary<int,Card> masterCreatureDeckByCardID;
	#endregion

	#region Downloaded Battle Data
	[HideInInspector]
	public FormationSlot[] questFormations;
	[HideInInspector]
	public Card[] currentQuestFormation;
	[HideInInspector]
	public Ability[] availableAbilities;
	[HideInInspector]
	public PVPOpponent[] currentPVPOpponents;
	[HideInInspector]
	public LeaderboardOpponent[] currentLeaderboardOpponents;
	[HideInInspector]
	public CardPack[] availableCardPacks;
	[HideInInspector]
	public Reward[] dailyRewards;
	[HideInInspector]
	public EventReward[] eventRewards;
	[HideInInspector]
	public BattleRewards currentBattleRewards;
	/// <summary>
	/// Set from the battle result before BattleManager replays the server battle.
	/// </summary>
	[HideInInspector]
	public bool playerLeveledUpThisBattle;
	#endregion

	#region Card Sprite Management
	[HideInInspector]
	public int[,] leaderCardIDs;
	[HideInInspector]
	public bool firstRun;
	[HideInInspector]
	public int firstLeaderCardID;
	/// <summary>
	/// Keyed by cardID. Rebuilt whenever the character catalog downloads.
	/// </summary>
	public Dictionary<int,Sprite> cardSprites;
	public Dictionary<int,Sprite> stackCardSprites;
	public Dictionary<string,Country> countries;
	/// <summary>
	/// Indexed [cardID, level - 1]. The first dimension is sized by the number of master creatures,
	/// so creature cardIDs must run from 0 to that count minus one.
	/// </summary>
	public Sprite[,] creatureSprites;
	public Dictionary<int,Sprite> collectionSprites;
	/// <summary>
	/// Keyed by creature piece ID. CreatureKeyStolen overwrites an earlier thief for the same
	/// piece, and GetKeyStealersCountByCreatureID counts the keys in a creature's piece range.
	/// </summary>
	public Dictionary<int,KeyStealer> keyStealers;
	#endregion

	#region Networking
	/// <summary>
	/// Found once in Start. Every request method and the two connection properties dereference it.
	/// </summary>
	NetworkController currentNetworkController;

	//for tracking the status (connected vs not)

	public delegate void ConnectionStatusUpdated(bool isConnected);
	/// <summary>
	/// In the code here it is raised only from LostConnection, and only with false.
	/// </summary>
	public static event ConnectionStatusUpdated onIsConnected;

	public bool ConnectedToServer
	{
		get{return currentNetworkController.isConnected();}
	}

	public bool UserAuthenticated
	{
		get{return currentNetworkController.isAuthenticated;}
	}

	/// <summary>
	/// Scene index 1 is the main gameplay scene; LoadMainGameplayScene loads it. Index 2 is the
	/// tutorial scene that LoadLevelAsync loads.
	/// </summary>
	public bool IsMainGameplayScene
	{
		get{return Application.loadedLevel == 1;}
	}

	public bool IsTutorialScene
	{
		get{return Application.loadedLevel == 2;}
	}
	#endregion

	#region Data Management
	/// <summary>
	/// A float because PvP energy is stored as a float on the player and refills are tracked as
	/// fractions of it.
	/// </summary>
	[HideInInspector] public float maxPvPEnergy = 10f;
	[HideInInspector] public int maxCardEvolution = 4;
	/// <summary>
	/// ProcessEvolution adds this fraction of each parent card's levelled attack and defense, bonus
	/// included, to the evolved card's bonus.
	/// </summary>
	[HideInInspector] public float evolutionStatMultiplier = 0.07f;
	[HideInInspector] public int evolutionHealthGain = 250;

	[HideInInspector] public int startingQuestEnergy = 15;
	[HideInInspector] public int energyGainPerLevel = 2;
	/// <summary>
	/// GetMaxEnergy adds this per ally on top of the level's base energy. Every call here passes
	/// zero allies.
	/// </summary>
	[HideInInspector] public int energyGainPerAlly = 1;

	[HideInInspector] public int questRewardCoinsMultiplierMin = 50;
	[HideInInspector] public int questRewardCoinsMultiplierMax = 80;
	[HideInInspector] public int questRewardStackCardChance = 50;
	[HideInInspector] public int questRewardCreaturePieceChance = 10;

	[HideInInspector] public int pvpCreatureBattleEnergyCost = 3;
	[HideInInspector] public int pvpEventBattleEnergyCost = 2;
	/// <summary>
	/// GetKeyStealersCountByCreatureID treats creature c as owning piece IDs c*5 through c*5+4 at
	/// this value.
	/// </summary>
	[HideInInspector] public int piecesPerCreature = 5;
	[HideInInspector] public int energyRubyCost = 100;

	/// <summary>
	/// PvP energy refills one point per 15 minutes at this value, so 4 missing points give 4*15*60
	/// = 3600 seconds in SetEnergyRefillTimes.
	/// </summary>
	[HideInInspector] public int pvpEnergyMinutesToRefill = 15;
	[HideInInspector] public int questEnergyMinutesToRefill = 1;
	/// <summary>
	/// ExitGameTasks multiplies this by a sleeping creature's deckCost to get its total recharge
	/// time.
	/// </summary>
	[HideInInspector] public int creatureDurabilityMinutesToRefill = 10;
	[HideInInspector] public int creatureWakeCostPerMinute = 2;

	[HideInInspector] public int nameMaxLength = 20;
	[HideInInspector] public int maxKeyCount = 2;
	[HideInInspector] public int unlimitedKeysAtLevel = 5;

	/// <summary>
	/// Hours added to the current UTC time before it is compared with
	/// playerStats.dailyRewardLastOpened. At -7, 03:00 UTC on the 6th counts as 20:00 on the 5th.
	/// </summary>
	[HideInInspector] public int dailyRewardTimeZoneOffset = -7;
	[HideInInspector] public int eventTimeOffset = -7;
	[HideInInspector] public int eventSortingInterval = 30;

	[HideInInspector] public int[] basePointsPerRarity = {50,70,200,500,100};
	[HideInInspector] public int basePointsPerStackCard = 10;
	#endregion

	#region Formation Management
	/// <summary>
	/// formationRows * formationColumns is the slot count that BuildOpponentFormation expects.
	/// BuildFormation derives the row count from formationColumns alone.
	/// </summary>
	[HideInInspector] public int formationRows = 3;
	[HideInInspector] public int formationColumns = 5;
	[HideInInspector] public int formationCenterColumn = 2;
	#endregion

	#region Card Management
	private Card _newCreatureUnlocked;
	/// <summary>
	/// Set by CreatureCardCompleted. ShowCreatureUnlocked consumes and clears it, and
	/// ClearCreatureUnlocked clears it without showing anything.
	/// </summary>
	public Card newCreatureUnlocked
	{
		get{return _newCreatureUnlocked;}
		set{_newCreatureUnlocked = value;}
	}
	#endregion

	#region Ad Management
	[HideInInspector] public int adViewDailyLimit = 20;
	#endregion

	#region Battle Settings
	[HideInInspector] public int battleMediumAttackRange = 3;
	[HideInInspector] public int battleLongAttackRange = 4;
	[HideInInspector] public int stackCardMaxQuantity = 30;
	[HideInInspector] public int stackCardHealthPerCard = 10;
	[HideInInspector] public int abilityPercentMaxValue = 100;
	[HideInInspector] public float abilityEffectCap = 0.3f;
	[HideInInspector] public int fourEnergyRubyCost = 300;
	#endregion

	#region Analytics
	[HideInInspector] public bool useAnalyticsDeltaDNA = true;
	[HideInInspector] public bool useAnalyticsGoogle = true;
	#endregion

	#region Third-Party Services
	[HideInInspector] public bool useChartboostVideo = true;
	[HideInInspector] public bool useGooglePlay = true;
	[HideInInspector] public bool useEveryPlay = true;
	#endregion

	#region Push Settings
	[HideInInspector] public bool sendPushForCreature = true;
	[HideInInspector] public bool sendPushForPVPEnergy = true;
	#endregion

	#region Colors
	[HeaderAttribute("Colors")]
	public Color[] factionColors = {	new Color(0.274509817f,0.3568627f,0.5764706f,1f),
										new Color(0.572549045f,0.227450982f,0.227450982f,1f),
										new Color(0.341176483f,0.435294122f,0.282352954f,1f),
										new Color(0.07058824f,0.07058824f,0.07058824f,1)
									};
	public Color[] brighterFactionColors = {	new Color(0.5686275f,0.6745098f,0.9490196f,1f),
												new Color(1f,0.29803923f,0.28235295f,1),
												new Color(0.64705884f,0.7294118f,0.48235294f,1)};
	public Color[] creatureKeyColors = {new Color(1f,0.8352941f,0.8274510f,1f), 
										new Color(0.5882353f,0.8666667f,0.5960785f,1f),
										new Color(0.3333333f,0.4509804f,0.7294118f,1f),
										new Color(0.5215687f,0.4431373f,0.6627451f,1),
										new Color(1f,0.3960784f,0.3960784f,1),
										new Color(0.906f,0.73f,0.121f,1)};

	public static Color stackCardColor = new Color(0.8f,0.8f,0.8f,1);
	public static Color creatureCardColor = new Color(0.691f,0.707f,0.742f,1);
	public Color confirmButtonTextColor = new Color(0.9451f,0.92941f,0.87843f);
	#endregion

	#region Timing
	[HeaderAttribute("Timing")]
	public float cardDeathFadeTime = 0.2f;
	public float cardDeathFlashTime = 0.2f;
	public float cardMoveTime = 0.3f;
	public float battleFormationUpdateDelay = 0.5f;
	public float formationPreBumpDelay = 1f;
	public float formationBumpMoveTime = 0.3f;
	public float formationBumpDistance = 10;
	public float abilityEffectTime = 1f;
	public float projectileMoveTime = 0.5f;
	public float timeBetweenAttacks = .1f;
	public float timeBetweenKills = .1f;
	public int battleRoundsPerAnimation = 10;
	public float pathCameraMoveTime = 2f;
	public float rewardTopCardMoveSpeedMultiplier = 2f;
	#endregion

	#region Quick Battles
	public bool quickBattleModeQuest = true;
	public int quickBattleModePvpThreshold = 10;
	#endregion

	#region Battle Settings
	[HeaderAttribute("Battle Settings")]
	public bool serverBattle = true;
	public bool useAbilities = true;
	public bool pauseAfterEachRound = true;
	public string developmentServerIP = "192.168.0.200";
	#endregion

	#region Economy
	[HideInInspector]
	public float[] sellCardEvolutionMultiplier = {1f,1.5f,1.75f,2f};
	#endregion

	#region Names File System
	public TextAsset namesTextFile;
	/// <summary>
	/// Filled by ReadNamesFromTSV, whose delimiter field splits each line into columns.
	/// CreateRandomPlayerName combines one adjective and one noun from these lists.
	/// </summary>
	private List<string> nameAdjectivesList;
	private List<string> nameNounsList;
	private string delimiter = "\t";
	#endregion

	#region Event Data
	[HideInInspector]
	public int[] pointsEarnedByRarity = new int[5];
	[HideInInspector]
	public int pointsEarnedFromStackCards;
	[HideInInspector]
	public int pointsEarnedFromCreatures;
	[HideInInspector]
	public int pointsEarnedFromSurvivingCards;
    [HideInInspector]
    public int dailyTotalEventPlayers;
    [HideInInspector]
    public int weeklyTotalEventPlayers;
    [HideInInspector]
    public int dailyEventFirstPlaceScore;
    [HideInInspector]
    public int weeklyEventFirstPlaceScore;
    [HideInInspector]
    public string dailyEventFirstPlacePlayerName = string.Empty;
    [HideInInspector]
    public string weeklyEventFirstPlacePlayerName = string.Empty;

	[HideInInspector]
	public EventResult[] currentEventResults;
	/// <summary>
	/// PlayerRankResult fills these per tier from the server: lowest score, lowest rank and the
	/// user at that position.
	/// </summary>
	[HideInInspector]
	public int[] dailyLowestScoreByTier;
	[HideInInspector]
	public int[] dailyLowestRankByTier;
	[HideInInspector]
	public string[] dailyLowestUsersByTier;
	[HideInInspector]
	public int[] weeklyLowestScoreByTier;
	[HideInInspector]
	public int[] weeklyLowestRankByTier;
	[HideInInspector]
	public string[] weeklyLowestUsersByTier;
	[HideInInspector]
	public PVPOpponent[] dailyCurrentTierPlayers;
	[HideInInspector]
	public PVPOpponent[] weeklyCurrentTierPlayers;
	[HideInInspector]
	public DateTime lastEventSort;
	#endregion

	#region Energy Management
	[HideInInspector]
	public float secondsUntilQuestEnergyRefill;
	[HideInInspector]
	public float secondsUntilPVPEnergyRefill;
	#endregion

	#region Server Methods
	/// <summary>
	/// Each slot holds one pending callback. A new request overwrites a waiting one, and the result
	/// method clears the slot after invoking it.
	/// </summary>
	Action onRankDownloadComplete;
	Action onPVPOpponentsDownloadComplete;
	Action onLeaderboardOpponentsDownloadComplete;
	#endregion

	#region EveryPlay
	[HideInInspector]
	public bool hasBoughtStandardShelfCardPack;
	[HideInInspector]
	public bool isRecording4or5StarCardOpening;
	#endregion

	#region Google Push
	/// <summary>
	/// Holds this placeholder text until AndroidPushIDReceived stores the registration ID.
	/// </summary>
	public string googlePushNotifyID = "(null)";
	#endregion


	#endregion
	#region Startup
	private void Start ()
	{
		// Must find a NetworkController in the scene. Without one, the later requests and the
		// connection properties throw a NullReferenceException.
		currentNetworkController = FindObjectOfType<NetworkController>();
		DontDestroyOnLoad(this);
		Application.targetFrameRate = 60;
		Singleton<LoadingScreenUIManager>.Instance.Init();

		// Turns off the advertising and video flags when running inside the editor.
		if(Application.isEditor)
		{
			useAppLovin = false;
			useChartboostVideo = false;
		}
		SA_Singleton<GoogleCloudMessageService>.instance.RgisterDevice();
		SA_Singleton<GoogleCloudMessageService>.Instance.Init();

        // Each HasKey guard writes a default only on the first launch, so a stored value survives
        // later launches. SeenTriggerOneJourney starts at 1 and SeenTriggerTwoDeckbuilder starts
        // at 0.
        if (!PlayerPrefs.HasKey("SeenTriggerOneJourney"))
        {
            PlayerPrefs.SetInt("SeenTriggerOneJourney", 1);
            PlayerPrefs.Save();
        }

        if (!PlayerPrefs.HasKey("SeenTriggerTwoDeckbuilder"))
        {
            PlayerPrefs.SetInt("SeenTriggerTwoDeckbuilder", 0);
            PlayerPrefs.Save();
        }

		if(!PlayerPrefs.HasKey("EnergyTimeShown"))
		{
			PlayerPrefs.SetInt("EnergyTimeShown",1);
			PlayerPrefs.Save();
		}

		// The push flags default to true. They are cleared only when the stored pref is 0, so
		// after this block they mirror the saved choice that the Change...PushSetting methods
		// write.
		if(!PlayerPrefs.HasKey("PushNotifyAboutCreatureAwake"))
		{
			PlayerPrefs.SetInt("PushNotifyAboutCreatureAwake",1);
			PlayerPrefs.Save();
		}

		if(PlayerPrefs.GetInt("PushNotifyAboutCreatureAwake") == 0)
		{
			sendPushForCreature = false;
		}

		if(!PlayerPrefs.HasKey("PushNotifyAboutPVPEnergy"))
		{
			PlayerPrefs.SetInt("PushNotifyAboutPVPEnergy",1);
			PlayerPrefs.Save();
		}
		if(PlayerPrefs.GetInt("PushNotifyAboutPVPEnergy") == 0)
		{
			sendPushForPVPEnergy = false;
		}

		newCreatureUnlocked = null;

		// Must run before CreateRandomPlayerName below. With empty word lists the template player
		// would get an empty name.
		ReadNamesFromTSV();

		// Only the player grid is pre-filled, with None cards for every row and column. The
		// opponent grid stays empty until a formation is built.
		playerFormation = new Dictionary<GridPosition, Card>();
		opponentFormation = new Dictionary<GridPosition, Card>();
		for(int row = 0; row < formationRows; row++)
		{
			for(int col = 0; col < formationColumns; col++)
			{
				GridPosition pos = new GridPosition(row,col);
				Card c = new Card ();
				c.cardType = CardType.None;
				playerFormation.Add(pos,c);
			}
		}

		// Created here so that the download callbacks can Clear and refill them without a null
		// check.
		masterCharacterDeckByCardID = new Dictionary<int, Card>();
		masterStackCardDeckByCardID = new Dictionary<int, Card>();
		masterCreatureDeckByCardID = new Dictionary<int, Card>();

		//player template to pass checks
		playerStats = new Player();
		playerStats.currentLevel = 1;
		playerStats.currentPvPEnergy = maxPvPEnergy;
		playerStats.creaturePieces = new List<int>();
		playerStats.leaderCardID = 30;
		playerStats.playerName = CreateRandomPlayerName();
		playerStats.currentTickets = new int[3];
		playerStats.currentTickets[0] = 2;
		playerStats.currentTickets[1] = 0;
		playerStats.currentTickets[2] = 0;

		// An analytics failure is logged and startup continues.
		try{
			SingletonPersistent<AnalyticsManager>.Instance.Initialize();
		}
		catch
		{
			Debug.LogWarning ("Unable to initialize Analytics");
		}

        //online functionality
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
			ConnectToDatabase();
        } else {
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true,"mNoConnection");
        }

		// The platform social user signs in separately from the game server. ProcessAuthentication
		// then loads achievements.
		Social.localUser.Authenticate (ProcessAuthentication);

		// The stored value defaults to 1, so recording is on unless the player has turned it off
		// through ChangeEveryPlayRecordSetting.
		if(PlayerPrefs.GetInt("useEveryPlay", 1) == 0)
		{
			useEveryPlay = false;
		}
		else
		{
			useEveryPlay = true;	
		}

		keyStealers = new Dictionary<int, KeyStealer>();
	}

	/// <summary>
	/// Mathf.Max keeps both timers at zero or above: 3.0 seconds with a deltaTime of 0.016 becomes
	/// 2.984, and a timer set negative becomes 0 on the next frame.
	/// </summary>
	private void Update()
	{
		secondsUntilPVPEnergyRefill = Mathf.Max(0,secondsUntilPVPEnergyRefill - Time.deltaTime);
		secondsUntilQuestEnergyRefill = Mathf.Max(0,secondsUntilQuestEnergyRefill - Time.deltaTime);
	}

	void AndroidPushIDReceived()
	{
		// The ID is stored before RegisterPushEndpoint is called, so that call runs after the new
		// value is in place.
		googlePushNotifyID = SA_Singleton<GoogleCloudMessageService>.instance.registrationId;
		currentNetworkController.RegisterPushEndpoint();
	}
	void AndroidPushIDFailed()
	{
		Debug.LogError("Could not register for Android GCM service.");
	}
		
	#endregion
	#region Just About App Runtime
	/// <summary>
	/// Going to the background schedules reminders through ExitGameTasks. Coming back cancels all
	/// local notifications, so the reminders can fire only while the app is paused.
	/// </summary>
	private void OnApplicationPause(bool isPaused)
	{
		if(isPaused)
		{
			ExitGameTasks();
		}
		else
		{
			SA_Singleton<AndroidNotificationManager>.instance.CancelAllLocalNotifications();
		}
	}

	public void ExitGameTasks()
	{
		// Reads the pref with a default of 1 rather than the sendPush flag. The delay covers the
		// missing points plus one minute: 7.5 of 10 energy gives (2.5*15*60)+60 = 2310 seconds,
		// truncated to int.
		if(PlayerPrefs.GetInt("PushNotifyAboutPVPEnergy",1) == 1 && playerStats.currentPvPEnergy < maxPvPEnergy)
		{
			string title = "Afterland";
			string displayMessage = ScriptLocalization.Get("mPushPVPEnergyRefilled");
			SA_Singleton<AndroidNotificationManager>.instance.ScheduleLocalNotification(title,displayMessage,(int)((maxPvPEnergy-playerStats.currentPvPEnergy)*(pvpEnergyMinutesToRefill*60)+60));
		}

		// Before the creature deck is downloaded there is no creature to remind of.
		if(PlayerPrefs.GetInt("PushNotifyAboutCreatureAwake",1) == 1 && currentCreatureDeck != null)
		{
			for(int i = 0; i < currentCreatureDeck.Length; i++)
			{
				// A durability of zero or less marks a sleeping creature. Its remaining time is
				// deckCost*10 minutes minus the seconds since it fell asleep: deckCost 3 asleep
				// for 600 s gives 1800 - 600 = 1200, and the reminder fires 60 seconds after that.
				if(currentCreatureDeck[i].creatureDurability <=0)
				{
					string title = "Afterland";
					string displayMessage = ScriptLocalization.Get("mPushCreatureRecharge");
					TimeSpan sleepingTime = DateTime.UtcNow-currentCreatureDeck[i].sleep;
					int timeLeftInSeconds = currentCreatureDeck[i].deckCost*creatureDurabilityMinutesToRefill*60-(int)sleepingTime.TotalSeconds;
					SA_Singleton<AndroidNotificationManager>.instance.ScheduleLocalNotification(title,displayMessage,timeLeftInSeconds+60);
				}
			}
		}
	}
		
    /// <summary>
    /// Used for negative quest IDs. The first two rows are filled with random cards from the
    /// player's own character deck, and in the last row each slot has an even chance of staying
    /// null. The slots hold the deck's own Card objects, not new ones.
    /// </summary>
    public void CreatePlaceholderOpponentFormation()
    {
        opponentFormation.Clear();
        for(int row = 0; row < formationRows; row++)
        {
            for(int col = 0; col < formationColumns; col++)
            {
                GridPosition pos = new GridPosition(row,col);
				if (row < 2) {
					opponentFormation.Add (pos, currentCharacterDeck [UnityEngine.Random.Range (0, currentCharacterDeck.Length)]);
				} else {
					// Random.Range with int bounds excludes the upper bound, so rand is 0 or 1.
					int rand = UnityEngine.Random.Range (0, 2);
					if (rand > 0) {
						opponentFormation.Add (pos, null);
					} else {
						opponentFormation.Add (pos, currentCharacterDeck [UnityEngine.Random.Range (0, currentCharacterDeck.Length)]);
					}
				}
            }
        }
    }
    #endregion
    #region Authentication

    public void IncorrectVersion()
    {
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true,"mIncorrectVersion",false);
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("incorrect_game_version",gameVersion);
    }
		
	public void CheckIfFacebookPlayerExistsOnServer()
	{
		// The first delegate runs when the Facebook ID has an account and logs in. The second
		// stores the Facebook credentials locally and reports that no match was found.
		currentNetworkController.CheckIfPlayerExistsWithFacebookID(SingletonPersistent<SocialManager>.Instance.GetFBUserID(),LoginPlayer,FacebookPlayerDoesNotExistOnServer);
	}

	public void FacebookPlayerDoesNotExistOnServer()
	{
		// DataSetDownloaded treats any non-empty stored token as a returning player, so these keys
		// make the next data load call LoginPlayer.
		PlayerPrefs.SetString("connect","facebook");
		PlayerPrefs.SetString("token",AccessToken.CurrentAccessToken.UserId);
		PlayerPrefs.Save();

		Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true,"mNoFBMatchOnServer");
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
	}

	public void ConnectFacebookIDToPlayer()
	{
		currentNetworkController.AddFacebookID(SingletonPersistent<SocialManager>.Instance.GetFBUserID());
	}

	/// <summary>
	/// Clears firstRun before authenticating, so a stored-token login is not treated as a first
	/// run.
	/// </summary>
	public void LoginPlayer()
	{
		firstRun = false;
		currentNetworkController.Authenticate();
	}

	/// <summary>
	/// Used after the tutorial, where the faction chosen there is sent with the login.
	/// </summary>
	public void LoginPlayer(FactionType faction)
	{
		currentNetworkController.AuthenticateWithFaction(faction);
	}

	/// <summary>
	/// Outside the main gameplay scene a lost connection is ignored here. Inside it, listeners hear
	/// false and a reconnect starts at once.
	/// </summary>
	public void LostConnection(string error)
	{
		if(IsMainGameplayScene)
		{
			if(onIsConnected!=null)
			{
				onIsConnected(false);
			}
			ConnectToDatabase();
		}
	}

	/// <summary>
	/// Reconnects straight away with no delay.
	/// </summary>
	public void ServerConnectFailure (string error)
	{
		ConnectToDatabase();
	}
	#endregion
	#region Downloading Methods
	public void ConnectToDatabase()
    {
        Debug.Log("Starting network connection");
        currentNetworkController.ConnectToDatabase();
    }

    int numberOfDataSetsDownloaded;
    int totalNumberOfDataSets;

    public void DownloadMasterData()
    {
		// Must equal the number of replies that call DataSetDownloaded. Here these are store
		// products, daily rewards, character, stack and creature catalogs, battle formations,
		// abilities, quests, player levels, card packs, leader card IDs and event rewards. The
		// count is reset before any request goes out.
		totalNumberOfDataSets = 12;
        numberOfDataSetsDownloaded = 0;

        currentNetworkController.GetCharacterCardsData();
        DownloadBattleFormations();
        DownloadAbilities();
        DownloadStackCards();
        DownloadCreatures();
        DownloadQuests();
        DownloadPlayerLevels();
        DownloadCardPacks();
        DownloadStoreProducts();
		currentNetworkController.GetLeaderCardIDs();
		currentNetworkController.GetCountryData();
		currentNetworkController.GetDailyRewards();
		currentNetworkController.GetEventRewardsData();
    }

    void DataSetDownloaded()
    {
        // Each counted reply lands here, whatever order they arrive in. When the count reaches the
        // total, the data is considered ready and login or first-run setup begins.
        numberOfDataSetsDownloaded++;
        Debug.Log("Dataset " + numberOfDataSetsDownloaded + "/" + totalNumberOfDataSets + " downloaded");
        if(numberOfDataSetsDownloaded>=totalNumberOfDataSets)
        {
            SingletonPersistent<AnalyticsManager>.Instance.SendEventDLDataSets("data_sets_downloaded",1,numberOfDataSetsDownloaded,totalNumberOfDataSets,(int)Time.timeSinceLevelLoad);

            try
            {
                // Lets state machines built on the global NetworkConnected variable react. A
                // failure is only logged, so setup continues.
                PlayMakerGlobals.Instance.Variables.FindFsmBool("NetworkConnected").Value = true;
            }
            catch
            {
                Debug.LogError("Playmaker NetworkConnected error");
            }

            // Safe to build here because the character catalog it reads is one of the counted
            // datasets.
            BuildCollectionSpriteDictionary();
            Debug.Log("Loaded level: " + Application.loadedLevel);
            // In the tutorial scene the downloaded data is used as is, with no login and no splash
            // flow.
            if(!IsTutorialScene)
            {
                Debug.Log("Current Level: " + Application.loadedLevelName);
				// A stored token marks a returning player, who is logged in straight away. Without
				// one the player goes through the first-run flow.
				if(PlayerPrefs.GetString("token",string.Empty)!=string.Empty)
				{
					LoginPlayer();
				}
				else
				{
                    firstRun = true;
					Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(false);
					if(isBeta)
					{
						Singleton<SplashScreenUIManager>.Instance.ShowBetaPanel(true,null);
					}
					// A saved tutorial progress and leader card resume the tutorial scene with the
					// Mayhem faction. Otherwise the player picks a faction.
					if(PlayerPrefs.HasKey("tutorialProgress") && PlayerPrefs.HasKey("tutorialLeaderCardID"))
					{
						Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(true);
						playerStats.playerFaction = FactionType.Mayhem;
						playerStats.leaderCardID = PlayerPrefs.GetInt("tutorialLeaderCardID");
						StartCoroutine(LoadLevelAsync());
					}
					else
					{
						Singleton<FactionSelectionScreenUIManager>.Instance.ShowFactionSelectionPanel(true);
					}
				}
            }
        }
    }

    public void DownloadStoreProducts()
    {
        currentNetworkController.GetStoreProducts();
    }

    public void DownloadBattleFormations()
    {
		currentNetworkController.GetPVEData(true, 0);
    }

    public void DownloadAbilities()
    {
        currentNetworkController.GetAbilitiesData();
    }

    public void DownloadStackCards()
    {
        currentNetworkController.GetStackCardsData();
    }

    public void DownloadCreatures()
    {
        currentNetworkController.GetCreatureData();
    }

    public void DownloadQuests()
    {
        currentNetworkController.GetQuestData();
    }

    public void DownloadPlayerLevels()
    {
        currentNetworkController.GetPlayerLevelStats();
    }

    public void DownloadCardPacks()
    {
        currentNetworkController.GetCardPacksData();
    }

	public void DownloadPVPOpponents(Action onComplete = null)
	{
		// A piece ID of -1 asks for opponents without a creature key.
		DownloadPVPOpponents(-1,onComplete);
	}

    public void DownloadPVPOpponents(int creaturePieceID, Action onComplete = null)
    {
        // The callback is stored even when offline. It then waits for the next opponents reply or
        // is replaced by the next request.
        onPVPOpponentsDownloadComplete = onComplete;
        if(currentNetworkController.isConnected())
        {
            currentNetworkController.FindPVPOpponents(creaturePieceID);
        }
    }

	public void DownloadLeaderboardOpponents(Action onComplete = null)
	{
		onLeaderboardOpponentsDownloadComplete = onComplete;
		if(currentNetworkController.isConnected())
		{
			currentNetworkController.FindLeaderboardOpponents();
		}
	}

	/// <summary>
	/// Shares onPVPOpponentsDownloadComplete with DownloadPVPOpponents, so whichever request is
	/// made last owns the callback that PVPOpponentsRetrieved runs.
	/// </summary>
	public void DownloadPVPOpponentsForCreature(int creatureID, Action onComplete = null)
	{
		onPVPOpponentsDownloadComplete = onComplete;
		if(currentNetworkController.isConnected())
		{
			currentNetworkController.FindPVPOpponentsForCreature(creatureID);
		}
	}

    public void RequestPVPDetails(PVPOpponent opponent, bool isCreatureKeyBattle = false)
    {
        // Offline calls are dropped without any message.
        if(currentNetworkController.isConnected())
        {
            currentNetworkController.RequestPVPDetails(opponent.key,isCreatureKeyBattle);
        }
    }


    public void StoreProductsDownloaded(StoreProduct[] products)
    {
        // The IAP manager keeps its own reference to the product list, and the completion is still
        // counted here.
        SingletonPersistent<IAPManager>.Instance.storeProducts = products;
        DataSetDownloaded();
    }

	public void DailyRewardsDownloaded(Reward[] rewards)
	{
		dailyRewards = rewards;
		DataSetDownloaded();
	}

    public void MasterCharacterCardDataDownloaded(Card[] retrievedCards)
    {
        masterCharacterDeck = retrievedCards;
        // Clear-then-Add rebuilds the lookup from scratch. A duplicate cardID throws before
        // DataSetDownloaded, so the dataset would not be counted.
        masterCharacterDeckByCardID.Clear();
        foreach(Card card in masterCharacterDeck)
        {
            masterCharacterDeckByCardID.Add(card.cardID,card);
        }
        // Needs smallCardImages to be assigned. The sprite pass runs before the dataset is
        // counted.
        BuildCharacterCardSpriteDictionary();

		Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadCards","mDownloadAlternateLie");
        DataSetDownloaded();
    }

    public void BattleFormationDataDownloaded(FormationSlot[] slotList)
    {
        questFormations = slotList;
		Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadFormations","mDownloadAlternateTrust");
        DataSetDownloaded();
    }

    public void AbilitiesDownloaded(Ability[] abilityList)
    {
        availableAbilities = abilityList;
		Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadAbilities","mDownloadAlternateAbilities");
        DataSetDownloaded();
    }

    public void MasterStackCardDataDownloaded(Card[] stackCards)
    {
        masterStackCardDeck = stackCards;
        masterStackCardDeckByCardID.Clear();
        foreach(Card stackCard in masterStackCardDeck)
        {
            masterStackCardDeckByCardID.Add(stackCard.cardID,stackCard);
        }
		Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadStack","mDownloadAlternateNotReally");
        BuildStackCardSpriteDictionary();
        DataSetDownloaded();
    }

    public void MasterCreatureCardDataDownloaded(Card[] creatures)
    {
        masterCreatureDeck = creatures;
        masterCreatureDeckByCardID.Clear();
        foreach(Card creatureCard in masterCreatureDeck)
        {
            masterCreatureDeckByCardID.Add(creatureCard.cardID,creatureCard);
        }
		Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadCreatures","mDownloadAlternateWaiting");
        BuildCreatureSpriteDictionary();
        DataSetDownloaded();
    }

    /// <summary>
    /// DataSetDownloaded runs before MapManager.Initialize. If quests are the last counted set, the
    /// completion steps, including LoginPlayer, start before the map is initialized.
    /// </summary>
    public void QuestsDataDownloaded(Quest[] levelList)
    {
        quests = levelList;
        DataSetDownloaded();
		Singleton<MapManager>.Instance.Initialize();
    }

    public void PlayerLevelStatsDownloaded(PlayerLevel[] levelList)
    {
        playerLevels = levelList;
        DataSetDownloaded();
    }

    public void CardPacksDataDownloaded(CardPack[] packs)
    {
        availableCardPacks = packs;
        DataSetDownloaded();
    }

	public void LeaderCardIDsDownloaded(int[,] leadercards)
	{
		leaderCardIDs = leadercards;
		DataSetDownloaded();
	}

	public void EventRewardsDownloaded(EventReward[] rewards)
	{
		eventRewards = rewards;
		DataSetDownloaded();
	}

    public void PlayerFormationDownloaded(PlayerFormationCard[] formation)
    {
        playerFormationCards = formation;

        // Each formation entry is resolved against the player's deck of its type by index. An
        // index past the deck's end becomes a None placeholder with a warning. Card types other
        // than the four checked leave a null entry.
        Card[] loadedCards = new Card[formation.Length];
        for(int i = 0; i < formation.Length; i++)
        {
            if(formation[i].cardType == CardType.Character)
            {
                if(formation[i].cardIndex < currentCharacterDeck.Length)
                {
                    // The formation holds the deck's own Card object, so later changes to that
                    // card also show in the formation.
                    loadedCards[i] = currentCharacterDeck[formation[i].cardIndex];
                }
                else
                {
                    loadedCards[i] = new Card();
                    loadedCards[i].cardType = CardType.None;
                    Debug.LogWarning("Not enough cards in player's character deck to match index of this formation card " + formation[i].cardIndex);
                }
            }
            else if(formation[i].cardType == CardType.Creature)
            {
                if(formation[i].cardIndex < currentCreatureDeck.Length)
                {
                    loadedCards[i] = currentCreatureDeck[formation[i].cardIndex];
                }
                else
                {
                    loadedCards[i] = new Card();
                    loadedCards[i].cardType = CardType.None;
                    Debug.LogWarning("Not enough cards in player's creature deck to match index of this formation card " + formation[i].cardIndex);
                }
            }
            else if(formation[i].cardType == CardType.StackCard)
            {
                if(formation[i].cardIndex < currentStackCardDeck.Length)
                {
                    loadedCards[i] = currentStackCardDeck[formation[i].cardIndex];
                }
                else
                {
                    loadedCards[i] = new Card();
                    loadedCards[i].cardType = CardType.None;
                    Debug.LogWarning("Not enough cards in player's stack deck to match index of this formation card " + formation[i].cardIndex);
                }
            }
            else if(formation[i].cardType == CardType.None)
            {
				loadedCards[i] = new Card();
				loadedCards[i].cardType = CardType.None;
            }

        }

        // Replaces the whole dictionary. A 15-entry formation becomes three rows of
        // formationColumns.
        playerFormation = BuildFormation(loadedCards);
    }

    public void PlayerCharacterCardDeckDownloaded(Card[] deck)
    {
        currentCharacterDeck = deck;
    }

    public void PlayerCreatureCardDeckDownloaded(Card[] deck)
    {
        currentCreatureDeck = deck;
    }

    public void PlayerStackCardDeckDownloaded(Card[] deck)
    {
        currentStackCardDeck = deck;
    }

    public void PlayerPVPCreatureSlotsDownloaded(int[] pvpSlots)
    {
        playerStats.pvpCreatureSlots = pvpSlots;
    }

	public void PlayerLoggedInAndDownloaded()
	{
		Debug.Log("Current Level: " + Application.loadedLevelName);

		// Refill timers are recomputed from the fresh stats before any screen shows them.
		SetEnergyRefillTimes();

		// After the tutorial the main scene is loaded and OnLevelWasLoaded finishes setup there.
		// Inside the main scene, setup completes directly.
		if(SingletonPersistent<GameManager>.Instance.IsTutorialScene) 
		{
            LoadMainGameplayScene();
		}
		else
		{
			CompleteLoginGameSetup();
		}
	}

    public void LoadMainGameplayScene()
    {
        Application.LoadLevel(1);
    }

	private void CompleteLoginGameSetup()
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		Singleton<HomeScreenUIManager>.Instance.LoggedIntoAccount();
		Singleton<SplashScreenUIManager>.Instance.ChangeLoadingText("mDownloadReady","mDownloadAlternateDrinksMe");
		Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(false);
		Singleton<FactionSelectionScreenUIManager>.Instance.ShowFactionSelectionPanel(false);
		// The quest index is capped at the last quest: currentQuest 40 with 30 quests selects
		// quests[29].
		Singleton<PVPCreatureScreenUIManager>.Instance.selectedCreatureId = quests[Mathf.Min(playerStats.currentQuest, quests.Length - 1)].QuestCreatureID;


		// A first login stores 3, and the block below raises it to 4 in the same call. Each later
		// login adds one until the AppRated key exists.
		if(!PlayerPrefs.HasKey("LoginCount"))
		{
			PlayerPrefs.SetInt("LoginCount",3);
			PlayerPrefs.Save();
		}

		if(PlayerPrefs.HasKey("LoginCount") && !PlayerPrefs.HasKey("AppRated"))
		{
			int tally = PlayerPrefs.GetInt("LoginCount");
			tally++;
			PlayerPrefs.SetInt("LoginCount",tally);
			PlayerPrefs.Save();
		}

		Singleton<HUDUIManager>.Instance.RefreshHUD(true);
		Singleton<MapManager>.Instance.UpdateQuestPathProgress();
        Singleton<MapManager>.Instance.UpdateQuestNodeProgress();
		Singleton<MapManager>.Instance.ShowMap(false);
		Singleton<HomeScreenUIManager>.Instance.UpdatePlayerHomeInfo();
		SingletonPersistent<AnalyticsManager>.Instance.UpdateSuperProperty(playerStats.playerDBKey,playerStats.dateStarted);

		// The daily reward screen needs rewards left in the set, a shifted current time later than
		// the last opening, and a different DateTime.Day. Only the day-of-month fields are
		// compared. When one condition fails, pending event results win over the home screen.
		if(playerStats.dailyRewardCountInSet < dailyRewards.Length)
		{
			DateTime systemTimeUTC = System.DateTime.UtcNow;
			// Both conditions shift UTC by dailyRewardTimeZoneOffset hours first: 03:00 UTC on the
			// 6th at -7 is 20:00 on the 5th, so a reward opened on the 5th is not offered again
			// yet.
			if(DateTime.Compare(systemTimeUTC.AddHours((double)dailyRewardTimeZoneOffset),playerStats.dailyRewardLastOpened)>0)
			{
				systemTimeUTC = System.DateTime.UtcNow;
				if(systemTimeUTC.AddHours((double)dailyRewardTimeZoneOffset).Day != playerStats.dailyRewardLastOpened.Day)
				{
					Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DailyReward);
				}
				else if(currentEventResults!=null && currentEventResults.Length>0)
				{
					Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventResult);
				}
				else
				{
                    Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home,true,true);
				}
			}
			else if(currentEventResults!=null && currentEventResults.Length>0)
			{
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventResult);
			}
			else
			{
                Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home,true,true);
			}
		}
		else if(currentEventResults!=null && currentEventResults.Length>0)
		{
			Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventResult);
		}
		else
		{
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home,true,true);
		}

        // Achievements start unless NoToGooglePlayLogin is stored as a non-zero value.
        if(PlayerPrefs.GetInt("NoToGooglePlayLogin",0) == 0)
        {
            SingletonPersistent<AchievementManager>.Instance.InitializeAchievementManager();
        }

		if(useAppLovin)
		{
			SingletonPersistent<AdvertisingManager>.Instance.InitializeAdvertisingPlugins();
		}

		SingletonPersistent<EveryPlayManager>.Instance.Initialize();
	}

	public void NewPlayerAccountCreated()
	{
		Singleton<HomeScreenUIManager>.Instance.UpdatePlayerProfile();
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("new_player_account_created");
	}

	void OnLevelWasLoaded(int level)
	{
		// Runs after the tutorial has loaded the main scene and the startup flow has finished. It
		// resets the journey trigger to 0, or to 1 when the player is on the last quest, then
		// initializes the map and completes the login setup.
		if(IsMainGameplayScene && !StartupManager.IsStartup)
		{
			PlayerPrefs.SetInt("SeenTriggerOneJourney",0);
			PlayerPrefs.Save();

			if(playerStats.currentQuest == quests.Length-1)
			{
				PlayerPrefs.SetInt("SeenTriggerOneJourney",1);
				PlayerPrefs.Save();
			}
			Singleton<MapManager>.Instance.Initialize();
			CompleteLoginGameSetup();
			NewPlayerAccountCreated();
		}
	}

	public void ChangePlayerName(string newName)
	{
		// Set locally first. The server's reply goes through PlayerNameChanceReceived, which sets
		// the name again and refreshes the home screen.
		playerStats.playerName = newName;
		currentNetworkController.ChangePlayerNameRequest(newName);
	}

	public void PlayerNameChanceReceived(string newName)
	{
		playerStats.playerName = newName;
		Singleton<HomeScreenUIManager>.Instance.UpdatePlayerHomeInfo();
	}

    public void PlayerCountryCodeChangeReceived(string isoCode)
    {
        // The countries indexer throws KeyNotFoundException for a code it does not contain. The
        // stored value is the isoCode held by the matching Country entry.
        playerStats.countryISOCode = countries[isoCode].isoCode;

        Singleton<HomeScreenUIManager>.Instance.UpdatePlayerHomeInfo();
    }

	public void SelectNewPlayerFaction(FactionType faction)
	{
		currentNetworkController.SendPlayerFactionRequest(faction);
	}

	public void PlayerFactionReceived()
	{
		Singleton<HomeScreenUIManager>.Instance.UpdatePlayerProfile();
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
	}

	public void PlayerStatsDownloaded(string playerName, 
									int leaderCardID, 
									int currentQuest, 
									int cardsKilled, 
									int questEnergy,
									float pvpEnergy, 
									int coins, 
									int gems, 
									int level, 
									int xp, 
									bool tutorialCompleted, 
									bool useFBProfile, 
									DateTime lastLogin, 
									int lifetimeSpend, 
									int lifetimePurchases, 
									DateTime dateStarted, 
									int dailyRewardCount, 
									int dailyRewardCountInSet, 
									DateTime dailyRewardLastOpened, 
									string customerServiceID, 
									int dailyScore, 
									int weeklyScore, 
									int adviews, 
									int[] _achievementsInGameRewards, 
									int _extraEnergyRefills,
									string _countryISOCode)
	{
		playerStats.playerName = playerName;
		playerStats.leaderCardID = leaderCardID;
		playerStats.currentQuest = currentQuest;
		playerStats.currentAreaCardsKilled = cardsKilled;
		playerStats.currentQuestEnergy = questEnergy;
		playerStats.currentPvPEnergy = pvpEnergy;
		SetEnergyRefillTimes();
		playerStats.currentCoins = coins;
		playerStats.currentGems = gems;
		playerStats.currentLevel = level;
		playerStats.currentExperience = xp;
		playerStats.tutorialComplete = tutorialCompleted;
		playerStats.useFBProfileImage = useFBProfile;
		playerStats.lastLogin = lastLogin;
		playerStats.lifetimeSpendValue = lifetimeSpend;
		playerStats.lifetimePurchaseNumber = lifetimePurchases;
		playerStats.dateStarted = dateStarted;
		playerStats.dailyRewardCount = dailyRewardCount;
		playerStats.dailyRewardCountInSet = dailyRewardCountInSet;
		playerStats.dailyRewardLastOpened = dailyRewardLastOpened;
		playerStats.customerServiceID = customerServiceID;
		playerStats.dailyEventScore = dailyScore;
		playerStats.weeklyEventScore = weeklyScore;
		// GetMaxEnergy indexes playerLevels by level, so player levels must be downloaded and the
		// level must be a valid index.
		playerStats.maxQuestEnergy = GetMaxEnergy(playerStats.currentLevel,0);
		playerStats.adViews = adviews;
		playerStats.achievementInGameRewardsGottenOrNot = _achievementsInGameRewards;
		playerStats.extraEnergyRefills = _extraEnergyRefills;

		// A leader card ID of -1 skips the profile refresh. The ID itself is still stored above.
		if(leaderCardID != -1)
		{
			Singleton<HomeScreenUIManager>.Instance.UpdatePlayerProfile();
		}

		playerStats.countryISOCode = _countryISOCode;

		// MapManager is notified after every field has been set, so it reads a complete player.
		Singleton<MapManager>.Instance.PlayerStatsDownloaded();
    }

    public void PlayerCardPackTicketsDownloaded(int[] tickets)
    {
        playerStats.currentTickets = tickets;
    }

	public void PlayerCreaturePiecesDownloaded(int[] pieces)
	{
		// A null array keeps the previous list. Otherwise the list is rebuilt with duplicates
		// kept, since GetPlayerCreaturePieceCount counts copies of a piece.
		if(pieces == null)
		{
			Debug.LogWarning("downloaded creature pieces not formatted correctly");
			return;
		}
		playerStats.creaturePieces = new List<int>();
		foreach(int piece in pieces)
		{
			playerStats.creaturePieces.Add(piece);
		}
	}

    public void PlayerCurrentQuestFormationDownloaded(Card[] formation)
    {
        currentQuestFormation = formation;
    }

    public void PlayerCardPacksOpenedDownloaded(int[] packs)
    {
        playerStats.cardPacksOpened = packs;
    }

	public void PlayerEventResultsDownloaded(EventResult[] results)
	{
		currentEventResults = results;
	}

	public void LeaderboardOpponentsRetrieved(LeaderboardOpponent[] opponents)
	{
		currentLeaderboardOpponents = opponents;
		Debug.Log("Leaderboard opponents downloaded");
		// The callback runs once per request and is cleared, so a later reply without a new
		// request only updates the opponents array.
		if(onLeaderboardOpponentsDownloadComplete!=null)
		{
			onLeaderboardOpponentsDownloadComplete();
			onLeaderboardOpponentsDownloadComplete = null;
		}
	}

    public void PVPOpponentsRetrieved(PVPOpponent[] opponents)
    {
        currentPVPOpponents = opponents;
		Debug.Log("PVP oppopnents downloaded");
		if(onPVPOpponentsDownloadComplete != null)
		{
		  onPVPOpponentsDownloadComplete();
		  onPVPOpponentsDownloadComplete = null;
		}

    }

    public void PVPDetailsReceived(bool canStart, PVPOpponent opponent)
    {
        // The loading panel is hidden whether or not the match can start.
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        if(canStart)
        {
            opponentFormation.Clear();
            int totalCards = 0;
            // The loop reads formationColumns cards for every row, so the opponent's formation
            // length must be a multiple of it: 15 cards give ceil(15/5) = 3 full rows.
            int numRowsNeeded = Mathf.CeilToInt((float)opponent.formation.Length/(float)formationColumns);
            for(int row = 0; row < numRowsNeeded; row++)
            {
                for(int col = 0; col < formationColumns; col++)
                {
                    GridPosition pos = new GridPosition(row,col);
                    opponentFormation.Add(pos,opponent.formation[totalCards]);

                    totalCards++;
                }
            }
			// BattleManager's current creature piece chooses the battle type: -1 means an event
			// battle and any piece ID means a creature-key battle.
			if(Singleton<BattleManager>.Instance.currentPVPCreaturePiece == -1)
			{
				Singleton<BattleManager>.Instance.currentBattleType = BattleType.PVPEventBattle;
			}
			else
			{
				Singleton<BattleManager>.Instance.currentBattleType = BattleType.PVPCreatureBattle;
			}
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPBattle);
        }
        else
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true,"Unable to start match, try another key");
            Debug.LogWarning("Cannot start match");
        }
    }
    #endregion
    #region Sprite Management

    void BuildCharacterCardSpriteDictionary()
    {
        // With no catalog, the previous dictionary is kept.
        if(masterCharacterDeck==null)
        {
            return;
        }
        if(masterCharacterDeck.Length==0)
        {
            return;
        }

        cardSprites = new Dictionary<int, Sprite>();
        // Checks every sprite for every card. A duplicate cardID is caught and written to Console
        // instead of stopping the pass.
        for(int j = 0; j < masterCharacterDeck.Length; j++)
        {
            foreach(Sprite s in smallCardImages)
            {
                if(s.name == masterCharacterDeck[j].fileName+"_140")
                {
                    try
                    {
                        cardSprites.Add(masterCharacterDeck[j].cardID,s);
                    }
                    catch(Exception ex)
                    {
                        Console.WriteLine("Exception adding cardsprite: " +ex.ToString());
                    }
                }
            }
        }
    }

	public void BuildCountryFlagSpriteDictionary()
	{
		foreach(KeyValuePair<string,Country> pair in countries)
		{
			// Flags load from Resources by lowercase ISO code: "US" loads "Flags/us". A missing
			// sprite leaves the country's current flag image unchanged.
			string flagName = "Flags/"+pair.Value.isoCode.ToLower();
			Sprite flagSprite = Resources.Load<Sprite>(flagName);
			if(flagSprite!=null)
			{
				pair.Value.flagImage = flagSprite;
			}
		}
	}

    void BuildStackCardSpriteDictionary()
    {
        if(masterStackCardDeck==null)
        {
            return;
        }
        if(masterStackCardDeck.Length==0)
        {
            return;
        }
        stackCardSprites = new Dictionary<int, Sprite>();
        for(int j = 0; j < masterStackCardDeck.Length; j++)
        {
            foreach(Sprite s in smallStackCardImages)
            {
                if(s.name == masterStackCardDeck[j].fileName+"_140")
                {
                    // Unlike the character pass, a duplicate cardID throws here and ends the pass.
                    stackCardSprites.Add(masterStackCardDeck[j].cardID,s);
                }
            }
        }
    }

    void BuildCreatureSpriteDictionary()
    {
        if(masterCreatureDeck==null)
        {
            return;
        }
        if(masterCreatureDeck.Length==0)
        {
            return;
        }

		// One row per master creature and five level columns. The row index is the creature's
		// cardID.
		creatureSprites = new Sprite[masterCreatureDeck.Length,5];
		for(int j = 0; j < masterCreatureDeck.Length; j++)
        {
            foreach(Sprite s in smallCreatureImages)
            {
                if(s.name.StartsWith(masterCreatureDeck[j].fileName))
                {
                    int result = 1;
                    // The last character of the name is the level. A sprite that starts with the
                    // creature's fileName, contains "_140" and ends in '3' goes into column 2. The
                    // digit must be 1 to 5 to land inside the array.
                    if(int.TryParse(s.name[s.name.Length-1].ToString(),out result))
                    {
                        if(s.name.Contains("_140"))
                        {
                            creatureSprites[masterCreatureDeck[j].cardID,result-1] = s;
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Cannot parse level of creature card " + s.name);
                    }
                }
            }
        }
    }

    public void BuildCollectionSpriteDictionary()
    {
        if(smallCollectionCardImages==null)
        {
            return;

        }
        if(smallCollectionCardImages.Length==0)
        {
            return;
        }

		// Rebuilt from the character catalog every time the master data finishes loading.
		collectionSprites = new Dictionary<int,Sprite>();
		for(int j = 0; j < masterCharacterDeck.Length; j++)
		{
			foreach(Sprite s in smallCollectionCardImages)
			{
				if(s.name == masterCharacterDeck[j].fileName+"_Shadow_140")
				{
					collectionSprites.Add(masterCharacterDeck[j].cardID,s);
				}
			}
		}
    }
    #endregion

    #region Formation Management
    public void BuildOpponentFormation(int questID)
    {
        opponentFormation.Clear();
        // Negative quest IDs get a random placeholder formation instead.
        if(questID>=0)
        {
			int i = 0;
			Card[] preList = new Card[formationRows*formationColumns];
			// For the player's current quest with cards already killed, the saved server formation
			// is reused, so a partly cleared quest resumes as left. Otherwise the quest's slots
			// are read from questFormations.
			if(questID == playerStats.currentQuest && currentQuestFormation!=null && currentQuestFormation.Length>0 && playerStats.currentAreaCardsKilled>0)
			{
				preList = currentQuestFormation;
			}
			else
			{
				i = 0;
				for(int g = 0; g < questFormations.Length; g++)
				{
					FormationSlot slot = questFormations[g];
					// The quest needs at least formationRows*formationColumns slots. More slots
					// than that overflow preList, and fewer leave null entries that the loop below
					// dereferences.
					if(slot.formationID == questID)
					{
						preList[i] = new Card();
						preList[i].cardID = slot.slotCardID;
						preList[i].cardType = (CardType)slot.slotCardType;
						preList[i].stackCardQuantity = slot.slotCardQuantity;
						preList[i].level = slot.slotCardLevel;
						i++;
					}
				}
			}
			i = 0;
			Card[] loadedCards = new Card[formationRows*formationColumns];
			for(int j = 0; j < loadedCards.Length; j++)
			{
				
				// Every slot yields a new Card. A real card is built from the master entry of its
				// type, while an unknown ID only logs a warning and keeps the slot's type.
				Card slotCard = preList[j];
				Card newCard = new Card();
				newCard.cardType = slotCard.cardType;
				// A card ID of -1 marks an empty slot, which keeps only its type and level.
				if(slotCard.cardID!=-1)
                {
					if(newCard.cardType == CardType.Character)
					{

                        if (masterCharacterDeckByCardID.ContainsKey (slotCard.cardID))
                        {
                            newCard = new Card (masterCharacterDeckByCardID [slotCard.cardID]);
                        }
                        else
                        {
                            Debug.LogWarning ("Card ID " + slotCard.cardID + " in slot " + j + " in formation " + questID + " is incorrect");
                        }
                       
					}
					else if(newCard.cardType == CardType.Creature)
					{
                        if (masterCreatureDeckByCardID.ContainsKey (slotCard.cardID))
                        {
                            newCard = new Card (masterCreatureDeckByCardID [slotCard.cardID]);
                        }
                        else
                        {
                            Debug.LogWarning ("Card ID " + slotCard.cardID + " in slot " + j + " in formation " + questID + " is incorrect");
                        }
                       
					}
					else if(newCard.cardType == CardType.StackCard)
					{
                        if (masterStackCardDeckByCardID.ContainsKey (slotCard.cardID))
                        {
                            newCard = new Card (masterStackCardDeckByCardID [slotCard.cardID]);
                            // The quantity comes from the slot, so two slots can hold the same
                            // stack card in different amounts.
                            newCard.stackCardQuantity = slotCard.stackCardQuantity;
                        }
                        else
                        {
                            Debug.LogWarning ("Card ID " + slotCard.cardID + " in slot " + j + " in formation " + questID + " is incorrect");
                        }
                       
					}
                }
				// A copy of the master card has the master's level, so the slot's level is put back.
				newCard.level = slotCard.level;
				loadedCards [i] = newCard;
				i++;
			}

            opponentFormation = BuildFormation(loadedCards);
            if(opponentFormation.Count < (formationRows*formationColumns))
            {
                Debug.LogError("Incorrect card cound in formation " + questID);
            }
        }
        else
        {
            CreatePlaceholderOpponentFormation();
        }
    }

    public void RequestQuestDetails(int questID)
    {
        currentNetworkController.RequestQuestDetails(questID);
    }

    public void QuestDetailsReceived(Card[] formation, int questID)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        // The server's formation replaces any locally built one. The battle is then set up from
        // quests[questID], so the ID must be a valid quest index.
        opponentFormation = BuildFormation(formation);
        if(opponentFormation.Count<(formationRows*formationColumns))
        {
            Debug.LogError("Incorrect card cound in quest "+questID);
        }
        Singleton<BattleManager>.Instance.SetupQuestBattle(SingletonPersistent<GameManager>.Instance.quests[questID]);
    }

    /// <summary>
    /// Lays cards out row by row: index 7 with five columns goes to row 1, column 2. The length
    /// must be a multiple of formationColumns, because every row reads a full set of columns.
    /// </summary>
    Dictionary<GridPosition,Card> BuildFormation(Card[] cards)
    {
        Dictionary<GridPosition,Card> form = new Dictionary<GridPosition, Card>();

        int totalCards = 0;
        int numRowsNeeded = Mathf.CeilToInt((float)cards.Length/(float)formationColumns);
        for(int row = 0; row < numRowsNeeded; row++)
        {
            for(int col = 0; col < formationColumns; col++)
            {
                GridPosition pos = new GridPosition(row,col);
                form.Add(pos,cards[totalCards]);
                totalCards++;
            }
        }
        return form;
    }

    /// <summary>
    /// Counts non-PvP quests with the same area, land and region as quests[levelToCheck], the quest
    /// itself included when it is not PvP.
    /// </summary>
    public int FindTotalStepsInThisArea(int levelToCheck)
    {
        int stepsCount = 0;
        for(int i = 0; i < SingletonPersistent<GameManager>.Instance.quests.Length; i++)
        {
            if(SingletonPersistent<GameManager>.Instance.quests[i].QuestArea == SingletonPersistent<GameManager>.Instance.quests[levelToCheck].QuestArea 
                && SingletonPersistent<GameManager>.Instance.quests[i].QuestLand == SingletonPersistent<GameManager>.Instance.quests[levelToCheck].QuestLand 
                && SingletonPersistent<GameManager>.Instance.quests[i].QuestRegion == SingletonPersistent<GameManager>.Instance.quests[levelToCheck].QuestRegion
                && !SingletonPersistent<GameManager>.Instance.quests[i].QuestIsPVP)
            {
                stepsCount++;
            }
        }
        return stepsCount;
    }
    #endregion

    #region Battle Methods
    public void SavePlayerFormation(PlayerFormationCard[] formation)
    {
        // The local copy is updated even offline, while the server copy is updated only when
        // connected.
        if(currentNetworkController.isConnected())
        {
            currentNetworkController.UpdateFormationList(formation);
        }
        playerFormationCards = formation;
    }

    public void BattleResultResponse(List<BattleStepDetails> battleSteps, bool leveledUp)
    {
        // Stored before the replay starts, so the battle flow can read it once the steps finish.
        playerLeveledUpThisBattle = leveledUp;
        Singleton<BattleManager>.Instance.StartServerBattle(battleSteps);
    }

    public void PVPBattlePointsEarnedResponse(int[] pointsRarity, int pointsStack, int pointsCreature, int pointsSurvived)
    {
        // Replaces the array reference instead of copying the values.
        pointsEarnedByRarity = pointsRarity;
        pointsEarnedFromStackCards = pointsStack;
        pointsEarnedFromCreatures = pointsCreature;
        pointsEarnedFromSurvivingCards = pointsSurvived;
    }

    public void RequestStartBattle(BattleType battleType, int questID)
    {
        currentNetworkController.StartBattle(battleType,questID);
    }

    public void StartBattleResultNoEnergy()
    {
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EnergyRefill,true);
        Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.ReadyToBattle);
    }

	public void StartBattleEmptyFormation()
	{
		Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true,"mNoCardFormation");
	}

    public void RequestContinueBattle()
    {
        currentNetworkController.ContinueBattle();
    }

    public void ContinueBattleResult(bool success)
    {
        if(!success)
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true,"mNotEnoughEnergy");
        }
    }

    public void RequestEnergyPurchase(BattleType battle,bool _bought4PackEnergy)
    {
        // The two flags are set one way or the other: QuestBattle passes (true, false) and every
        // other battle type passes (false, true). The last argument passes the 4-pack choice
        // through.
        if(battle == BattleType.QuestBattle)
        {
			currentNetworkController.PurchaseEnergy(true, false, _bought4PackEnergy);
        }
        else
        {
			currentNetworkController.PurchaseEnergy(false, true, _bought4PackEnergy);
        }
    }

    public void EnergyPurchaseResult(bool success)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        // The screen in view decides the follow-up: quest and PvP screens close their refill
        // prompt and continue, while other screens set refilledEnergy and go back. These steps run
        // whether or not the purchase succeeded.
        if(Singleton<UIManager>.Instance.GetCurrentUIState() == UIStateType.Quest)
        {
            Singleton<BattleUIManager>.Instance.ShowQuestEnergyRefillPrompt(false);
            Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.BattlePaused);
            Singleton<EnergyRefillUIManager>.Instance.refilledEnergy = false;
        }
        else if(Singleton<UIManager>.Instance.GetCurrentUIState() == UIStateType.EventRanking)
        {
            Singleton<EventScreenUIManager>.Instance.ShowEventEnergyRefillPrompt(false);
            Singleton<EnergyRefillUIManager>.Instance.refilledEnergy = false;
            Singleton<EventScreenUIManager>.Instance.FightPreviousPVPOpponent();
        }
        else if(Singleton<UIManager>.Instance.GetCurrentUIState() == UIStateType.PVPCreature)
        {
			Singleton<PVPCreatureScreenUIManager>.Instance.ShowCreatureEnergyRefillPrompt(false);
            Singleton<EnergyRefillUIManager>.Instance.refilledEnergy = false;
            Singleton<PVPCreatureScreenUIManager>.Instance.FightPreviousOpponent();
        }
        else
        {
            Singleton<EnergyRefillUIManager>.Instance.refilledEnergy = true;
			Singleton<UIManager>.Instance.ReturnToPreviousUIState();
        }
        // Only a successful purchase refreshes the HUD and recomputes the refill timers.
        if(success)
        {
            Singleton<HUDUIManager>.Instance.RefreshHUD(true);
            SetEnergyRefillTimes();
        }
    }

    public void RequestIAPPurchase(string productID, string receipt)
    {
        currentNetworkController.IAPPurchaseRequest(productID,receipt);
    }

    #endregion

    #region Card Upgrade Methods

    public void RequestCardEnhance(Card cardToEnhance, int finalLevel)
    {
        currentNetworkController.EnhanceCard(cardToEnhance.deckIndex,cardToEnhance.cardType,finalLevel);
    }

    public void CardEnhanceResponse(bool success)
    {
        Singleton<FullScreenUpgradeableUIManager>.Instance.EnhanceResultReceived(success);
    }

    public void RequestCardSell(Card[] cardsToSell)
    {
		currentNetworkController.SellCards(cardsToSell);
    }

    public void CardSellResponse(bool success)
    {
        Singleton<SellScreenUIManager>.Instance.SellResultReceived(success);
    }

    public void RequestCardEvolve(Card card1, Card card2)
    {
        currentNetworkController.EvolveCard(card1.deckIndex,card2.deckIndex);
    }

    public void CardEvolveResponse(bool success)
    {
        if(success)
        {
            Singleton<FullScreenUpgradeableUIManager>.Instance.EvolveResultReceived(success);
        }
        else
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true,"Cannot evolve card. Check with server.");
            Debug.Log("Cannot evolve card, check with server");
        }
    }

    #endregion

    #region Store Management

    public void RequestOpenCardPack(int packID)
    {
		// While recording is enabled, packs 0, 1, 2, 9 and 10 set the standard-shelf flag and all
		// other IDs clear it. With recording disabled the flag keeps its previous value.
		if(useEveryPlay)
		{
			switch(packID)
			{
			case 0:
			case 1:
			case 2:
				hasBoughtStandardShelfCardPack = true;
				break;
			case 3:
			case 4:
			case 5:
			case 6:
			case 7:
			case 8:
				hasBoughtStandardShelfCardPack = false;
				break;
			case 9:
				hasBoughtStandardShelfCardPack = true;
				break;
			case 10:
				hasBoughtStandardShelfCardPack = true;
				break;
			default:
				hasBoughtStandardShelfCardPack = false;
				break;
			}
		}
		currentNetworkController.OpenCardPack(packID);
    }

    public void OpenCardPackResult(bool success, int[] cardIDs)
    {
        if(success)
        {
            Card[] loadedCards = new Card[cardIDs.Length];
            for(int i = 0; i < cardIDs.Length; i++)
            {
                // Every returned ID must exist in the character lookup, or the indexer throws
                // before the pack screen opens.
                Card newCard = new Card(SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[cardIDs[i]]);
                loadedCards[i] = newCard;
				isRecording4or5StarCardOpening = false;
				Debug.Log("New card received: "+loadedCards[i].cardID + " rarity: " + loadedCards[i].rarity);

				// One analytics event per card, numbered from 1: the third of five cards reports
				// "3 of 5 received".
				SingletonPersistent<AnalyticsManager>.Instance.SendEvent("card_pack_opened","New received cardID "+loadedCards[i].cardID,(i+1).ToString() + " of " + loadedCards.Length + " received");
            }
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.CardPackOpen,false,false,loadedCards);
        }
        else
        {
            // A refused pack never reaches the opening, which is what hides the loading panel.
            Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        }
    }
    #endregion

    #region Miscellaneous Player Interaction Methods

    public void PlayerTimedEnergyRefillReceived(bool isQuestEnergy, float energyTotal)
    {
        if(isQuestEnergy)
        {
            // The timer is rebuilt from the server's energy total: a maximum of 20 with 17 energy
            // gives 3*1*60 = 180 seconds, and PvP energy at 7 gives 3*15*60 = 2700 seconds.
            secondsUntilQuestEnergyRefill = (GetMaxEnergy(playerStats.currentLevel,0)-energyTotal)*questEnergyMinutesToRefill*60;
        }
        else
        {
            secondsUntilPVPEnergyRefill = (maxPvPEnergy-energyTotal)*pvpEnergyMinutesToRefill*60;
        }

        // Stored energy and the HUD tick are updated only while the home panel is active. The
        // timers above are set either way.
        if(Singleton<HomeScreenUIManager>.Instance.homePanel.activeSelf)
        {
			if(isQuestEnergy)
			{
				playerStats.currentQuestEnergy = (int)energyTotal;
			}
			else
			{
				playerStats.currentPvPEnergy = energyTotal;
			}
            Singleton<HUDUIManager>.Instance.TimedEnergyRefill();
        }
    }

    public void CreatureCardCompleted(int creatureID)
    {
        // Indexes the catalog by creature ID, so the array position must equal the ID.
        newCreatureUnlocked = masterCreatureDeck[creatureID];
        Debug.Log("Creature card unlock received from server");
    }

    public void ShowCreatureUnlocked(Action onComplete = null)
    {
        if(newCreatureUnlocked!=null)
        {
            // Creature IDs 0, 1 and 2 each unlock their own achievement. Other IDs show the unlock
            // screen without one.
            switch(newCreatureUnlocked.cardID)
            {
            case 0:
                SingletonPersistent<AchievementManager>.Instance.UpdateAchievement(AchievementsListed.FreeLivid);
                break;
            case 1:
                SingletonPersistent<AchievementManager>.Instance.UpdateAchievement(AchievementsListed.FreeLarium);
                break;
            case 2:
                SingletonPersistent<AchievementManager>.Instance.UpdateAchievement(AchievementsListed.FreeLotus);
                break;
            }
            Debug.Log("Showing Creature Unlock for creature :"+newCreatureUnlocked.cardID + " " + newCreatureUnlocked.cardName);
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.CreatureUnlocked);
            newCreatureUnlocked = null;
            currentNetworkController.UpdatePlayersCreaturePieces();


        }
        else
        {
            if(onComplete!=null)
            {
                onComplete();
                onComplete = null;
            }
        }
    }

	public void ClearCreatureUnlocked()
	{
		newCreatureUnlocked = null;
		currentNetworkController.UpdatePlayersCreaturePieces();
	}

	public void CreatureDurabilityRecharged(int creatureIndex)
	{
		// The index is a position in the player's creature deck, and durability is refilled to the
		// card's level.
		if(currentCreatureDeck.Length>creatureIndex)
		{
			currentCreatureDeck[creatureIndex].creatureDurability = currentCreatureDeck[creatureIndex].level;
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true,"mCreatureRecharged");
		}
		else
		{
			Debug.LogError("Creature card does not exist in deck for it to be recharged");
		}
	}

	public void CreatureKeyStolen(int keyID, string thiefUserName, string thiefUserID)
	{
		int creaturePieceIndex = GetCreaturePieceIndexFromPieceID(keyID);
		KeyStealer newKeyStealer = new KeyStealer();
		newKeyStealer.stealerName = thiefUserName;
		newKeyStealer.stealerUserID = thiefUserID;
		// The thief is recorded per piece ID, so a second theft of the same piece replaces the
		// first. List.Remove then drops only the first copy of that piece.
		SingletonPersistent<GameManager>.Instance.keyStealers[keyID] = newKeyStealer;
		Singleton<HomeScreenUIManager>.Instance.UpdateJourneyNotification();
		playerStats.creaturePieces.Remove(keyID);
	}

	public void SendFeedback(string email, string message)
	{
		currentNetworkController.SendFeedback(email,message);
	}

	public void SendFeedbackResult()
	{
		Singleton<HomeScreenUIManager>.Instance.ShowSettingsPanel(false);
		Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true,"Feedback sent, thank you!");
	}

    public void ChangePlayerLeaderCardID(int newCardID, bool useFB)
    {
		// With useFB the stored leader card is kept, and the server receives it along with the
		// Facebook-image flag.
		if(!useFB)
		{
			playerStats.leaderCardID = newCardID;
		}
        playerStats.useFBProfileImage = useFB;
        currentNetworkController.ChangeLeaderCardID(playerStats.leaderCardID,playerStats.useFBProfileImage);
    }

    public void RequestOpenDailyReward()
    {
        currentNetworkController.OpenDailyRewardRequest();
    }

    public void ChangePlayerLeaderCardIDResult()
    {
        
    }

    public void RequestCreatureWake(Card creatureToWake)
    {
        // The loading panel shown here is hidden again in CreatureWakeResult.
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        currentNetworkController.RequestCreatureWake(creatureToWake);
    }

    public void CreatureWakeResult(bool success, int creatureID)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        if(success)
        {
            // Matches by cardID rather than deck position, refills only the first match and skips
            // null deck entries. The deck builder is told the outcome either way.
            for(int i = 0; i < currentCreatureDeck.Length; i++)
            {
                if(currentCreatureDeck[i]!=null)
                {
                    if(currentCreatureDeck[i].cardID == creatureID)
                    {
                        currentCreatureDeck[i].creatureDurability = currentCreatureDeck[i].level;
                        break;
                    }
                }

            }
            Singleton<HUDUIManager>.Instance.UpdateHUDValues();
        }
        Singleton<DeckBuilderUIManager>.Instance.CreatureWakeResult(success);
    }
	#endregion
	#region Advertising
    public void RequestAdViewReward()
    {
        // Shows loading until AdViewResult hides it, whatever the outcome.
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        currentNetworkController.RequestAdViewReward();
    }

    public void AdViewResult(bool success)
    {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        if(success)
        {
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true,"Ad Reward Approved: Got 1 Fishhead!");
            Singleton<HUDUIManager>.Instance.RefreshHUD(false);
        }
		else
		{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true,"You may have gotten your limit of 20 Fishheads for the day.");
		}
	}
    #endregion

	#region Achievement Reward System
	public void RequestAchievementReward(AchievementsInGame _achievementID)
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		currentNetworkController.RequestAchievementReward(_achievementID);
	}

	public void AchievementResult(bool _success, int _rewardType = 0, int _amount = 0, int _rewardID = 0)
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);

		if(_success)
		{
			string rewardText = string.Empty;	
			switch(_rewardType)
			{
				case (int)RewardType.Coins:
					rewardText = _amount.ToString() + " " + ScriptLocalization.Get("mfCandiesEx");
					break;
				case (int)RewardType.Gems:
					rewardText = _amount.ToString() + " " + ScriptLocalization.Get("mfFishheadsEx");
					break;
			}
			// The deck builder panel gets its won-window only while it is active. The PvP creature
			// screen text and the HUD are updated either way.
			if(Singleton<DeckBuilderUIManager>.Instance.deckBuilderPanel.activeInHierarchy)
			{
				Singleton<DeckBuilderUIManager>.Instance.ToggleGuidePanel();
				Singleton<DeckBuilderUIManager>.Instance.ToggleGuidePanel();
				Singleton<DeckBuilderUIManager>.Instance.ShowFishHeadWonWindow();
			}

			Singleton<PVPCreatureScreenUIManager>.Instance.SetFishHeadWonText(_amount);
			Singleton<HUDUIManager>.Instance.UpdateHUDValues();
		}
		else
		{
			Debug.Log("Error with giving achievement reward");
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true,"Connection timed out, please restart the game.");
		}
	}
	#endregion
	#region Daily Reward System
	public void DailyRewardResult(bool _success, bool _wasNotCards,  int _rewardType, int _rewardAmount, int _rewardID)
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);

		if(_success)
		{
			// Only non-card rewards are handled here. The player is sent home and then straight
			// back to the daily reward screen before the message appears, while a card reward only
			// hides the loading panel.
			if(_wasNotCards)
			{
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home,true,true);
				GoBackToDailyRewardScreen();
				string rewardText = string.Empty;
				switch(_rewardType)
				{
					case (int)RewardType.Coins:
						rewardText = _rewardAmount.ToString() + " " + ScriptLocalization.Get("mfCandiesEx");
						break;
					case (int)RewardType.Gems:
						rewardText = _rewardAmount.ToString() + " " + ScriptLocalization.Get("mfFishheadsEx");
						break;
				}
				Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true,ScriptLocalization.Get("mYouHaveReceived") + " " + rewardText);
			}

		}
		else
		{
			Debug.Log("Error with giving daily reward");
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true,"Connection timed out, please restart the game.");
		}
	}

	public void GoBackToDailyRewardScreen()
	{
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DailyReward);
	}
	#endregion
	#region Event Management
	public void RequestPlayerRank(EventTypes typeOfEvent, Action onComplete = null)
    {
        // A null callback leaves any pending callback in place instead of clearing it.
        if(onComplete!=null)
        {
            onRankDownloadComplete = onComplete;
        }
		currentNetworkController.RequestPlayerRank(typeOfEvent);
    }

        //callback for above
    public void PlayerRankResult(EventTypes typeOfEvent, int rank, int totalPlayers, int[] scoresByTier, int[] ranksByTier, string[] usersByTier, string firstPlaceName, int firstPlaceScore)
    {
		if(typeOfEvent == EventTypes.Daily)
		{
			playerStats.dailyEventRank = rank;
			dailyTotalEventPlayers = totalPlayers;
			this.dailyLowestScoreByTier = scoresByTier;
			this.dailyLowestRankByTier = ranksByTier;
            this.dailyLowestUsersByTier = usersByTier;
			dailyEventFirstPlacePlayerName = firstPlaceName;
			dailyEventFirstPlaceScore = firstPlaceScore;

			// A rank or player total of zero means the player has no standing, which gives tier 0.
			if(playerStats.dailyEventRank == 0 || dailyTotalEventPlayers == 0)
			{
				playerStats.dailyEventTier = 0;
			}
			else
			{
				// The share of players ranked below: rank 25 of 200 gives (200-25)/200*100 = 87.5.
				float percentageRank = (float)(dailyTotalEventPlayers-playerStats.dailyEventRank)/(float)dailyTotalEventPlayers*100;
				playerStats.dailyEventTier = GetTierNumber(percentageRank,playerStats.dailyEventRank,EventTypes.Daily);
			}
		}
		else if(typeOfEvent == EventTypes.Weekly)
		{
			playerStats.weeklyEventRank = rank;
			 weeklyTotalEventPlayers = totalPlayers;
			this.weeklyLowestScoreByTier = scoresByTier;
			this.weeklyLowestRankByTier = ranksByTier;
            this.weeklyLowestUsersByTier = usersByTier;
			weeklyEventFirstPlacePlayerName = firstPlaceName;
			weeklyEventFirstPlaceScore = firstPlaceScore;

			if(playerStats.weeklyEventRank == 0 || weeklyTotalEventPlayers == 0)
			{
				playerStats.weeklyEventTier = 0;
			}
			else
			{
				float percentageRank = (float)(weeklyTotalEventPlayers-playerStats.weeklyEventRank)/(float)weeklyTotalEventPlayers*100;
				playerStats.weeklyEventTier = GetTierNumber(percentageRank,playerStats.weeklyEventRank,EventTypes.Weekly);
			}
		}

        // Fires for either event type, so a daily and a weekly request share this single slot.
        if(onRankDownloadComplete!=null)
        {
            onRankDownloadComplete();
            onRankDownloadComplete = null;
        }
    }
		
	public void LastEventSortResult(DateTime lastsort)
	{
		lastEventSort = lastsort;
	}

	#endregion
	#region Stats and Numbers Management
	public void SetEnergyRefillTimes()
	{
        // PvP at 6 of 10 gives 4*15*60 = 3600 seconds. Quest energy above its maximum gives a
        // negative value, which Update clamps to zero on the next frame.
        secondsUntilPVPEnergyRefill = (maxPvPEnergy-playerStats.currentPvPEnergy)*pvpEnergyMinutesToRefill*60;
        secondsUntilQuestEnergyRefill = (GetMaxEnergy(playerStats.currentLevel,0)-playerStats.currentQuestEnergy)*questEnergyMinutesToRefill*60;
	}
    /// <summary>
    /// Each step from level i to i+1 costs by the band i is in: below 10 costs 75, below 20 costs
    /// 150, and so on up to 1400 below 60. From 8 to 12 the cost is 2*75 + 2*150 = 450, and a final
    /// level at or below the initial one costs 0.
    /// </summary>
    public int ComputeEnhanceCost(int initialLevel, int finalLevel)
    {
        int cost = 0;
        int i = initialLevel;
        while(i<10 && i < finalLevel)
        {
            cost += 75;
            i++;
        }
        while(i<20 && i < finalLevel)
        {
            cost += 150;
            i++;
        }
        while(i<30 && i < finalLevel)
        {
            cost += 225;
            i++;
        }
        while(i<40 && i < finalLevel)
        {
            cost += 350;
            i++;
        }
        while(i<50 && i < finalLevel)
        {
            cost += 700;
            i++;
        }
        while(i<60 && i < finalLevel)
        {
            cost += 1400;
            i++;
        }
        return cost;
    }

    public int GetCardMaxLevel(int rarity)
    {
        // Rarity 1 caps at level 20 and rarity 5 at 60, which is where the ComputeEnhanceCost
        // bands stop.
        return ((rarity*10)+10);
    }

    public int ComputeSellPrice(Card c)
    {
        // Evolution 1 uses the first multiplier and evolution 2 the second.
        int evo = Mathf.Clamp(c.evolution-1,0,sellCardEvolutionMultiplier.Length);
        //ordinary card sell value
        //default sell value is 150*(rarity-1) + 15*deckcost
        //adjusted by evolution multiplier
        //plus half of enhancement cost
        return Mathf.RoundToInt((((c.rarity-1)*150) + (c.deckCost*15))*(sellCardEvolutionMultiplier[evo]) + (ComputeEnhanceCost(1,c.level)/2));
    }

    //returns card to be used in the evolve screen
    //preview of evolved card
    public Card ProcessEvolution(Card card1, Card card2)
    {
        Card finalCard = new Card();

        bool found = false;
        int evoNumber = 1;
        // The preview starts from the master copy of card1's ID and returns null if that ID is not
        // in the catalog. card2's ID is not checked.
        foreach(Card c in masterCharacterDeck)
        {
            if(c.cardID == card1.cardID)
            {
                finalCard = new Card(c);
                found = true;
                break;
            }
        }

        if(!found)
        {
            return null;
        }

        // The result's evolution is one more than the higher parent's.
        if(card1.evolution<card2.evolution)
        {
            evoNumber = card2.evolution;
        }
        else
        {
            evoNumber = card1.evolution;
        }

        int c1atkPreEvo = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(card1.attack,card1.attackMax,card1.level,card1.rarity);
        int c2atkPreEvo = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(card2.attack,card2.attackMax,card2.level,card2.rarity);
        int c1defPreEvo = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(card1.defense,card1.defenseMax,card1.level,card1.rarity);
        int c2defPreEvo = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(card2.defense,card2.defenseMax,card2.level,card2.rarity);
        // Each parent adds 7% of its levelled stat plus bonus, rounded on its own: 320*0.07 = 22.4
        // gives 22 and 200*0.07 = 14, for a bonus of 36. Math.Round rounds halves to even by
        // default.
        finalCard.attackBonus = (int)System.Math.Round((c1atkPreEvo+card1.attackBonus)*evolutionStatMultiplier) + (int)System.Math.Round((c2atkPreEvo+card2.attackBonus)*evolutionStatMultiplier);
        finalCard.defenseBonus = (int)System.Math.Round((c1defPreEvo+card1.defenseBonus)*evolutionStatMultiplier) + (int)System.Math.Round((c2defPreEvo+card2.defenseBonus)*evolutionStatMultiplier);
        finalCard.evolution = evoNumber+1;
        finalCard.level = 1;
        return finalCard;
    }

    public Card ProcessCardPackDraw(CardPack c)
    {
        // The five weights form cumulative bands over [0, total). With weights 50, 30, 15, 4 and
        // 1, a roll of 82 is at least 80 but below 95, so rarity 3 is drawn.
        int cardWeightTotal = c.weight1 + c.weight2 + c.weight3 + c.weight4 + c.weight5;
        int randomNumber = UnityEngine.Random.Range(0,cardWeightTotal);
        int answer = 0;
        if (randomNumber >= c.weight1 + c.weight2 + c.weight3 + c.weight4)
            answer = 5;
        else if (randomNumber >= c.weight1 + c.weight2 + c.weight3)
            answer = 4;
        else if (randomNumber >= c.weight1 + c.weight2)
            answer = 3;
        else if (randomNumber >= c.weight1)
            answer = 2;
        else if (randomNumber <c.weight1)
            answer = 1;

        return DrawCardByRarity(answer);
    }

    /// <summary>
    /// Picks uniformly among master character cards of the given rarity. At least one card must
    /// have that rarity for the index read at the end to work.
    /// </summary>
    public Card DrawCardByRarity(int rarity)
    {
        List<Card> winnableCards = new List<Card>();
        foreach (Card c in masterCharacterDeck)
        {
            if (c.rarity == rarity)
            {
                winnableCards.Add(c);
            }
        }

        int winnableIndex = UnityEngine.Random.Range(0, winnableCards.Count);
        if (winnableCards.Count == 0)
        {
            Debug.Log("ERROR at GameManager. No card with that rarity. Someone went terribly wrong");
        }
        else
        {
            Debug.Log("You got " + rarity + "star! " + winnableCards[winnableIndex].cardName + "of Faction " + winnableCards[winnableIndex].faction);
        }

        return winnableCards[winnableIndex];
    }

    public string CreateRandomPlayerName()
    {
        string nameToSet = string.Empty;
        // Produces "adjective noun", or an empty string with an error log when either list is
        // empty.
        if(nameAdjectivesList!=null && nameAdjectivesList.Count>0 && nameNounsList!=null && nameNounsList.Count>0)
        {
            nameToSet = nameAdjectivesList[UnityEngine.Random.Range(0,nameAdjectivesList.Count)] + " " + nameNounsList[UnityEngine.Random.Range(0,nameNounsList.Count)];
        }
        else
        {
            Debug.LogError("Something wrong with names list");
        }
        return nameToSet;
    }

    void ReadNamesFromTSV()
    {
        nameAdjectivesList = new List<string>();
        nameNounsList = new List<string>();

        if(namesTextFile==null)
        {
            Debug.Log("Can't locate namesTextFile. Please confirm it is attached to GameManager");
            return;
        }
        else
        {
            try
            {

                string text_string = namesTextFile.text;
                string[] lines = text_string.Split(new string[] {"\n", "\r\n"}, StringSplitOptions.None);

                // Starts at 1, which skips the header line. Column 1 is the word and column 2 is
                // "0" for an adjective or "1" for a noun; other values are ignored.
                for (var i = 1; i < lines.Length; i++)
                {   
                    string[] data = lines[i].Split(new string[] {delimiter}, StringSplitOptions.None);
                    if (data[2].ToString() == "0")
                        nameAdjectivesList.Add(data[1].ToString()); //adding it to the adjective names
                    else if (data[2].ToString() == "1")  //nouns not adjectives
                        nameNounsList.Add(data[1].ToString());
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Something went wrong with parsing the names text file. Possibly an unrecognized character..."+ex);
                return;
            }
        }
    }

    //how many of the specified card pack has been opened
    //this is determined by looking at the "cardPacksOpened" array in Player,
    //at the time of the call, that array is populated by the values retrieved from the response
    //from the server about the player's data
    public int GetPlayerCardPacksOpened(int packIndex)
    {
        int freeCardPacksOpened = 0;
        for (int i = 0; i < playerStats.cardPacksOpened.Length; i++)
        {
            // Each element is one opened pack's index, so [0, 0, 2] gives 2 for pack 0.
            if (playerStats.cardPacksOpened[i] == packIndex)
            {
                freeCardPacksOpened++;
            }
        }

        return freeCardPacksOpened;
    }
    public int GetMaxEnergy(int playerLevel, int alliesCount)
    {
        // playerLevels is indexed by level directly: a base energy of 20 with two allies gives 22.
        return playerLevels[playerLevel].baseEnergy+energyGainPerAlly*alliesCount;
    }

    //determines deckcost of stack card blocks
    public int GetDeckCostOfStack(int stackCount)
    {
        // Starts at 1, and card i adds max(0, (i-1)/5 - 1) with integer division. Cards 1 to 10
        // add nothing, 11 to 15 add 1 each, 16 to 20 add 2 each, so 12 cards cost 3 and 30 cards
        // cost 51. A count of 0 costs 1.
        int totalDeckCost = 1;
        for(int i = 1; stackCount>=i; i++)
        {
            int multiplier = Mathf.Max(0,((i-1)/5)-1);
            totalDeckCost+=multiplier;
        }
        return totalDeckCost;
    }

    public int GetMaxDeckCapacity(int level)
    {
        return playerLevels[level].maxDeckCost;
    }

    public int GetCardDefenseByLevel(Card card)
    {
        int val = 0;
        // Characters and stack cards scale linearly toward their max stat, creatures scale by
        // level, and any other card type reports 0.
        if(card.cardType==CardType.Character || card.cardType==CardType.StackCard)
        {
            val = ComputeStatByLevel(card.defense,card.defenseMax,card.level,card.rarity);
        }
        else if(card.cardType==CardType.Creature)
        {
            val = ComputeCreatureStatByLevel(card.defense,card.level);
        }
        return val;
    }

    public int GetCardAttackByLevel(Card card)
    {
        int val = 0;
        if(card.cardType==CardType.Character || card.cardType==CardType.StackCard)
        {
            val = ComputeStatByLevel(card.attack,card.attackMax,card.level,card.rarity);
        }
        else if(card.cardType==CardType.Creature)
        {
            val = ComputeCreatureStatByLevel(card.attack,card.level);
        }
        return val;
    }

    public int ComputeStatByLevel(int baseStat, int maxStat, int currentLevel, int rarity)
    {
		// Interpolates from the base stat at level 1 to the max stat at the rarity's cap. Base
		// 100, max 500 and rarity 2 (cap 30) at level 15 give 100 + 400/29*14 = 293.1, which the
		// cast truncates to 293.
		return (int)(baseStat + ((maxStat-baseStat)/(float)(GetCardMaxLevel(rarity)-1)*(currentLevel-1)));
    }

    public int ComputeCreatureStatByLevel(int baseStat, int level)
    {
        // Adds 10% of the base per level above 1: base 250 at level 4 gives 325.
        return (int)System.Math.Round(baseStat*(1+(0.10*(level-1))));
    }
	public int GetPlayerCreaturePieceCount(int pieceIndex, int creatureID)
	{
		int pieceCount = 0;
		// The creature ID must be in the catalog lookup, or the indexer throws. The count is the
		// number of copies of that piece the player holds.
		Card creatureCard = masterCreatureDeckByCardID[creatureID];
		for (int i = 0; i < playerStats.creaturePieces.Count; i++)
		{
			if (creatureCard.creaturePieces[pieceIndex]==playerStats.creaturePieces[i])
			{
				pieceCount++;
			}
		}
		return pieceCount;
	}
	/// <returns>Name of the Creature from the respective Creature Piece ID</returns>
	/// <param name="pieceID">Creature Piece ID number</param>
	public string GetCreatureNameFromPieceID(int pieceID)
	{
		Card pieceCard = GetCreatureCardFromPieceID(pieceID);
		if(pieceCard!=null)
		{
			return pieceCard.cardName;
		}
		else
		{
			// Falls back to a generic word when no creature lists the piece.
			return "Creature";
		}
	}

	/// <returns>Index of the piece from creature ID</returns>
	/// <param name="pieceID">Creature PieceID</param>
	public int GetCreaturePieceIndexFromPieceID(int pieceID)
	{
		// Returns the piece's position within the first creature that lists it. An unknown piece
		// also returns 0, the same as a creature's first piece.
		int pieceIndex = 0;
		for(int i = 0; i < SingletonPersistent<GameManager>.Instance.masterCreatureDeck.Length; i++)
		{
			for	(int j = 0; j < SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i].creaturePieces.Length; j++) 
			{
				if(SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i].creaturePieces[j] == pieceID)
				{
					pieceIndex = j;
					return pieceIndex;
				}
			}
		}
		return pieceIndex;
	}
	public Card GetCreatureCardFromPieceID(int pieceID)
	{
		// A linear search over every creature's piece list that returns the catalog card, or null
		// when no creature lists the piece.
		for(int i = 0; i < SingletonPersistent<GameManager>.Instance.masterCreatureDeck.Length; i++)
		{
			for	(int j = 0; j < SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i].creaturePieces.Length; j++) 
			{
				if(SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i].creaturePieces[j] == pieceID)
				{
					return SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i];
				}
			}
		}
		return null;
	}
	public Card GetCreatureCardFromPlayerDeck(int creatureID)
	{
		// Returns the player's own Card object, so changes made through it apply to the deck.
		for(int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; i++)
		{
			if(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].cardID == creatureID)
			{
				return SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i];
			}
		}
		return null;
	}

	public string ConvertNumberToRomanNumeral(int number)
	{
		// Covers 1 to 5 only; any other number gives string.Empty.
		switch(number)
		{
			case 1:
				return "I";
			case 2:
				return "II";
			case 3:
				return "III";
			case 4:
				return "IV";
			case 5:
				return "V";
			default:
				return string.Empty;
		}
	}
	public Sprite GetRomanNumeralSprite(int index)
	{
		// Out-of-range indexes are clamped: -3 shows the first sprite and 99 shows the last.
		return romanNumeralSprites[Mathf.Clamp(index,0,romanNumeralSprites.Length-1)];
	}

	public bool IsCreatureOwnedFromPieceID(int pieceID)
	{
		bool owned = false;
		Card creatureCard = GetCreatureCardFromPieceID(pieceID);
		// A piece that no creature lists counts as not owned.
		if(creatureCard!=null)
		{
            for(int j = 0; j < currentCreatureDeck.Length; j++)
            {
                if(currentCreatureDeck[j].cardID == creatureCard.cardID)
                {
                    owned = true;
                    break;
                }
            }
		}
		return owned;
	}

    public void TutorialCompleted()
    {
        Debug.Log("tutorial completed");
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("first_session_step","tutorialComplete");
		// Setting LoginCount to 1 means CompleteLoginGameSetup sees an existing key and raises it
		// to 2 on this login, instead of starting it at 3.
		PlayerPrefs.SetInt("LoginCount",1);
		PlayerPrefs.Save();
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        LoginPlayer(playerStats.playerFaction);
    }

	/// <summary>
	/// True as soon as one slot holds a card that is neither None nor a creature part. An empty
	/// formation is invalid.
	/// </summary>
	public bool IsPlayerFormationValid()
	{
		bool valid = false;
		foreach(PlayerFormationCard card in playerFormationCards)
		{
			if(card.cardType!=CardType.None && card.cardType!=CardType.CreaturePart)
			{
				valid = true;
				break;
			}
		}
		return valid;
	}

    public float GetStackCardVisibility(int stackCardQuantity)
    {
        // Opacity runs from 0.3 with no cards to 1.0 at ten or more: five cards give 0.3+0.5*0.7 =
        // 0.65.
        return 0.3f+Mathf.Min(10,stackCardQuantity)/10f*0.7f;
    }

    public List<EventReward> GetEventRewardsByEventType(EventTypes targetEventType)
    {
		// Keeps the order of eventRewards, which GetTierNumber relies on when picking a tier.
		List<EventReward> rewards = new List<EventReward>();
		for(int i = 0; i < eventRewards.Length; i++)
		{
			if(targetEventType == eventRewards[i].eventType)
			{
				rewards.Add(eventRewards[i]);
			}
		}
		return rewards;
    }

	public EventReward GetEventReward(EventTypes targetEventType, int tierNumber)
	{
		Debug.Log(targetEventType.ToString()+","+tierNumber);

		// A tier of -1 has no reward.
		if(tierNumber == -1)
		{
			return null;
		}
		for(int i = 0; i < eventRewards.Length; i++)
		{
			if(targetEventType == eventRewards[i].eventType && tierNumber == eventRewards[i].tier)
			{
				return eventRewards[i];
			}
		}
		return null;
	}
    public void NewsMessageResult(bool _success, NewsMessage[] _newsMessages)
    {
        // A failed request shows nothing.
        if(_success)
        {
            Singleton<NewsScreenManager>.Instance.ShowNewsScreen(_success, _newsMessages);
        }

    }
    public void NewsMessageRequest()
    {
        currentNetworkController.RequestNewsMessages();
    }

	public int GetTierNumber(float _playersTierPercentage, int _eventRank, EventTypes _eventType)
	{
		// First place counts as the full 100 percent. The first reward whose threshold 100-percent
		// is at or below the player's share wins: percent 20 gives 80, and a share of 87.5 meets
		// it. No match gives tier 0.
		if(_eventRank == 1)
		{
			_playersTierPercentage = 100;
		}
		List<EventReward> rewardList = GetEventRewardsByEventType(_eventType);
		for(int i = 0; i < rewardList.Count; i++)
		{
			int tierPercentage = 100 - rewardList[i].percent;
			if(_playersTierPercentage >= tierPercentage)
				return rewardList[i].tier;
            
		}
		return 0;
	}

	public int GetKeyStealersCountByCreatureID(int creatureID)
	{		
		// With five pieces per creature, creature 2 owns piece IDs 10 to 14, and each one with a
		// recorded thief is counted.
		int startingPieceID = creatureID * SingletonPersistent<GameManager>.Instance.piecesPerCreature;
		int endingPieceID = (creatureID + 1) * SingletonPersistent<GameManager>.Instance.piecesPerCreature - 1;
		int keyStealersCount = 0;
		for (int i = startingPieceID; i <= endingPieceID; i++)
		{
			if(keyStealers.ContainsKey(i))
				keyStealersCount++;
		}
		return keyStealersCount;
	}
    public Card[] SortCardArray(Card[] cards, SortType sortType, SortOrder sortOrder = SortOrder.Descending)
    {
        Card[] sortedCards = cards;
        // Descending order multiplies each key by -1, so levels 3, 7 and 5 become keys -3, -7 and
        // -5 and sort as 7, 5, 3. None cards are dropped, and an unknown sort type returns the
        // input array unchanged.
        int order = 1;

        if (sortOrder == SortOrder.Descending)
        {
            order = -1;
            
        }
            else order = 1;
        
        // Ties on level fall back to the highest rarity first, whichever order is chosen.
        if (sortType == SortType.Level)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderBy(x => x.level * order).ThenByDescending(x => x.rarity).ToArray();

        //stackcards are on default or rarity order, as base, because there is no quantity here yet.
        else if (sortType == SortType.Rarity)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderBy(x => x.rarity*order).ThenBy(x=>x.level*order).ToArray();

        else if (sortType == SortType.Attack)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(x)+x.attackBonus)*order).ToArray();

        else if (sortType == SortType.Defense)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(x)+x.defenseBonus)*order).ToArray();
        else if (sortType == SortType.DeckCost)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderBy(x => x.deckCost*order).ThenByDescending(x=>x.rarity ).ToArray();
        //if its  short, we want to get the 'shortest' range first.
        else if (sortType == SortType.RangeShort)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderByDescending(x => (int)x.range*order).ThenByDescending(x=>x.rarity).ThenByDescending(x=>x.level).ToArray();
        //if its medium, we want to get the 'medium' range first(which is not the same as 'highest' range.)
        else if (sortType == SortType.RangeMedium)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (int)x.range*order).ThenByDescending(x=>x.rarity).ThenByDescending(x=>x.level).ToArray();
        else if (sortType == SortType.Faction)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (int)x.faction*order).ThenByDescending(x=>x.rarity).ThenByDescending(x=>x.level).ToArray();
        else if (sortType == SortType.Family)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderBy(x => (int)x.family*order).ThenByDescending(x=>x.rarity).ThenByDescending(x=>x.level).ToArray();
        //the first level of sorting is based on the cards themselves by typeofcard or alphabetical order
        else if(sortType == SortType.Card)
            sortedCards = cards.Where(x => x.cardType != CardType.None).OrderBy(x => x.cardName).ThenByDescending(x=>x.evolution).ThenByDescending(x=>x.level).ToArray();



        return sortedCards;
    }

    public void SortCardsInGrid(List<CardGridTransform> cardTransforms, SortType sortType, SortOrder sortOrder = SortOrder.Descending)
    {
        // Unlike SortCardArray, order here also applies to the tie-breakers, and the range and
        // faction keys ignore it.
        int order = -1;
        if(sortOrder == SortOrder.Ascending)
        {
            order = 1;
        }

        // Reassigns the local parameter, so the caller's list keeps its order. The result is
        // applied only through the sibling indexes below.
        if (sortType == SortType.Level)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderBy(x => x.myCard.level * order).ThenBy(x => x.myCard.rarity * order).ToList();
        }
        //stackcards are on default or rarity order, as base, because there is no quantity here yet.
        else if (sortType == SortType.Rarity)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderBy(x =>x.myCard.rarity*order).ThenBy(x =>x.myCard.level*order).ToList();
        }
        else if (sortType == SortType.Attack)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderBy(x => (SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(x.myCard)+x.myCard.attackBonus)*order).ToList();
        }
        else if (sortType == SortType.Defense)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderBy(x => (SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(x.myCard)+x.myCard.defenseBonus)*order).ToList();
        }
        else if (sortType == SortType.DeckCost)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderBy(x => x.myCard.deckCost*order).ThenBy(x=>x.myCard.rarity *order).ToList();
        }
        else if (sortType == SortType.RangeShort)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderBy(x => (int)x.myCard.range).ThenBy(x => x.myCard.rarity*order).ThenBy(x=>x.myCard.level*order).ToList();
        }
        else if (sortType == SortType.RangeMedium)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderByDescending(x => (int)x.myCard.range).ThenBy(x => x.myCard.rarity*order).ThenBy(x=>x.myCard.level*order).ToList();
        }
        else if (sortType == SortType.Faction)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderBy(x => (int)x.myCard.faction).ThenBy(x => x.myCard.rarity*order).ThenBy(x=>x.myCard.level*order).ToList();
        }
        else if (sortType == SortType.Family)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderBy(x => (int)x.myCard.family).ThenBy(x => x.myCard.rarity*order).ThenBy(x=>x.myCard.level*order).ToList();
        }
        //the first level of sorting is based on the cards themselves by typeofcard or alphabetical order
        else if(sortType == SortType.Card)
        {
            cardTransforms = cardTransforms.Where(x => x.myCard.cardType != CardType.None).OrderBy(x => x.myCard.cardName).ThenBy(x => x.myCard.evolution*order).ThenBy(x=>x.myCard.level*order).ToList();
        }
        // Sibling order follows the sorted order. Toggling each object off and on runs its
        // OnDisable and OnEnable again.
        for(int i = 0; i < cardTransforms.Count(); i++)
        {
            cardTransforms.ElementAt(i).myTransform.SetSiblingIndex(i);
            cardTransforms.ElementAt(i).myTransform.gameObject.SetActive(false);
            cardTransforms.ElementAt(i).myTransform.gameObject.SetActive(true);
        }
    }
    #endregion

	#region Debugging Functions
	/// <summary>
	/// Each debug method sends one server request and changes nothing locally.
	/// </summary>
	public void DebugGivePlayerAllCards()
	{
		currentNetworkController.DebugRequest(LobbyRequest.DebugGiveAllCards);
	}

	public void DebugRefillEnergy()
	{
		currentNetworkController.DebugRequest(LobbyRequest.DebugRefillEnergy);
	}

	public void DebugGive50KCoins()
	{
		currentNetworkController.DebugRequest(LobbyRequest.DebugGive50KCoins);
	}

	public void DebugGive100Gems()
	{
		currentNetworkController.DebugRequest(LobbyRequest.DebugGive100Gems);
	}

	public void DebugResetAccount()
	{
		currentNetworkController.DebugRequest(LobbyRequest.DebugResetAccount);
	}

	public void DebugCreateTestAccounts()
	{
		currentNetworkController.DebugRequest(LobbyRequest.DebugCreateTestAccounts);
	}

	public void DebugGive5CreatureKeys()
	{
		currentNetworkController.DebugRequest(LobbyRequest.DebugGive5CreatureKeys);
	}

	public void DebugCreateFakeScores()
	{
		currentNetworkController.DebugRequest(LobbyRequest.DebugCreateFakeScores);
	}
	#endregion

	#region Splash Screen Management
	public bool IsPlayerLoggedIn()
	{
		return currentNetworkController.isAuthenticated;
	}

	private IEnumerator LoadLevelAsync()
	{
		// Loads the tutorial scene and lets the splash screen track progress while the load runs.
		AsyncOperation async = Application.LoadLevelAsync(2);
		Singleton<SplashScreenUIManager>.Instance.UpdateWhileAsyncLevelLoad();
		yield return async;
		Debug.Log("Loading complete");
	}
	#endregion

    #region Achievements
    void ProcessAuthentication (bool success) 
    {
        if (success) 
        {
            Debug.Log ("Authenticated, checking achievements");

            // Request loaded achievements, and register a callback to process them
            Social.LoadAchievements (ProcessLoadedAchievements);
        }
        else 
                Debug.Log ("Failed to authenticate");
    }
    void ProcessLoadedAchievements (IAchievement[] achievements) 
    {
        if (achievements.Length == 0)
            Debug.Log ("Error: no achievements found");
        else
            Debug.Log ("Got " + achievements.Length + " achievements");

        // Reports a progress of 100 for this fixed identifier after every load, even when no
        // achievements were returned.
        string achievementTest = "Achievement01";
        double CurrentTest = 100.0f;

       Social.ReportProgress(achievementTest, CurrentTest, (bool result) => 
       {
            if (result)
               {
                   Debug.Log("Successfully reported achievement progress");
               }
            else
                {
                    Debug.Log("Failed to report achievement");
                    }       
        });

    }
    #endregion

	#region EveryPlay
	/// <summary>
	/// Writes the pref without calling PlayerPrefs.Save, so it is written when Unity next saves
	/// prefs. Start reads it on the next launch.
	/// </summary>
	public void ChangeEveryPlayRecordSetting(bool _toUse)
	{
		useEveryPlay = _toUse;
		PlayerPrefs.SetInt("useEveryPlay",(_toUse)? 1 : 0);
	}
	#endregion
	#region Push
	/// <summary>
	/// Updates the flag and the pref that ExitGameTasks and Start read. PlayerPrefs.Save is not
	/// called here.
	/// </summary>
	public void ChangePVPEnergyPushSetting(bool _toUse)
	{
		sendPushForPVPEnergy = _toUse;
		PlayerPrefs.SetInt("PushNotifyAboutPVPEnergy",(_toUse)? 1 : 0);
	}
	public void ChangeCreatureAwakePushSetting(bool _toUse)
	{
		sendPushForCreature = _toUse;
		PlayerPrefs.SetInt("PushNotifyAboutCreatureAwake",(_toUse)? 1 : 0);
	}
	#endregion
	#region Push
	/// <summary>
	/// Clears both flags that RequestOpenCardPack and OpenCardPackResult set during a pack opening.
	/// </summary>
	public void ResetEveryPlayPackOpeningVariables()
	{
		hasBoughtStandardShelfCardPack = false;
		isRecording4or5StarCardOpening = false;
	}
    #endregion

    #region Questing
    public bool DoesPlayerHaveCreature(int _id)
    {
        // Matches by catalog card ID, not deck position.
        foreach(Card c in currentCreatureDeck)
        {
            if(c.cardID == _id)
                return true;
        }
        return false;
    }
    #endregion
    public void UpdatePlayerCountryCode(string countryISOCode) {
        // The request goes out before the local value changes. PlayerCountryCodeChangeReceived
        // later replaces it with the isoCode from the countries table.
        currentNetworkController.SendPlayerCountryCode(countryISOCode);
        SingletonPersistent<GameManager>.Instance.playerStats.countryISOCode = countryISOCode;
    }

}
