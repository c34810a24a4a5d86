/// <summary>
/// Serializable player profile: progress, energy, coins, gems, tickets, PvP slots, creature pieces,
/// tutorial state, spending history, daily reward and event standings, ad views and achievement
/// reward flags.
/// </summary>
[System.Serializable]
public class Player
{
	public string playerName;
	public FactionType playerFaction;
	public int currentQuest = 0;
	public int currentAreaCardsKilled = 0;
	public int currentLevel = 0;
	public int currentExperience = 0;
	public int currentQuestEnergy = 0;
	/// <summary>
	/// PvP energy is a float, unlike the int quest energy, so it can hold fractional amounts.
	/// </summary>
	public float currentPvPEnergy = 0;
	public int currentCoins = 0;
	public int currentGems = 0;
	public int leaderCardID;
	public int[] currentTickets;
	public int[] pvpCreatureSlots;
    private System.Collections.Generic.List<int> _creaturePieces;
	public int maxQuestEnergy = 0;
	public bool tutorialComplete = false;
	public string playerDBKey;
	public int[] cardPacksOpened;
    public bool useFBProfileImage;
    public int lifetimeSpendValue = 0;
    public int lifetimePurchaseNumber = 0;
    public System.DateTime dateStarted;
    public System.DateTime lastLogin;
    public int dailyRewardCount = 0;
    public int dailyRewardCountInSet = 0;
    public bool dailyRewardOpenedToday = false;
    public System.DateTime dailyRewardLastOpened;
    public string customerServiceID;
    public int dailyEventScore;
    public int dailyEventRank;
    public int dailyEventTier;
    public int weeklyEventScore;
    public int weeklyEventRank;
    public int weeklyEventTier;
    public int adViews;
    /// <summary>
    /// Holds an int per achievement reward.
    /// </summary>
    public int[] achievementInGameRewardsGottenOrNot;
    public int extraEnergyRefills = 0;
    public string countryISOCode;

    /// <summary>
    /// Passes straight through to _creaturePieces, which has no default list and stays null until
    /// something assigns one.
    /// </summary>
    public System.Collections.Generic.List<int> creaturePieces {
        get { return _creaturePieces;  }
        set { _creaturePieces = value; }
    }
}
