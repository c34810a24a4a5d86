/*
 * Runs a card battle from a list of battle steps, held in currentServerBattleSteps. The steps come
 * through StartServerBattle, or from StartRandomizedBattle, which builds them on the client. While
 * the state is Processing, Update applies one step per frame to the two grids and to per-round
 * maps of attacks, kills and rewards, and queues visual entries. At each phase marker the state
 * drops to WaitingToStart and ProcessVisualization works through the queue. Each entry calls
 * ProcessVisualization again when it finishes, either directly or through a coroutine, Invoke or a
 * UI callback. When the queue is empty, stepping resumes, until the list ends with a round pause
 * or the end of the battle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class BattleManager : Singleton<BattleManager>
{
    /// <summary>
    /// Both grids are indexed [row, column] and sized from GameManager in Awake; step packets
    /// address cells by the same row and column, and a null cell means no card there.
    /// </summary>
    public BattleFormationCardItem[,] opponentBattleGrid;
    public BattleFormationCardItem[,] playerBattleGrid;
    /// <summary>
    /// Indexed [side, row, column], where side is a step's playerIndex (0 for the player); Move
    /// reads the world-space slot position from here when it animates a card.
    /// </summary>
    public Vector2[,,] gridSlotPositionCoordinates;
    /// <summary>
    /// Set false by StartBattle and true when the connection drops.
    /// </summary>
    public bool battleOver = false;
    /// <summary>
    /// When false, Move steps update only the grid arrays and the card's recorded position, with no
    /// visible motion.
    /// </summary>
    public bool showBattleAnimation = true;
    public BattleType currentBattleType = BattleType.QuestBattle;

    /// <summary>
    /// Quest being fought. Its QuestID is sent to the server, and its energy cost drives the
    /// progress bars and the energy check on resume.
    /// </summary>
    [HideInInspector]
    public Quest myCurrentQuest;

    /// <summary>
    /// The step list being walked. It is the same list object handed to StartServerBattle, so
    /// clearing it at the end of a battle also empties the caller's list.
    /// </summary>
    private List<BattleStepDetails> currentServerBattleSteps;
    /// <summary>
    /// Attacks of the current round merged per target, with distinct sources and summed damage.
    /// They are filled by Attack steps, played by ShowCardAttacks and cleared at the end of each
    /// round.
    /// </summary>
    private Dictionary<BattleFormationCardItem, BattleAttackInfo> attacksByTarget = new Dictionary<BattleFormationCardItem, BattleAttackInfo>();
    /// <summary>
    /// Maps each target killed this round to its killer. ShowCardAttack checks it to treat an
    /// attack as lethal even when the summed damage is below the target's health.
    /// </summary>
    private Dictionary<BattleFormationCardItem, BattleFormationCardItem> killsByTarget = new Dictionary<BattleFormationCardItem, BattleFormationCardItem>();
    /// <summary>
    /// Quest coin amounts without a reward id, kept in arrival order; ShowCardAttack takes one from
    /// the front for each enemy card it kills.
    /// </summary>
    private List<int> bufferedCoinRewards = new List<int>();

    /// <summary>
    /// Index of the next step to apply. StartServerBattle does not reset it, so resuming with the
    /// same list continues where stepping stopped.
    /// </summary>
    private int currentServerBattleStep = 0;
    /// <summary>
    /// Update applies steps only while this is Processing. Every phase marker, pause and disconnect
    /// sets it back to WaitingToStart.
    /// </summary>
    private ServerBattleStateType currentServerBattleState = ServerBattleStateType.WaitingToStart;
    /// <summary>
    /// Read and cleared once in StartBattle to reset the map camera rail for the quest.
    /// </summary>
    private bool continueToNextBattle;
    /// <summary>
    /// Player kills in the current round. Set to zero by SetupQuestBattle, StartBattle and every
    /// PauseBattle call; it scales the stamina bar change and gates the quest reward and map
    /// entries.
    /// </summary>
    private int currentRoundCardsKilled = 0;
    /// <summary>
    /// Player kills across the quest area. It carries over from playerStats when the same quest is
    /// set up again, and feeds map path progress and the reward box.
    /// </summary>
    private int _currentAreaCardsKilled;
    /// <summary>
    /// Rewards waiting for a Rewards visualization; it shows them all and then empties the list.
    /// </summary>
    private List<BattleRewards> bufferedBattleRewards;

    /// <summary>
    /// Piece fought for in a creature duel; it is sent in place of the quest id and added to the
    /// player's pieces on a win. The default of -1 means none is set.
    /// </summary>
    [HideInInspector]
    public int currentPVPCreaturePiece = -1;

    /// <summary>
    /// Counts of living, countable cards on each side, refreshed only by UpdateCardCount, so they
    /// can lag behind kills that happened since the last refresh.
    /// </summary>
    public int playerCardCount { get; private set; }
    public int opponentCardCount { get; private set; }

    public int currentAreaCardsKilled
    {
        get { return _currentAreaCardsKilled; }
        set { _currentAreaCardsKilled = value; }
    }

    // variables used primarily by the visualization system
    private List<BattleVisualizationStruct> visualizationBuffer;
    /// <summary>
    /// Start-of-battle buff and hex casts and hits, kept apart from visualizationBuffer so
    /// AnimateStartAbilities can play them grouped by kind once the StartAbilities entry is
    /// reached.
    /// </summary>
    private List<BattleStartAbilityStruct> startAbilityBuffer;
    /// <summary>
    /// When true, ShowCardAttack skips the projectile, tilt and timing for attacks that do not
    /// kill.
    /// </summary>
    private bool quickBattleMode = false;
    /// <summary>
    /// True from StartBattle until FadeOutRangeBoxes runs, so the HideRangeBoxes entry is queued at
    /// most once per battle.
    /// </summary>
    private bool rangeBoxesVisible;
    /// <summary>
    /// True after each StartServerBattle call. The first CardAttack visualization clears it and
    /// starts the battle music for PVP battles.
    /// </summary>
    private bool atInitialAbilitiesPhase;

    public delegate void HealthBarUpdater(bool updateHealthBar);
    public static event HealthBarUpdater onUpdateHealthBars;

    /// <summary>
    /// Grids are allocated here, once, from GameManager's formation size, so everything that
    /// indexes them assumes those dimensions stay fixed for the manager's lifetime.
    /// </summary>
    void Awake()
    {
        playerBattleGrid = new BattleFormationCardItem[SingletonPersistent<GameManager>.Instance.formationRows, SingletonPersistent<GameManager>.Instance.formationColumns];
        opponentBattleGrid = new BattleFormationCardItem[SingletonPersistent<GameManager>.Instance.formationRows, SingletonPersistent<GameManager>.Instance.formationColumns];
        gridSlotPositionCoordinates = new Vector2[2, SingletonPersistent<GameManager>.Instance.formationRows, SingletonPersistent<GameManager>.Instance.formationColumns];
        visualizationBuffer = new List<BattleVisualizationStruct>();
        startAbilityBuffer = new List<BattleStartAbilityStruct>();
        bufferedBattleRewards = new List<BattleRewards>();
    }

    /// <summary>
    /// The subscription is paired with the removal in OnDisable, so a disabled manager no longer
    /// receives connection changes.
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
    /// On disconnect, drops all progress: the step list, index, per-round maps, buffered rewards
    /// and both visual queues. It marks the battle over, so a later battle must start again through
    /// StartBattle.
    /// </summary>
    void ConnectionStatusChanged(bool isConnected)
    {
        if (!isConnected)
        {
            currentServerBattleState = ServerBattleStateType.WaitingToStart;
            currentServerBattleStep = 0;
            if (currentServerBattleSteps != null)
            {
                currentServerBattleSteps.Clear();
            }
            battleOver = true;
            attacksByTarget.Clear();
            killsByTarget.Clear();
            bufferedCoinRewards.Clear();
            bufferedBattleRewards.Clear();
            ClearVisualizationBuffer();
        }
    }

    /// <summary>
    /// Advances at most one step per frame, and only for server battles that are Processing. It
    /// waits while the 3D UI reports cards still appearing, so steps never run ahead of the card
    /// entrance.
    /// </summary>
    void Update()
    {
        if (SingletonPersistent<GameManager>.Instance.serverBattle)
        {
            if (currentServerBattleState != ServerBattleStateType.WaitingToStart)
            {
                if (currentServerBattleState == ServerBattleStateType.Processing)
                {
                    if(!Singleton<Battle3DUIManager>.Instance.CardsAppearing)
                    {
                        ProcessServerBattleSteps();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Halts stepping without the pause UI or tutorial event that PauseBattle raises. Stepping
    /// resumes only when something sets the state back to Processing, for example an empty
    /// visualization queue or StartServerBattle.
    /// </summary>
    public void TutorialForceBattlePause()
    {
        currentServerBattleState = ServerBattleStateType.WaitingToStart;
    }

    /// <summary>
    /// Switches to quest mode and prepares both battle UIs. The area kill count resumes from
    /// playerStats only when this quest is the player's current quest; any other quest starts from
    /// zero.
    /// </summary>
    public void SetupQuestBattle(Quest quest)
    {
        currentBattleType = BattleType.QuestBattle;
        myCurrentQuest = quest;
        
        if (quest.QuestID == SingletonPersistent<GameManager>.Instance.playerStats.currentQuest)
        {
            currentAreaCardsKilled = SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled;
        }
        else
        {
            currentAreaCardsKilled = 0;
        }

        currentRoundCardsKilled = 0;

        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Quest);
        Singleton<BattleUIManager>.Instance.PrepareBattle();
        Singleton<Battle3DUIManager>.Instance.PrepareBattle();
    }

    /// <summary>
    /// Resets the per-battle state and sends the start request. It does not enter Processing
    /// itself; stepping begins only when StartServerBattle receives a step list. For battle types
    /// other than quest and creature duels, the id sent stays 0.
    /// </summary>
    public void StartBattle()
    {
        int questID = 0;
        if (currentBattleType == BattleType.QuestBattle)
        {
            Debug.Log("" + myCurrentQuest.QuestID + " CURRENT QUEST");
            questID = myCurrentQuest.QuestID;

            if (continueToNextBattle)
            {
                continueToNextBattle = false;
                Singleton<MapManager>.Instance.SetCameraRailPosition(myCurrentQuest.QuestID, 0);
            }
        }
        else if (currentBattleType == BattleType.PVPCreatureBattle)
        {
            // A key duel sends the piece fought for in the quest id's place.
            questID = currentPVPCreaturePiece;
        }

        // variables used by the visualization system
        currentServerBattleStep = 0;
        // Everything cleared here is per battle. Leaving old attacks or rewards in place would
        // replay them in the first round of the new battle.
        currentRoundCardsKilled = 0;
        battleOver = false;
        attacksByTarget.Clear();
        killsByTarget.Clear();
        bufferedCoinRewards.Clear();
        bufferedBattleRewards.Clear();
        rangeBoxesVisible = true;
        // The XP target comes from the playerLevels entry indexed by the current level, so the HUD
        // shows progress toward the next level.
        Singleton<HUDUIManager>.Instance.SetEnergyAndXPValues(SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy,
            SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy, SingletonPersistent<GameManager>.Instance.playerStats.currentExperience,
            SingletonPersistent<GameManager>.Instance.playerLevels[SingletonPersistent<GameManager>.Instance.playerStats.currentLevel].xpToNextLevel);

        SingletonPersistent<GameManager>.Instance.RequestStartBattle(currentBattleType, questID);
    }

    /// <summary>
    /// Applies the first step at once rather than waiting a frame. atInitialAbilitiesPhase is set
    /// only after that first step, so a visualization triggered by it still sees the previous
    /// value.
    /// </summary>
    public void StartServerBattle(List<BattleStepDetails> battleSteps)
    {
        currentServerBattleState = ServerBattleStateType.Processing;
        currentServerBattleSteps = battleSteps;
        ClearVisualizationBuffer();
        ProcessServerBattleSteps();
        atInitialAbilitiesPhase = true;
    }

    public void ClearVisualizationBuffer()
    {
        visualizationBuffer.Clear();
        startAbilityBuffer.Clear();
    }

    // used by the visualization system to detect when a battle is over
    public void UpdateCardCount()
    {
        // FindObjectsOfType scans every active BattleFormationCardItem in the scene, not just the
        // grids. Cards with no health, type None or CreaturePart are not counted.
        playerCardCount = 0;
        opponentCardCount = 0;

        var battleCards = FindObjectsOfType<BattleFormationCardItem>();
        for (int i = 0; i < battleCards.Length; ++i)
        {
            if (battleCards[i].CurrentHealth > 0 && battleCards[i].myCard.cardType != CardType.None && battleCards[i].myCard.cardType != CardType.CreaturePart)
            {
                if (battleCards[i].IsPlayerTeam)
                {
                    playerCardCount += 1;
                }
                else
                {
                    opponentCardCount += 1;
                }
            }
        }
    }

    public void ProcessServerBattleSteps()
    {
        // Quest battles take the quick flag from GameManager. Other battles go quick when more
        // cards are alive than the threshold; for example, with a threshold of 20, 12 player and
        // 10 opponent cards give 22 and quick mode.
        if (currentBattleType == BattleType.QuestBattle)
        {
            quickBattleMode = SingletonPersistent<GameManager>.Instance.quickBattleModeQuest;
        }
        else
        {
            UpdateCardCount();
            quickBattleMode = (playerCardCount + opponentCardCount) > SingletonPersistent<GameManager>.Instance.quickBattleModePvpThreshold;
        }

        // An empty list drops to the error branch at the bottom, which leaves the battle for the
        // home screen.
        if (currentServerBattleSteps.Count > 0)
        {
            if (currentServerBattleStep < currentServerBattleSteps.Count)
            {
                BattleFormationCardItem currentCard;
                BattleFormationCardItem[,] currentBattleGrid;
                BattleFormationCardItem[,] otherBattleGrid;

                BattleStepDetails currentPacket = currentServerBattleSteps[currentServerBattleStep];

                // playerIndex 0 means the acting card is on the player's grid, and the opposing
                // grid is then the opponent's; any other value swaps the two.
                if (currentPacket.playerIndex == 0)
                {
                    currentCard = playerBattleGrid[currentPacket.row, currentPacket.column];
                    currentBattleGrid = playerBattleGrid;
                    otherBattleGrid = opponentBattleGrid;
                }
                else
                {
                    currentCard = opponentBattleGrid[currentPacket.row, currentPacket.column];
                    currentBattleGrid = opponentBattleGrid;
                    otherBattleGrid = playerBattleGrid;
                }

                switch (currentPacket.action)
                {
                    case BattleAction.FireAbility:
                        if (currentCard != null)
                        {
                            // A cast is paired with its hit only when the very next step is a
                            // ReceiveAbility. Otherwise start abilities are buffered with a null
                            // ability, and other abilities show the no-target cast.
                            var ability = SingletonPersistent<GameManager>.Instance.availableAbilities[currentPacket.ability];
                            var abilityType = ability.abilityType;
                            bool hitWillHappen = currentServerBattleSteps[currentServerBattleStep + 1].action == BattleAction.ReceiveAbility;
                            
                            switch (abilityType)
                            {
                                case AbilityType.StartBuff:
                                case AbilityType.StartBuffMagic:
                                case AbilityType.StartBuffProtection:
                                    startAbilityBuffer.Add(new BattleStartAbilityStruct(BattleStartAbilityStep.BuffCast, currentCard, hitWillHappen ? ability : null));
                                    break;
                                case AbilityType.StartHex:
                                case AbilityType.StartHexMagic:
                                case AbilityType.StartHexProtection:
                                    // Hexes are split by caster side so AnimateStartAbilities can
                                    // play the player's hexes and the enemy's hexes as separate
                                    // passes.
                                    var step = currentPacket.playerIndex == 0 ? BattleStartAbilityStep.HexCastPlayer : BattleStartAbilityStep.HexCastEnemy;
                                    startAbilityBuffer.Add(new BattleStartAbilityStruct(step, currentCard, hitWillHappen ? ability : null));
                                    break;
                                default:
                                    visualizationBuffer.Add(new BattleVisualizationStruct(hitWillHappen ? BattleVisualization.AbilityCast : BattleVisualization.AbilityCastNoTargets, currentPacket.ability, currentCard));
                                    break;
                            }
                        }
                        else
                        {
                            Debug.LogError("Ability Step error, current card is null on step " + currentServerBattleStep);
                        }
                        break;
                    case BattleAction.ReceiveAbility:
                        {
                            var ability = SingletonPersistent<GameManager>.Instance.availableAbilities[currentPacket.ability];
                            var abilityType = ability.abilityType;
                            BattleFormationCardItem targetCard;

                            // The target grid depends on the ability: damage and hexes land on the
                            // opposing grid, heals and buffs on the caster's own grid, and other
                            // types get no target.
                            switch (abilityType)
                            {
                                case AbilityType.Damage:
                                case AbilityType.StartHex:
                                case AbilityType.BattleHex:
                                case AbilityType.StartHexMagic:
                                case AbilityType.StartHexProtection:
                                case AbilityType.BattleHexMagic:
                                case AbilityType.BattleHexProtection:
                                    targetCard = otherBattleGrid[currentPacket.targetRow, currentPacket.targetColumn];
                                    break;
                                case AbilityType.Heal:
                                    targetCard = currentBattleGrid[currentPacket.targetRow, currentPacket.targetColumn];
                                    break;
                                case AbilityType.StartBuff:
                                case AbilityType.BattleBuff:
                                case AbilityType.StartBuffMagic:
                                case AbilityType.StartBuffProtection:
                                case AbilityType.BattleBuffMagic:
                                case AbilityType.BattleBuffProtection:
                                    targetCard = currentBattleGrid[currentPacket.targetRow, currentPacket.targetColumn];
                                    break;
                                case AbilityType.BattleRandomHit:
                                    targetCard = otherBattleGrid[currentPacket.targetRow, currentPacket.targetColumn];
                                    // Random hits apply their damage now, capped at the target's
                                    // health. For example, health 30 with healthChange -50 counts
                                    // as a kill and deals 30, leaving 0 rather than a negative
                                    // value.
                                    bool abilityKills = targetCard.CurrentHealth <= Mathf.Abs(currentPacket.healthChange);
                                    targetCard.ReceiveDamage(!abilityKills ? Mathf.Abs(currentPacket.healthChange) : targetCard.CurrentHealth);
                                    targetCard.UpdateHealthBar(true);
                                    break;
                                default:
                                    targetCard = null;
                                    break;
                            }
                            
                            switch (abilityType)
                            {
                                case AbilityType.StartBuff:
                                case AbilityType.StartBuffMagic:
                                case AbilityType.StartBuffProtection:
                                    startAbilityBuffer.Add(new BattleStartAbilityStruct(BattleStartAbilityStep.BuffHit, targetCard, ability));
                                    break;
                                case AbilityType.StartHex:
                                case AbilityType.StartHexMagic:
                                case AbilityType.StartHexProtection:
                                    // The hit side is the reverse of the caster side: a player hex
                                    // hits the enemy, which pairs HexCastPlayer with HexHitEnemy.
                                    var step = currentPacket.playerIndex == 0 ? BattleStartAbilityStep.HexHitEnemy : BattleStartAbilityStep.HexHitPlayer;
                                    startAbilityBuffer.Add(new BattleStartAbilityStruct(step, targetCard, ability));
                                    break;
                                default:
                                    visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.AbilityReceive, currentPacket.ability, targetCard));
                                    break;
                            }
                        }
                        break;
                    case BattleAction.EndOfAbilities:
                        // Abilities phase over. Stepping stops and the queued casts and hits play;
                        // the queue's end resumes stepping.
                        currentServerBattleState = ServerBattleStateType.WaitingToStart;
                        ProcessVisualization();
                        break;
                    case BattleAction.Attack:
                        {
                            // Several Attack steps on one target merge into one entry. For
                            // example, hits of -4 and -6 from two cards give damage 10 with both
                            // cards as sources, and a card hitting twice is listed once.
                            var targetCard = otherBattleGrid[currentPacket.targetRow, currentPacket.targetColumn];
                            if (targetCard != null)
                            {
                                BattleAttackInfo attackInfo;
                                if (!attacksByTarget.TryGetValue(targetCard, out attackInfo))
                                {
                                    attackInfo = new BattleAttackInfo(targetCard);
                                }
                                if (!attackInfo.sources.Contains(currentCard))
                                {
                                    attackInfo.sources.Add(currentCard);
                                }
                                attackInfo.damage += Mathf.Abs(currentPacket.healthChange);
                                attacksByTarget[targetCard] = attackInfo;
                            }
                            else
                            {
                                Debug.LogError("Attack Step error, target card is null on step " + currentServerBattleStep);
                            }
                        }
                        break;
                    case BattleAction.Kill:
                        {
                            var targetCard = otherBattleGrid[currentPacket.targetRow, currentPacket.targetColumn];
                            if (targetCard != null && currentCard != null)
                            {
                                // Only player kills advance the round and area counts that drive
                                // quest progress and rewards.
                                if (currentPacket.playerIndex == 0) // player kills
                                {
                                    currentRoundCardsKilled++;
                                    currentAreaCardsKilled += 1;
                                }

                                // A later kill of the same target overwrites the earlier killer.
                                killsByTarget[targetCard] = currentCard;
                            }
                            else
                            {
                                Debug.LogError("Kill Step error, target card is null on step " + currentServerBattleStep);
                            }
                        }
                        break;
                    case BattleAction.EndOfAttacks:
                        // CardAttack goes first so kills are shown before the progress bars and
                        // map path react to them.
                        visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.CardAttack));
                        currentServerBattleState = ServerBattleStateType.WaitingToStart;

                        // this probably happens at the same time as the card fade away time
                        if (currentBattleType == BattleType.QuestBattle && currentRoundCardsKilled > 0)
                        {
                            visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.ProgressBarsIncrement));
                            visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.MapPathProgress));
                            visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.MapPathCameraMove));
                        }

                        if(currentBattleType == BattleType.PVPCreatureBattle)
                        {
                            visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.MoveCreatureBackground));
                        }
                        
                        ProcessVisualization();
                        break;
                    case BattleAction.Move:
                        if (currentCard != null)
                        {
                            if (showBattleAnimation)
                            {
                                // The visible move is optional, but the grid arrays always move.
                                // Later steps look cards up by their new cell.
                                currentCard.MoveCard(gridSlotPositionCoordinates[currentPacket.playerIndex, currentPacket.targetRow, currentPacket.targetColumn]);
                            }
                            currentCard.ChangeGridPosition(currentPacket.targetRow, currentPacket.targetColumn);
                            currentBattleGrid[currentPacket.targetRow, currentPacket.targetColumn] = currentCard;
                            // Source is cleared after the target is written, so the card sits only
                            // in its new cell.
                            currentBattleGrid[currentPacket.row, currentPacket.column] = null;
                        }
                        else
                        {
                            Debug.LogError("Move Step error, target card is null on step " + currentServerBattleStep);
                        }
                        break;
                    case BattleAction.EndOfMoves:
                        currentServerBattleState = ServerBattleStateType.WaitingToStart;
                        // FormationUpdate waits cardMoveTime before continuing, so the entries
                        // after it start once cards have settled.
                        visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.FormationUpdate));

                        if (startAbilityBuffer.Count > 0)
                        {
                            visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.StartAbilities));
                        }
                        
                        if(rangeBoxesVisible)
                        {
                            visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.HideRangeBoxes));
                        }
                        if(currentBattleType == BattleType.QuestBattle && currentRoundCardsKilled > 0)
                        {
                            visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.Rewards));
                        }
                        // Level ups are skipped when EndOfMoves is the list's first step;
                        // otherwise the flag is consumed here, so the same level up is not shown
                        // twice.
                        if (currentBattleType == BattleType.QuestBattle && currentServerBattleStep != 0 && SingletonPersistent<GameManager>.Instance.playerLeveledUpThisBattle)
                        {
                            SingletonPersistent<GameManager>.Instance.playerLeveledUpThisBattle = false;
                            visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.LevelUp));
                        }
                        ProcessVisualization();
                        break;
                    // Nothing to do per step; a list ending in EndRound is handled once the index
                    // passes the end.
                    case BattleAction.EndRound:
                        break;
                    case BattleAction.EndBattle:
                        currentServerBattleState = ServerBattleStateType.WaitingToStart;

                        if (currentBattleType == BattleType.QuestBattle)
                        {
                            // Quest rewards are shown at battle end only when the player won
                            // (playerIndex 0) and something is buffered.
                            if(currentPacket.playerIndex == 0 && bufferedBattleRewards.Count > 0)
                            {
                                visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.Rewards));
                            }
                            
                            if (SingletonPersistent<GameManager>.Instance.playerLeveledUpThisBattle)
                            {
                                SingletonPersistent<GameManager>.Instance.playerLeveledUpThisBattle = false;
                                visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.LevelUp));
                            }
                        }
                        else
                        {
                            // Non-quest battles recount the cards and play a win animation only
                            // when no opponent card is left.
                            UpdateCardCount();
                            if(opponentCardCount == 0)
                            {
                                if(currentBattleType == BattleType.PVPCreatureBattle)
                                {
                                    visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.CreatureBattleWin));
                                }
                                else if(currentBattleType == BattleType.PVPEventBattle)
                                {
                                    visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.EventBattleWin));
                                }
                            }
                        }

                        ProcessVisualization();
                        break;
                    // A server-requested pause stops stepping and shows the pause UI; resuming
                    // goes through PauseBattle(false).
                    case BattleAction.Pause:
                        currentServerBattleState = ServerBattleStateType.WaitingToStart;
                        PauseBattle(true);
                        break;
                    case BattleAction.Reward:
                        // Creature pieces and stack cards show the map reward box for any side.
                        // Coins count only for the player in quests, and tickets and gems are
                        // buffered for any side.
                        if (currentPacket.reward == RewardType.NewCreaturePiece || currentPacket.reward == RewardType.NewStackCard)
                        {
                            Singleton<MapManager>.Instance.ShowRewardBox(myCurrentQuest.QuestID, currentAreaCardsKilled, true);

                            if (currentPacket.reward == RewardType.NewCreaturePiece)
                            {
                                bufferedBattleRewards.Add(new BattleRewards(0, 0, 0, 0, 0, currentPacket.rewardID, -1, -1, -1));
                            }
                            else if (currentPacket.reward == RewardType.NewStackCard)
                            {
                                bufferedBattleRewards.Add(new BattleRewards(0, 0, 0, currentPacket.rewardID, 1, -1, -1, -1, -1));
                            }
                        }
                        else if (currentPacket.playerIndex == 0 && currentPacket.reward == RewardType.Coins)
                        {
                            if (currentBattleType == BattleType.QuestBattle)
                            {
                                // Coins with a reward id are shown on the reward screen. Coins
                                // without one are paid out per enemy kill during ShowCardAttack.
                                if (currentPacket.rewardID != -1)
                                {
                                    bufferedBattleRewards.Add(new BattleRewards(0, currentPacket.rewardAmount, 0, 0, 0, 0, 0, currentPacket.rewardID, -1));
                                }
                                else
                                {
                                    bufferedCoinRewards.Add(currentPacket.rewardAmount);
                                }
                            }
                        }
                        else if (currentPacket.reward == RewardType.Ticket)
                        {
                            bufferedBattleRewards.Add(new BattleRewards(0, 0, 0, 0, 0, 0, 0, -1, currentPacket.rewardID));
                        }
                        else if (currentPacket.reward == RewardType.Gems)
                        {
                            bufferedBattleRewards.Add(new BattleRewards(0, 0, currentPacket.rewardAmount, 0, 0, 0, 0, currentPacket.rewardID, -1));
                        }
                        break;
                }

                // Advances after every handled step, including ones that only logged an error, so
                // a bad step never stalls the list.
                currentServerBattleStep++;
            }
            else
            {
                // Past the last step: stop stepping and drop round data, then act on how the list
                // ended.
                currentServerBattleState = ServerBattleStateType.WaitingToStart;

                attacksByTarget.Clear();
                killsByTarget.Clear();
                bufferedCoinRewards.Clear();

                var lastAction = currentServerBattleSteps[currentServerBattleSteps.Count - 1];
                if (lastAction.action == BattleAction.EndRound)
                {
                    PauseBattle(true);
                }

                lastAction = currentServerBattleSteps[currentServerBattleSteps.Count - 1];
                if (lastAction.action == BattleAction.EndBattle)
                {
                    var playerWin = false;
                    var endBattlePacket = currentServerBattleSteps[currentServerBattleSteps.Count - 1];
                    // The EndBattle packet's playerIndex names the winner, with 0 meaning the
                    // player.
                    if (endBattlePacket.playerIndex == 0)
                    {
                        playerWin = true;
                    }

                    if (currentBattleType == BattleType.PVPCreatureBattle)
                    {
                        if (playerWin)
                        {
                            // The piece is added to playerStats here, on the client, at the moment
                            // the duel is won.
                            SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces.Add(currentPVPCreaturePiece);
                        }
                    }
                    Singleton<BattleUIManager>.Instance.EndBattle(playerWin);
                }

                Singleton<HUDUIManager>.Instance.SetEnergyAndXPValues(SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy,
                    SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy, SingletonPersistent<GameManager>.Instance.playerStats.currentExperience,
                    SingletonPersistent<GameManager>.Instance.playerLevels[SingletonPersistent<GameManager>.Instance.playerStats.currentLevel].xpToNextLevel);
                
                // Resets to an empty list at index 0, so a later PauseBattle(false) asks the
                // server to continue instead of replaying.
                currentServerBattleStep = 0;
                currentServerBattleSteps.Clear();
            }
        }
        else
        {
            // An empty step list leaves the battle: it shows a message, hides the battle UI and
            // returns to the home screen and map.
            Debug.LogError("No battle steps!");
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoBattleSteps");
            currentServerBattleState = ServerBattleStateType.WaitingToStart;
            Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.Hidden);
            Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(true);
            Singleton<MapManager>.Instance.MoveToMapView();
        }
    }

    /// <summary>
    /// Plays the oldest queued entry, first in first out. Each case either calls this method again
    /// itself or hands it on as a coroutine end, Invoke or callback, so entries play one after
    /// another. An empty queue resumes stepping if steps remain.
    /// </summary>
    void ProcessVisualization()
    {
        if (visualizationBuffer.Count > 0)
        {
            var currentBattleVisualization = visualizationBuffer[0];
            visualizationBuffer.RemoveAt(0);

            switch (currentBattleVisualization.battleVisualization)
            {
                case BattleVisualization.CardAttack:
                    // Music starts on the first attack after a StartServerBattle call, and only
                    // for the two PVP battle types.
                    if(atInitialAbilitiesPhase)
                    {
                        atInitialAbilitiesPhase = false;
                        
                        if(currentBattleType == BattleType.PVPCreatureBattle || currentBattleType == BattleType.PVPEventBattle)
                        {
                            SingletonPersistent<AudioManager>.Instance.BeginBattleMusic();
                        }
                    }
                    StartCoroutine(ShowCardAttacks());
                    break;
                case BattleVisualization.FormationUpdate:
                    // Waits out the card move by re-entering through Invoke by method name, so the
                    // method name must not be renamed without updating this string.
                    Invoke("ProcessVisualization", SingletonPersistent<GameManager>.Instance.cardMoveTime);
                    break;
                case BattleVisualization.MapPathProgress:
                    // MapPathProgressFinished is the callback that continues the queue when the
                    // path animation ends.
                    Singleton<MapManager>.Instance.AnimateQuestPathProgress(myCurrentQuest.QuestID, currentAreaCardsKilled, true, MapPathProgressFinished);
                    break;
                case BattleVisualization.MapPathComplete:
                    // Fills the path to the quest's full area card total rather than the current
                    // kill count.
                    var fillAmount = (float)SingletonPersistent<GameManager>.Instance.quests[myCurrentQuest.QuestID].QuestAreaCardTotal;
                    Singleton<MapManager>.Instance.AnimateQuestPathProgress(myCurrentQuest.QuestID, fillAmount, true, MapPathProgressFinished);
                    break;
                case BattleVisualization.MapPathCameraMove:
                    // Moves the camera at once and continues in the same call, without waiting for
                    // a callback.
                    Singleton<MapManager>.Instance.SetCameraRailPosition(myCurrentQuest.QuestID, currentAreaCardsKilled);
                    ProcessVisualization();
                    break;
                case BattleVisualization.ProgressBarsIncrement:
                    // Stamina change is the quest's energy cost times this round's player kills;
                    // for example, cost 5 and 3 kills give 15.
                    var staminaChange = myCurrentQuest.QuestEnergyCost * currentRoundCardsKilled;
                    Singleton<HUDUIManager>.Instance.UpdateCircularBars(staminaChange, staminaChange, true);
                    ProcessVisualization();
                    break;
                case BattleVisualization.BattleResults:
                    break;
                case BattleVisualization.Rewards:
                    if (bufferedBattleRewards.Count > 0)
                    {
                        // decided that levels can get batted in with other rewards shown
                        var levelsIncluded = false;
                        // Looks ahead in the queue; a pending LevelUp means the reward screens
                        // must hold the queue until they are dismissed.
                        foreach (var vis in visualizationBuffer)
                        {
                            if (vis.battleVisualization == BattleVisualization.LevelUp)
                            {
                                levelsIncluded = true;
                                break;
                            }
                        }

                        if (levelsIncluded)
                        {
                            Debug.Log("vis includes level up and reward");

                            var rewardsLeft = bufferedBattleRewards.Count;
                            foreach (var reward in bufferedBattleRewards)
                            {
                                // Only the last reward, dismissed last, carries the visualization
                                // on, so ProcessVisualization is called once.
                                Singleton<RewardScreenUIManager>.Instance.ShowRewards(reward, --rewardsLeft == 0 ? (System.Action)ProcessVisualization : null);
                            }
                        }
                        else
                        {
                            // With no level up pending, rewards are shown without callbacks and
                            // the queue continues straight away below.
                            foreach (var reward in bufferedBattleRewards)
                            {
                                Singleton<RewardScreenUIManager>.Instance.ShowRewards(reward);
                            }
                        }
                        bufferedBattleRewards.Clear();

                        if (!levelsIncluded)
                        {
                            ProcessVisualization();
                        }
                    }
                    else
                    {
                        ProcessVisualization();
                    }
                    break;
                case BattleVisualization.LevelUp:
                    Singleton<HUDUIManager>.Instance.SetPlayerLevelText();

                    // The level up screen gets ProcessVisualization as its callback, so the queue
                    // continues when the screen is closed.
                    Singleton<LevelUpUIManager>.Instance.ShowLevelUpScreen(true, ProcessVisualization);
                    break;
                case BattleVisualization.AbilityCastNoTargets:
                    StartCoroutine(ShowAbilityCasterFeedback(currentBattleVisualization));
                    break;
                case BattleVisualization.AbilityCast:
                    StartCoroutine(ShowAbilityCasterFeedback(currentBattleVisualization));
                    break;
                case BattleVisualization.AbilityReceive:
                    {
                        var ability = SingletonPersistent<GameManager>.Instance.availableAbilities[currentBattleVisualization.myAbility];
                        // Position is read before any effect runs, for the floating text below.
                        var position = currentBattleVisualization.cardToShowAbility.transform.position;

                        Singleton<EffectManager>.Instance.ShowAbilityHitEffect(currentBattleVisualization.cardToShowAbility, ability);

                        switch (ability.abilityType)
                        {
                            case AbilityType.Damage:
                                break;
                            case AbilityType.Heal:
                                // Healing is applied here during playback, using the ability's
                                // effect percentage. Damage abilities change nothing at this
                                // point.
                                currentBattleVisualization.cardToShowAbility.ReceiveHealing(ability.abilityEffectPercentage);
                                break;
                            case AbilityType.StartHex:
                            case AbilityType.BattleHex:
                            case AbilityType.StartHexMagic:
                            case AbilityType.StartHexProtection:
                            case AbilityType.BattleHexMagic:
                            case AbilityType.BattleHexProtection:
                                Singleton<EffectManager>.Instance.SpawnAbilityEffectText(position, ability);
                                currentBattleVisualization.cardToShowAbility.FlashFactionColor(1.0f, 2.0f);
                                break;
                            case AbilityType.StartBuff:
                            case AbilityType.StartBuffMagic:
                            case AbilityType.StartBuffProtection:
                                Singleton<EffectManager>.Instance.SpawnAbilityEffectText(position, ability);
                                currentBattleVisualization.cardToShowAbility.FlashFactionColor(1.0f, 2.0f);
                                break;
                            case AbilityType.BattleBuff:
                            case AbilityType.BattleBuffMagic:
                            case AbilityType.BattleBuffProtection:
                                break;
                            case AbilityType.BattleRandomHit:
                                Singleton<EffectManager>.Instance.SpawnAbilityEffectText(position, ability);
                                break;
                        }

                        // this is to avoid a battle summary not being ready for the next visualization
                        if(visualizationBuffer.Count == 0)
                        {
                            if(ability.abilityType == AbilityType.Heal || 
                                ability.abilityType == AbilityType.BattleBuffMagic || ability.abilityType == AbilityType.BattleBuffProtection ||
                                ability.abilityType == AbilityType.BattleRandomHit
                                )
                            {
                                StartCoroutine(DelayToNextVisualization(0.15f));
                            }
                            else 
                            {
                                StartCoroutine(DelayToNextVisualization());
                            }
                        }
                        else
                        {
                            ProcessVisualization();
                        }
                    }
                    break;
                case BattleVisualization.StartAbilities:
                    StartCoroutine(AnimateStartAbilities());
                    break;
                case BattleVisualization.HideRangeBoxes:
                    StartCoroutine(FadeOutRangeBoxes());
                    break;
                case BattleVisualization.MoveCreatureBackground:
                    StartCoroutine(MovingCreatureBackground());
                    break;
                case BattleVisualization.CreatureBattleWin:
                    StartCoroutine(CreatureBattleWinAnimation());
                    break;
                case BattleVisualization.EventBattleWin:
                    StartCoroutine(EventBattleWinAnimation());
                    break;
            }
        }
        else
        {
            if (currentServerBattleSteps.Count > 0)
            {
                currentServerBattleState = ServerBattleStateType.Processing;
            }
        }
    }

    /// <summary>
    /// Holds one second after an event battle win before the queue continues.
    /// </summary>
    IEnumerator EventBattleWinAnimation()
    {
        yield return new WaitForSeconds(1.0f);
        ProcessVisualization();
    }

    IEnumerator CreatureBattleWinAnimation()
    {
        // The first argument is the piece number divided by 5 with integer division; for example,
        // piece 12 gives 2.
        Singleton<Battle3DUIManager>.Instance.MoveCreatureBackgroundToWinPosition(currentPVPCreaturePiece / 5, currentPVPCreaturePiece);
        yield return new WaitForSeconds(Singleton<Battle3DUIManager>.Instance.bgCreatureMoveTime);
        ProcessVisualization();
    }

    IEnumerator MovingCreatureBackground()
    {
        // Recounts first, so the move uses the opponents still standing after this round.
        UpdateCardCount();
        float time = Singleton<Battle3DUIManager>.Instance.MoveCreatureBackground(opponentCardCount);
        if(opponentCardCount > 0)
        {
            // While opponents remain, the queue waits only half the move time. With none left, the
            // player's cards fade and the full time is waited.
            time *= 0.5f;
        }
        else
        {
            Singleton<Battle3DUIManager>.Instance.FadeOutRemainingPlayerCards();
        }

        yield return new WaitForSeconds(time);

        ProcessVisualization();
    }

    IEnumerator FadeOutRangeBoxes()
    {
        // Cleared up front, so no later EndOfMoves queues a second fade.
        rangeBoxesVisible = false;

        var battleCards = FindObjectsOfType<BattleFormationCardItem>();

        // alpha starts at 1.0, subtract till reach 0.0
        var alpha = 1.0f;
        // Alpha drops by 2 per second, so the fade takes about half a second regardless of frame
        // rate; the boxes are then turned off.
        while (alpha > 0.0f)
        {
            for (int i = 0; i < battleCards.Length; ++i)
            {
                battleCards[i].myRangeBox.canvasRenderer.SetAlpha(alpha);
            }

            alpha -= Time.deltaTime * 2f;
            yield return null;
        }
        
        for (int i = 0; i < battleCards.Length; ++i)
        {
            battleCards[i].myRangeBox.gameObject.SetActive(false);
        }

        ProcessVisualization();
    }

    /// <summary>
    /// Plays buffs, then the player's hexes, then the enemy's hexes, each pass waiting for the
    /// last. The buffer is cleared at the end, so leftovers do not carry over.
    /// </summary>
    IEnumerator AnimateStartAbilities()
    {
        yield return new WaitForSeconds(0.5f);

        yield return StartCoroutine(AnimateStartAbilities(BattleStartAbilityStep.BuffCast, BattleStartAbilityStep.BuffHit));
        yield return StartCoroutine(AnimateStartAbilities(BattleStartAbilityStep.HexCastPlayer, BattleStartAbilityStep.HexHitEnemy));
        yield return StartCoroutine(AnimateStartAbilities(BattleStartAbilityStep.HexCastEnemy, BattleStartAbilityStep.HexHitPlayer));
        
        startAbilityBuffer.Clear();

        ProcessVisualization();
    }

    /// <summary>
    /// One cast and hit pass. It shows every matching cast, waits 1 s and shows every matching hit,
    /// grouped per card. It then shows each card's combined stat change and waits 2 s. Entries of
    /// this pass are removed from startAbilityBuffer as they are used.
    /// </summary>
    IEnumerator AnimateStartAbilities(BattleStartAbilityStep castStep, BattleStartAbilityStep hitStep)
    {
        bool abilityCasted = false;
        for (int i = 0; i < startAbilityBuffer.Count; ++i)
        {
            var currentAbility = startAbilityBuffer[i];
            if (currentAbility.step == castStep)
            {
                Singleton<EffectManager>.Instance.ShowAbilityCastEffect(startAbilityBuffer[i].card, startAbilityBuffer[i].ability);
                // RemoveAt shifts the list left, so i is stepped back to check the entry that
                // moved into this slot.
                startAbilityBuffer.RemoveAt(i--);
                abilityCasted = true;
            }
        }

        if (!abilityCasted)
        {
            // With no cast in this pass, its hit entries are skipped too and stay in the buffer
            // until the final Clear.
            yield break;
        }

        switch (castStep)
        {
            case BattleStartAbilityStep.BuffCast:
                SingletonPersistent<AudioManager>.Instance.buffsCasted.Play();
                break;
            case BattleStartAbilityStep.HexCastPlayer:
            case BattleStartAbilityStep.HexCastEnemy:
                SingletonPersistent<AudioManager>.Instance.hexesCasted.Play();
                break;
            default:
                break;
        }

        yield return new WaitForSeconds(1.0f);

        switch (castStep)
        {
            case BattleStartAbilityStep.BuffCast:
                SingletonPersistent<AudioManager>.Instance.buffsHit.Play();
                break;
            case BattleStartAbilityStep.HexCastPlayer:
            case BattleStartAbilityStep.HexCastEnemy:
                SingletonPersistent<AudioManager>.Instance.hexesHit.Play();
                break;
            default:
                break;
        }

        // Collects every ability landing on each card, so several buffs or hexes on one card show
        // one combined change.
        var abilitiesByCard = new Dictionary<BattleFormationCardItem, List<Ability>>();
        var usedAbilities = new HashSet<Ability>();
        bool hitEffectShown = false;
        for (int i = 0; i < startAbilityBuffer.Count; ++i)
        {
            var currentAbility = startAbilityBuffer[i];
            if (currentAbility.step == hitStep)
            {
                List<Ability> abilities;
                if (!abilitiesByCard.TryGetValue(startAbilityBuffer[i].card, out abilities))
                {
                    abilities = new List<Ability>();
                    abilitiesByCard[startAbilityBuffer[i].card] = abilities;
                }

                abilities.Add(startAbilityBuffer[i].ability);

                hitEffectShown |= Singleton<EffectManager>.Instance.ShowAbilityHitEffect(startAbilityBuffer[i].card, startAbilityBuffer[i].ability);

                startAbilityBuffer.RemoveAt(i--);
            }
        }

        if (hitEffectShown)
        {
            // The extra 0.75 s wait happens only if some hit effect was actually shown.
            yield return new WaitForSeconds(0.75f);
        }

        foreach (var item in abilitiesByCard)
        {
            float atkChange = ComputeAttackStatChange(item.Value);
            float defChange = ComputeDefenseStatChange(item.Value);

            // A change of exactly 1.0 means no net change, and the indicator is hidden. Otherwise
            // the indicator is shown for a rise or a fall alike.
            if (atkChange == 1.0f)
            {
                item.Key.ShowAttackBuff(false);
            }
            else
            {
                item.Key.ShowAttackBuff(true);
            }

            if (defChange == 1.0f)
            {
                item.Key.ShowDefenseBuff(false);
            }
            else
            {
                item.Key.ShowDefenseBuff(true);
            }

            Singleton<EffectManager>.Instance.SpawnAbilityEffectText(item.Key.transform.position, item.Value, atkChange, defChange);
            item.Key.FlashFactionColor(1.5f, 2.0f);
        }

        yield return new WaitForSeconds(2.0f);
    }

    /// <summary>
    /// Adds up each ability's percentage offset from 1.0. For example, a 1.2 buff and a 0.9 hex
    /// give 1 + 0.2 - 0.1 = 1.1. Magic types count only toward attack, protection types only toward
    /// defense, and plain start buffs and hexes toward both.
    /// </summary>
    private float ComputeAttackStatChange(List<Ability> abilities)
    {
        float atkChange = 1.0f;
        for (int i = 0; i < abilities.Count; ++i)
        {
            switch (abilities[i].abilityType)
            {
                case AbilityType.StartBuff:
                case AbilityType.StartHex:
                case AbilityType.StartBuffMagic:
                case AbilityType.StartHexMagic:
                    atkChange += abilities[i].abilityEffectPercentage - 1.0f;
                    break;
            }
        }
        return atkChange;
    }

    /// <summary>
    /// Same additive rule as the attack version, over the plain and protection start abilities; for
    /// example, 1.3 and 1.1 protection buffs give 1.4.
    /// </summary>
    private float ComputeDefenseStatChange(List<Ability> abilities)
    {
        float defChange = 1.0f;
        for (int i = 0; i < abilities.Count; ++i)
        {
            switch (abilities[i].abilityType)
            {
                case AbilityType.StartBuff:
                case AbilityType.StartHex:
                case AbilityType.StartBuffProtection:
                case AbilityType.StartHexProtection:
                    defChange += abilities[i].abilityEffectPercentage - 1.0f;
                    break;
            }
        }
        return defChange;
    }

    /// <summary>
    /// Waits, then continues the queue; AbilityReceive uses the shorter delay for the quicker
    /// ability types.
    /// </summary>
    IEnumerator DelayToNextVisualization(float delay = 1.0f)
    {
        yield return new WaitForSeconds(delay);

        ProcessVisualization();
    }

    IEnumerator ShowAbilityCasterFeedback(BattleVisualizationStruct currentBattleVisualization)
    {
        // shorter delay then next visualization type
        float delay = 1.0f;
        // Heals and battle magic or protection buffs wait 0.05 s, random hits 0.15 s, and other
        // abilities 1 s before the next entry.
        bool isHeal = false;
        if(SingletonPersistent<GameManager>.Instance.availableAbilities[currentBattleVisualization.myAbility].abilityType == AbilityType.Heal)
        {
            isHeal = true;
            delay = 0.05f;
        }
        else if (SingletonPersistent<GameManager>.Instance.availableAbilities[currentBattleVisualization.myAbility].abilityType == AbilityType.BattleBuffMagic ||
            SingletonPersistent<GameManager>.Instance.availableAbilities[currentBattleVisualization.myAbility].abilityType == AbilityType.BattleBuffProtection)
        {
            delay = 0.05f;
        }
        else if(SingletonPersistent<GameManager>.Instance.availableAbilities[currentBattleVisualization.myAbility].abilityType == AbilityType.BattleRandomHit)
        {
            delay = 0.15f;
        }

        // A cast with no targets only shakes the card; a targeted cast plays the ability's cast
        // effect.
        if(currentBattleVisualization.battleVisualization == BattleVisualization.AbilityCastNoTargets)
        {
            currentBattleVisualization.cardToShowAbility.ShakeCard();
        }
        else
        {
            Singleton<EffectManager>.Instance.ShowAbilityCastEffect(currentBattleVisualization.cardToShowAbility, SingletonPersistent<GameManager>.Instance.availableAbilities[currentBattleVisualization.myAbility]);
        }
        yield return new WaitForSeconds(delay);
        ProcessVisualization();
        yield return null;
    }

    /// <summary>
    /// Every call zeroes the round kill count. Pausing stops stepping and tells the tutorial and
    /// UI. Resuming first checks quest energy, then either asks the server to continue or restarts
    /// the remaining steps from the current index.
    /// </summary>
    public void PauseBattle(bool pause)
    {
        currentRoundCardsKilled = 0;

        if (pause)
        {
            // variables used primarily by the visualization system
            currentServerBattleState = ServerBattleStateType.WaitingToStart;

            PlayMakerFSM.BroadcastEvent("PauseTutorialBattle");

            Singleton<BattleUIManager>.Instance.PauseBattle(true);
        }
        else
        {
            // Energy must cover one more quest cost; for example, 3 energy against a cost of 5
            // gives -2 and opens the refill flow instead of resuming.
            if (SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy - myCurrentQuest.QuestEnergyCost < 0)
            {
                SingletonPersistent<GameManager>.Instance.SetEnergyRefillTimes();
                // With no extra refills left, the full refill screen opens; otherwise a refill
                // prompt is shown inside the battle UI.
                if(SingletonPersistent<GameManager>.Instance.playerStats.extraEnergyRefills <= 0)
                {
                    Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EnergyRefill, true, false, null);
                }
                else
                {
                    Singleton<BattleUIManager>.Instance.ShowQuestEnergyRefillPrompt(true);
                }                

                Singleton<HUDUIManager>.Instance.RefreshHUD(true);
            }
            else
            {
                // An emptied list means the last batch was fully played, so the next batch is
                // requested from the server.
                if (currentServerBattleSteps.Count <= 0)
                {
                    currentServerBattleStep = 0;
                    currentServerBattleSteps.Clear();
                    SingletonPersistent<GameManager>.Instance.RequestContinueBattle();
                }
                else
                {
                    StartServerBattle(currentServerBattleSteps);
                }
            }
        }
    }

    /// <summary>
    /// Scores a card for event battles. Characters use the table entry for their rarity, with
    /// rarity 1 as the first entry. Stack cards score per card times quantity, and other types
    /// score 0.
    /// </summary>
    int GetCardScore(Card card, int stackQuantity, bool winBonus)
    {
        var score = 0;
        if (card.cardType == CardType.Character)
        {
            score = SingletonPersistent<GameManager>.Instance.basePointsPerRarity[card.rarity - 1];
        }
        else if (card.cardType == CardType.StackCard)
        {
            score = SingletonPersistent<GameManager>.Instance.basePointsPerStackCard * stackQuantity;
        }
        else if (card.cardType == CardType.Creature)
        {
            // Creature score is deckCost × 40, raised by 10% per level above 1, and truncated to
            // an int. For example, cost 3 at level 3 gives 3 × 40 × 1.2 = 144.
            score = (int)(card.deckCost * 40.0f * (1.0f + 0.1f * (card.level - 1.0f)));
        }
        return score;
    }

    IEnumerator ShowCardAttack(BattleAttackInfo attack)
    {
        // An attack is lethal when the summed damage reaches the target's health, or when a Kill
        // step named this target.
        bool killAttack = attack.target.CurrentHealth <= attack.damage;
        if (!killAttack)
        {
            if (killsByTarget.ContainsKey(attack.target))
            {
                killAttack = true;
            }
        }

        // Quick mode skips the wind up for attacks that do not kill; lethal attacks are always
        // shown.
        if (!quickBattleMode || killAttack)
        {
            WaitForSeconds wait = new WaitForSeconds(0.1f);
            foreach (var source in attack.sources)
            {
                // Only sources still alive and active fire. Each projectile is 0.1 s apart before
                // the shared pause and hit flash.
                if (source.isActiveAndEnabled && source.myBattleState == CardBattleStateType.Alive)
                {
                    source.AttackTilt();
                    Singleton<EffectManager>.Instance.FireProjectile(source.transform.position, attack.target.transform.position, source.myCard);
                    yield return wait;
                }
            }

            yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.timeBetweenAttacks);

            attack.target.HitFlash();
        }

        // Quantity and card are saved before damage, so the number of stacked cards lost can be
        // worked out afterwards.
        var stackQuantity = attack.target.CurrentStackCardQuantity;
        var card = attack.target.myCard;
        // A lethal attack deals exactly the remaining health, which drops it to zero even when
        // summed damage fell short of it.
        attack.target.ReceiveDamage(!killAttack ? attack.damage : attack.target.CurrentHealth);
        attack.target.UpdateHealthBar(true);

        

        if (killAttack)
        {
            if (attack.target.myCard.cardType == CardType.StackCard)
            {
                Singleton<EffectManager>.Instance.SpawnStackingCardEffects(attack.target.transform.position, attack.target.myCard, stackQuantity);
            }

            yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.cardDeathFlashTime);

            // Each enemy death pays out the oldest buffered coin amount, with five candy
            // projectiles. The coin counter is timed by the delay the projectiles return.
            if (!attack.target.IsPlayerTeam && bufferedCoinRewards.Count > 0)
            {
                var delay = FireCandyProjectiles(attack.target.transform.position, 5);
                Singleton<RewardScreenUIManager>.Instance.IncrementCoinDisplay(bufferedCoinRewards[0], delay);
                SingletonPersistent<AudioManager>.Instance.candyParticle.Play();
                bufferedCoinRewards.RemoveAt(0);
            }

            SingletonPersistent<AudioManager>.Instance.cardKilled.Play();
            Singleton<EffectManager>.Instance.SpawnCoinFeedbackParticle(attack.target.transform.position);

            attack.target.KillCard();

            if (!attack.target.IsPlayerTeam && currentBattleType == BattleType.PVPEventBattle)
            {
                var score = GetCardScore(card, stackQuantity, true);
                var effectMult = 1;
                // opponentCardCount is the last value UpdateCardCount stored, not a fresh count.
                // When it reads 1, the effect count is tripled for the final enemy.
                if(opponentCardCount == 1)
                {
                    effectMult = 3;
                }

                if (card.cardType == CardType.Character)
                {
                    // Character effects number rarity × 2; for example, rarity 3 gives 6, or 18
                    // for the last opponent.
                    var effectCount = attack.target.myCard.rarity * 2;
                    FirePointEffect(attack.target.transform.position, card.rarity * 2 * effectMult, score);
                }
                else if (card.cardType == CardType.StackCard)
                {
                    // Stack effects number one per five cards, at least one; for example, 12 cards
                    // give 2.
                    FirePointEffect(attack.target.transform.position, Mathf.Max(stackQuantity / 5, 1) * effectMult, score);
                }
                else if (card.cardType == CardType.Creature)
                {
                    FirePointEffect(attack.target.transform.position, 8 * effectMult, score);
                }
            }

            yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.timeBetweenKills);
        }
        else
        {
            if (attack.target.myCard.cardType == CardType.StackCard)
            {
                // A surviving stack shows effects and points for the cards it lost. For example,
                // 10 falling to 7 gives 3 lost, with points for 3 cards and one effect, since 3 /
                // 5 is 0 and is raised to 1.
                var cardsLost = stackQuantity - attack.target.CurrentStackCardQuantity;
                Singleton<EffectManager>.Instance.SpawnStackingCardEffects(attack.target.transform.position, attack.target.myCard, cardsLost);

                if (!attack.target.IsPlayerTeam && currentBattleType == BattleType.PVPEventBattle && card.cardType == CardType.StackCard)
                {
                    var score = SingletonPersistent<GameManager>.Instance.basePointsPerStackCard * cardsLost;
                    FirePointEffect(attack.target.transform.position, Mathf.Max(cardsLost / 5, 1), score);
                }
            }
            
            // In quick mode a surviving target gets no tilt and no wait, so non-lethal hits
            // resolve almost instantly.
            if (!quickBattleMode)
            {
                attack.target.HitTilt();
                yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.timeBetweenKills);
            }
        }
    }

    /// <summary>
    /// Fires count point effects and adds the points after the smallest delay they return, capped
    /// at 2 s. With a count of 0, the delay stays at 2 s.
    /// </summary>
    public void FirePointEffect(Vector3 position, int count, int points)
    {
        SingletonPersistent<AudioManager>.Instance.pointsParticle.Play();
        float maxDelay = 2.0f;
        for (int i = 0; i < count; ++i)
        {
            maxDelay = Mathf.Min(maxDelay, Singleton<EffectManager>.Instance.FirePointEffect(position));
        }
        Singleton<BattleUIManager>.Instance.AddPointsToScore(points, maxDelay);
    }

    /// <summary>
    /// Same rule as FirePointEffect: returns the smallest projectile delay, capped at 2 s, for the
    /// caller to time the coin counter.
    /// </summary>
    public float FireCandyProjectiles(Vector3 position, int count)
    {
        float maxDelay = 2.0f;
        for (int i = 0; i < count; ++i)
        {
            maxDelay = Mathf.Min(maxDelay, Singleton<EffectManager>.Instance.FireCandyProjectile(position));
        }
        return maxDelay;
    }

    /// <summary>
    /// Attacks the target survives play first, in dictionary order, and lethal ones after them. A
    /// target recorded as killed but with health above the damage goes in the first group and is
    /// still shown as a kill.
    /// </summary>
    IEnumerator ShowCardAttacks()
    {
        var killAttacks = new List<BattleAttackInfo>();
        foreach (var attack in attacksByTarget.Values)
        {
            if (attack.target.CurrentHealth > attack.damage)
            {
                yield return StartCoroutine(ShowCardAttack(attack));
            }
            else
            {
                killAttacks.Add(attack);
            }
        }
        foreach (var attack in killAttacks)
        {
            yield return StartCoroutine(ShowCardAttack(attack));
        }

        // Round data is cleared only after every attack has played, because ShowCardAttack reads
        // killsByTarget and bufferedCoinRewards while it runs.
        attacksByTarget.Clear();
        killsByTarget.Clear();
        bufferedCoinRewards.Clear();

        ProcessVisualization();
    }

    /// <summary>
    /// Waits, then sets the stepping state directly, without touching the visualization queue.
    /// </summary>
    IEnumerator ContinueServerBattle(float waitTime, ServerBattleStateType nextState)
    {
        yield return new WaitForSeconds(waitTime);
        currentServerBattleState = nextState;
        Debug.Log(nextState + " time:" + Time.time);
    }

    /// <summary>
    /// Callback for the map path animation; continues the visualization queue.
    /// </summary>
    public void MapPathProgressFinished()
    {
        ProcessVisualization();
    }

    public void MapCameraMoveFinished()
    {
        ProcessVisualization();
    }

    public void ProgressBarsAnimationComplete()
    {
        ProcessVisualization();
    }

    /// <summary>
    /// A battle played out on the client between the two grids as they stand, for an opponent the
    /// server does not know (the debug fake PVP battle): each exchange every living card, player
    /// first, hits a random enemy within its reach for max(1, attack - defense / 2), then cards step
    /// forward into empty cells of their column. The steps play as a server battle's do.
    /// </summary>
    public void StartRandomizedBattle()
    {
        // Works on copies: health and cell live in dictionaries, so the real cards change only
        // when the generated steps are played back.
        GameManager gm = SingletonPersistent<GameManager>.Instance;
        var cards = new List<BattleFormationCardItem>();
        var side = new Dictionary<BattleFormationCardItem, int>();
        var health = new Dictionary<BattleFormationCardItem, int>();
        var cell = new Dictionary<BattleFormationCardItem, int[]>();
        BattleFormationCardItem[][,] grids = { playerBattleGrid, opponentBattleGrid };
        for (int g = 0; g < 2; g++)
        {
            for (int r = 0; r < gm.formationRows; r++)
            {
                for (int c = 0; c < gm.formationColumns; c++)
                {
                    BattleFormationCardItem card = grids[g][r, c];
                    if (card != null && card.myCard != null && card.myCard.cardType != CardType.None && card.CurrentHealth > 0)
                    {
                        cards.Add(card);
                        side[card] = g;
                        health[card] = card.CurrentHealth;
                        cell[card] = new[] { r, c };
                    }
                }
            }
        }

        var steps = new List<BattleStepDetails>();
        // Lists a side's living cards sorted by row, then column. It is re-run each time it is
        // called, so kills and moves made earlier in the loop are reflected.
        System.Func<int, List<BattleFormationCardItem>> living = g => cards.Where(x => side[x] == g && health[x] > 0).OrderBy(x => cell[x][0]).ThenBy(x => cell[x][1]).ToList();
        // The opponent is the winner unless every opponent card dies. That includes reaching the
        // 40-exchange cap with both sides alive.
        int winner = 1;
        for (int exchange = 0; exchange < 40 && living(0).Count > 0 && living(1).Count > 0; exchange++)
        {
            for (int g = 0; g < 2; g++)
            {
                foreach (BattleFormationCardItem attacker in living(g))
                {
                    if (health[attacker] <= 0)
                    {
                        continue;
                    }
                    int reach = attacker.myCard.range == RangeType.Short ? 1 : attacker.myCard.range == RangeType.Medium ? gm.battleMediumAttackRange : gm.battleLongAttackRange;
                    // Reach counts rows from the front of each grid. For example, an attacker in
                    // row 0 against a target in row 1 needs 0 + 1 + 1 = 2, so a reach of at least
                    // 2, and short range reaches only front row against front row.
                    List<BattleFormationCardItem> targets = living(1 - g).Where(t => cell[attacker][0] + cell[t][0] + 1 <= reach).ToList();
                    if (targets.Count == 0)
                    {
                        continue;
                    }
                    BattleFormationCardItem target = targets[Random.Range(0, targets.Count)];
                    int attack = attacker.myCard.cardType == CardType.StackCard ? attacker.myCard.attack : gm.GetCardAttackByLevel(attacker.myCard);
                    int defense = target.myCard.cardType == CardType.StackCard ? target.myCard.defense : gm.GetCardDefenseByLevel(target.myCard);
                    // Defense is halved with integer division and damage is at least 1, capped at
                    // the target's remaining health. For example, attack 10 and defense 7 give 10
                    // - 3 = 7, or 5 against a target on 5 health.
                    int damage = Mathf.Min(health[target], Mathf.Max(1, attack - defense / 2));
                    health[target] -= damage;
                    steps.Add(new BattleStepDetails { playerIndex = g, action = BattleAction.Attack, row = cell[attacker][0], column = cell[attacker][1], healthChange = -damage, targetRow = cell[target][0], targetColumn = cell[target][1] });
                    // A Kill step follows the lethal Attack step, matching what
                    // ProcessServerBattleSteps expects to record in killsByTarget.
                    if (health[target] <= 0)
                    {
                        steps.Add(new BattleStepDetails { playerIndex = g, action = BattleAction.Kill, row = cell[attacker][0], column = cell[attacker][1], targetRow = cell[target][0], targetColumn = cell[target][1] });
                    }
                }
            }
            steps.Add(new BattleStepDetails { action = BattleAction.EndOfAttacks });
            for (int g = 0; g < 2; g++)
            {
                for (int c = 0; c < gm.formationColumns; c++)
                {
                    // Packs each column toward row 0. Because living is sorted by row, a card in
                    // row 2 below empty rows 0 and 1 moves to row 0, and order within the column
                    // is kept.
                    int front = 0;
                    foreach (BattleFormationCardItem card in living(g).Where(x => cell[x][1] == c))
                    {
                        if (cell[card][0] != front)
                        {
                            steps.Add(new BattleStepDetails { playerIndex = g, action = BattleAction.Move, row = cell[card][0], column = c, targetRow = front, targetColumn = c });
                            cell[card][0] = front;
                        }
                        front++;
                    }
                }
            }
            steps.Add(new BattleStepDetails { action = BattleAction.EndOfMoves });
        }
        if (living(1).Count == 0)
        {
            winner = 0;
        }
        // Marker steps carry the default playerIndex 0; only EndBattle carries the winner's index.
        steps.Add(new BattleStepDetails { playerIndex = winner, action = BattleAction.EndBattle });

        currentServerBattleStep = 0;
        StartServerBattle(steps);
    }

    /// <summary>
    /// Lets other code see whether stepping is currently running.
    /// </summary>
    public ServerBattleStateType GetCurrentBattleState()
    {
        return currentServerBattleState;
    }

    /// <summary>
    /// Reads the list's first step, index 0, not the step at the current index.
    /// </summary>
    public BattleAction GetCurrentBattleAction()
    {
        return currentServerBattleSteps[0].action;
    }
}
