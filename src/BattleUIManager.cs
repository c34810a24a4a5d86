using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using System.Collections;
using System;

/// <summary>
/// Handles all the battle UI elements, which includes various transitions between UI modes.
/// </summary>
public class BattleUIManager : Singleton<BattleUIManager> 
{
	public GameObject battlePanel;
	public GameObject questRefillEnergyPromptPanel; // uses the same script

	[Header("Possible Key Drops")]
	public GameObject keyDropLayer;

	public Image[] keyDropImages;
	public Text creatureName;

	// these are the keys that can be potentially dropped off a normal quest
	int[] questDropKeys;

	public enum BattleUIState
	{	
		Hidden,					// all battle buttons removed from the game
		ReadyToBattle,			// both names are revealed and buttons ready to smash
		InBatte,				// buttons removed and nothing exists here
		QuestBattleResult,		// battle results and the action buttons
		LevelUp,				// squad was leveled up interface
		QuestAreaComplete,		// quest area complete screen
		PVPBattleResult,		// PVP battle results
		PVPBattleCreatureProgress,	// PVP creature progress
		PVPBattleCreatureComplete,	// PVP creaturecomplte
		BattlePaused,				// Game is paused during battle
	};

	[Header("Buttons & Info")]
	public Text battleStatusText;	// tells the user what is going on right now
	public GameObject battleStartButton;		// allows the player to continue the battle
	public Text battleStartButtonText;
	public GameObject battleBackButton;		// returns user to the quest path
	public Image battleBackButtonImage;	// the image of the back button for the quest
	public GameObject battleCollectButton;		// give stats, boosts, etc
	public GameObject battleAttackButton;	// runs through the battle again
	public GameObject confirmButton;		// used to go back or go forward
	public Sprite backButtonActiveSprite;
	public Sprite backButtonInactiveSprite;
	public GameObject scoreIcon;
	public Text scoreText;

	[Header("Battle Results")]
	public GameObject battleResultsPanel;
	public Text battleResultsText;
	public Slider battleResultsAreaProgressSlider;
	public Slider battleResultsExperienceProgressSlider;
	public Text battleResultsCreditsEarnedText;
	public Text battleResultsRewardsText;
	public GameObject battleResultQuestAreaClear;
	public Text abilityTriggeredText;
	private float abilityTextTimer;

	[Header("PVP Results")]
	public RectTransform spinnerRectTransform;
	public Image spinnerImage;
	public GameObject PVPWinPanel;
	public GameObject PVPLosePanel;
	public Text keyNumberText;
	public GameObject eventPointsInfoButton;
	public GameObject eventPointsPanel; // shown in PVPEvent mode
	public GameObject eventPointsPopUpPanel; // this is the interface that shows the breakdown for events when info is pressed
	public Text battleTipText;
	public GameObject battleLoseEnhanceButton;
	public GameObject battleLoseDeckBuilderButton;
	public GameObject battleLoseShopButton;

	[Header("Event Results")]
	public Text[] starPoints;
	public Text stackBonus;
	public Text creatureBonus;
	public Text killBonus;
	public Text survivalBonus;
	public Text pointsTotal;
	public Text pointsTotalEye; // for the text that shows under the eye icon
	public Text quickPointsTotal; // for the every play sharing custom value function, losing or winning

	[Header("For EveryPlay")]
	public Button everyPlayEventShareButton;
	public Button everyPlayEventWinShareButton;
	public Button everyPlayShareButton;

	/// <summary>
	/// for applovin ads
	/// </summary>
	[Header("For AppLovin")]
	public GameObject adButtonsPanel;
	public Button showAdButton;
	public Text noRewardAdText;
	public Text allRewardsUsedAdText;
	public Button loadRewardAdButton;
	private BattleUIState currentUIState;
	int scoreValue = 0;
	private float playerInputTimerLimit = 5f; // determines how long the player should wait before continuing, unless they have already pressed

	// pauses the players from progressing to the next turn, needs confirmation
	private bool waitingForPlayerInput = false;
	private float waitingForPlayerInputTimer = 0f;	// runs the timer until the waiting for player input has stopped
	private string battleTipMessage = string.Empty;

	// temporary fix for modifying the string that's going to be calculated for quick share
	private int tempPointsTotalForEveryPlay = -1; // for when we need to update the every play score easily

	private void Start() 
	{
		currentUIState = BattleUIState.Hidden;
		TurnOffEveryPlayButtons ();

		// temp hidden until filled in
		adButtonsPanel.SetActive(false);
		showAdButton.gameObject.SetActive(false);
		noRewardAdText.gameObject.SetActive(false);
		allRewardsUsedAdText.gameObject.SetActive(false);
		loadRewardAdButton.gameObject.SetActive(false);

		eventPointsPanel.SetActive (false);
	}

	private void LateUpdate()
	{
		// Escape acts as back only in the main gameplay scene and only in states that show an
		// active back button: ready to battle and quest result, unless the button is inactive.
		if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene && Input.GetKeyDown(KeyCode.Escape))
		{
			if ((this.currentUIState == BattleUIState.ReadyToBattle || this.currentUIState == BattleUIState.QuestBattleResult) && battleBackButton.GetComponent<Button>().enabled)
			{
				this.BattleBackButtonPressed();
			}                
		}
	}

	#region Events

	private void OnEnable()
	{
		GameManager.onIsConnected += ConnectionStatusChanged;
	}

	private void OnDisable()
	{
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}

	private void ConnectionStatusChanged(bool isConnected)
	{
		// Losing connection during any visible battle state leaves the battle UI by the same route
		// as the back button.
		if (!isConnected && currentUIState != BattleUIState.Hidden)
		{
			BattleBackButtonPressed();
		}
	}

	#endregion

	#region Energy Refill

	public void ShowQuestEnergyRefillPrompt(bool show)
	{
		questRefillEnergyPromptPanel.SetActive(show);
	}

	public void EnergyRefillButtonPressed()
	{
		Debug.Log("Use energy potion!");

		SingletonPersistent<GameManager>.Instance.RequestEnergyPurchase(BattleType.QuestBattle, false);
	}

	#endregion

	public void PrepareBattle()
	{
		if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle)
		{
			everyPlayShareButton.gameObject.SetActive(false); // because quest is not sharable
		}

		if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
		{
			scoreIcon.SetActive(true);
			scoreText.text = "0";
			scoreValue = 0;
		}
		else
		{
			scoreIcon.SetActive(false);
		}
	}

	public void HideBattleGoToMapTutorial()
	{
		this.currentUIState = BattleUIState.Hidden;
		this.UpdateBattleUI();

		Singleton<MapManager>.Instance.ShowMap(true);
		Singleton<MapManager>.Instance.MoveToMapView();
	}

	#region UI State Controls

	public void BattleBackButtonPressed()
	{
		SingletonPersistent<AudioManager>.Instance.backButtonPressed.Play();
		this.currentUIState = BattleUIState.Hidden;
		this.UpdateBattleUI();

		ShowQuestEnergyRefillPrompt(false);

		// The quest path opens on the current quest creature, so myCurrentQuest must be set
		// whenever this runs, even on the connection-loss path.
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.QuestPath, true, true, Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID);
	}

	public void ConfirmPressed()
	{
		// Input is ignored while cards are still animating in, so a press cannot skip ahead of the
		// card setup. The attack and start buttons use the same guard.
		if (Singleton<Battle3DUIManager>.Instance.CardsAppearing)
		{
			return;
		}

		SingletonPersistent<AudioManager>.Instance.questBattleButton.Play();

		// Clearing the wait flag and timer first means any pending auto-continue cannot fire again
		// after a manual confirm.
		this.waitingForPlayerInput = false;
		this.waitingForPlayerInputTimer = 0f;

		this.confirmButton.SetActive(false);

		if ((this.currentUIState) == BattleUIState.ReadyToBattle)
		{			
			this.currentUIState = BattleUIState.InBatte;
			this.UpdateBattleUI();

			StartCoroutine(this.ContinueBattle());
		}
		else if ((this.currentUIState) == BattleUIState.BattlePaused)
		{
			this.currentUIState = BattleUIState.InBatte;
			this.UpdateBattleUI();

			PauseBattle(false);
		}
		else if ((this.currentUIState) == BattleUIState.QuestBattleResult)
		{
			// check to see if max quest level has been reached
			if (!Singleton<MapManager>.Instance.DoesPathExistForQuest(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1))
			{
				this.BattleBackButtonPressed();
				return;
			}

			// animate the quest path, then open the quest path ui
			Singleton<MapManager>.Instance.AnimateQuestPathProgress(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID, 0.08f, true);
			// move the camera rail to next quest to the next quest
			Singleton<MapManager>.Instance.SetCameraRailPosition(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1);
			// request quest data
			SingletonPersistent<GameManager>.Instance.RequestQuestDetails(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1);
			// ready to battle state
			this.currentUIState = BattleUIState.ReadyToBattle;
			this.UpdateBattleUI();
		}
		else if ((currentUIState) == BattleUIState.PVPBattleResult)
		{
			everyPlayEventShareButton.gameObject.SetActive(false);
			everyPlayEventWinShareButton.gameObject.SetActive(false);

			this.currentUIState = BattleUIState.Hidden;
			this.UpdateBattleUI();

			Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);
			
			// show results here 
			if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle)
			{
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true);
			}
			else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
			{
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventRanking, true, false);
			}
		}
	}

	public void LevelUpButtonPressed()
	{
		this.currentUIState = BattleUIState.Hidden;
		this.UpdateBattleUI();

		Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);

		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder, false, false);
	}

	public void DeckBuilderButtonPressed()
	{
		this.currentUIState = BattleUIState.Hidden;
		this.UpdateBattleUI();

		Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);

		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder, false, false);
	}

	public void ShopButtonPressed()
	{
		this.currentUIState = BattleUIState.Hidden;
		this.UpdateBattleUI();

		Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);

		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreCardPacks, true, false);
	}

	public void CollectButtonPressed()
	{
		// With an empty opponent formation there is nothing to continue to, so the battle UI is
		// hidden and the map and home screen are shown instead of any result flow.
		if (SingletonPersistent<GameManager>.Instance.opponentFormation.Count <= 0)
		{
			// temp behaviour to stop quest path issue
			Debug.Log("Player current quest : " + SingletonPersistent<GameManager>.Instance.playerStats.currentQuest);

			this.currentUIState = BattleUIState.Hidden;
			this.UpdateBattleUI();

			Singleton<MapManager>.Instance.ShowMap(true);
			Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(true);

			return;
		}

		if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle) 
		{
			this.currentUIState = BattleUIState.Hidden;
			this.UpdateBattleUI();

			Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);

			Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true);
			return;
		}
		else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle) 
		{
			this.currentUIState = BattleUIState.Hidden;
			this.UpdateBattleUI();

			Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventRanking, true, false);
			return;
		}
		else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle) 
		{
			// move to the next area or reset back to current area if max quest level has been reached
			// cannot go forward if this is true
			if (!Singleton<MapManager>.Instance.DoesPathExistForQuest(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1))
			{
				this.BattleBackButtonPressed();
				return;
			}

			// animate the quest path
			Singleton<MapManager>.Instance.AnimateQuestPathProgress(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1, 0.08f, true);
			// move the camera rail to next quest to the next quest
			Singleton<MapManager>.Instance.SetCameraRailPosition(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1);
			// request quest data
			SingletonPersistent<GameManager>.Instance.RequestQuestDetails(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1);
		}

		// this will sort the remainder of quest battles
		this.currentUIState = BattleUIState.QuestAreaComplete;
		UpdateBattleUI();
	}

	public void BattleAttackButtonPressed()
	{
		if (Singleton<Battle3DUIManager>.Instance.CardsAppearing)
		{
			return;
		}

		this.currentUIState = BattleUIState.InBatte;
		this.UpdateBattleUI();

		this.PauseBattle(false);
	}

	public void BattleStartButtonPressed()
	{
		if (Singleton<Battle3DUIManager>.Instance.CardsAppearing)
		{
			return;
		}

		this.currentUIState = BattleUIState.InBatte;
		this.UpdateBattleUI();

		StartCoroutine(this.ContinueBattle());
	}

	#endregion

	private IEnumerator ContinueBattle()
	{
		// depending on the battle mode, will determine which squad are you fighting against
		if (SingletonPersistent<GameManager>.Instance.opponentFormation.Count > 0)
		{
			// Waits one frame so the InBatte UI update is drawn before the loading screen goes off
			// and the battle starts.
			yield return new WaitForEndOfFrame();

			// turn off loading screen here
			Singleton<LoadingScreenUIManager>.Instance.Loading(false);

			Singleton<BattleManager>.Instance.StartBattle();
		}
		else
		{
			Debug.LogError("No opponent formation");

			yield break;
		}
	}

	public void PauseBattle(bool pause)
	{
		if (pause)
		{
			this.currentUIState = BattleUIState.BattlePaused;
			this.UpdateBattleUI();	
		}
		else
		{
			Singleton<BattleManager>.Instance.PauseBattle(false);
		}
	}

	private IEnumerator HideAbilityText()
	{
		yield return new WaitForSeconds(abilityTextTimer);

		abilityTriggeredText.text = string.Empty;
		abilityTriggeredText.gameObject.SetActive(false);
		yield return null;
	}

	private void UpdateBattleUI()
	{
		// use the current battle state to update the current UI
		if (currentUIState == BattleUIState.Hidden)
		{
			// turn off the buttons
			Singleton<Battle3DUIManager>.Instance.Show3DBattleUI(false);

			battlePanel.SetActive(false);
			confirmButton.SetActive(false);

			Singleton<HUDUIManager>.Instance.ShowHUD(true);
			Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(true);

			// always sets to false anyway
			PVPWinPanel.SetActive(false);
			PVPLosePanel.SetActive(false);
			eventPointsPanel.SetActive(false);
			eventPointsPopUpPanel.SetActive(false);
			adButtonsPanel.SetActive(false);
		}
		else
		{
			Singleton<Battle3DUIManager>.Instance.Show3DBattleUI(true);
			battlePanel.SetActive(true);

			if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle)
			{
				Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(true);
			}
			else if (PVPLosePanel.activeSelf)
			{
				Singleton<HUDUIManager>.Instance.ShowHUD(true);
			}
			else
			{
				Singleton<HUDUIManager>.Instance.ShowHUD(false);
			}

		}

		// update the ui itself
		switch (this.currentUIState)
		{
			case BattleUIState.Hidden:
				ShowBackButton(false);

				battleResultsPanel.SetActive(false);

				break;
			case BattleUIState.ReadyToBattle:

				confirmButton.SetActive(true);

				ShowBackButton(true);

				battleResultsPanel.SetActive(false);

				break;
			case BattleUIState.InBatte:
				confirmButton.SetActive (false);

				// the buttons (attack and start button), are overtriggered when this is on for some reason
				ShowBackButton(false);

				battleResultsPanel.SetActive(false);

				PVPWinPanel.SetActive(false);
				PVPLosePanel.SetActive(false);
				eventPointsPanel.SetActive(false);
				eventPointsPopUpPanel.SetActive(false);
				
				break;
			case BattleUIState.QuestBattleResult:

				battleResultsPanel.SetActive(true);
				
				QuestAreaCompleted();

				// QuestID % 8 == 7 marks the last quest of a land (IDs 7, 15, 23...). Any other
				// quest calls CollectButtonPressed at once, so the result state moves straight on
				// to the next quest; only the last one stays on screen with an inactive back
				// button while ProcessLandEndAnimation runs.
				if (Singleton<BattleManager>.Instance.myCurrentQuest.QuestID % 8 != 7)
				{
					ShowBackButton(true);
					this.battleBackButtonImage.sprite = this.backButtonActiveSprite;
					CollectButtonPressed();
				}
				else
				{
					ShowBackButton(false);
					this.battleBackButtonImage.sprite = this.backButtonInactiveSprite;
				}

				break;
			case BattleUIState.PVPBattleResult:

				// Restores the system sleep timeout once a PVP result is shown.
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				
				break;

			case BattleUIState.BattlePaused:
				confirmButton.SetActive(true);
				ShowBackButton(true);
				break;
		}
	}

	public void UpdateBattleUI(BattleUIState uiState)
	{
		this.currentUIState = uiState;
		this.UpdateBattleUI();
	}

	public void ShowBackButton(bool show)
	{
		if (show)
		{
			battleBackButton.SetActive(true);
			battleBackButtonImage.sprite = backButtonActiveSprite;
			battleBackButton.gameObject.GetComponent<Button>().enabled = true;
		}
		else
		{
			// In quest battles a hidden back button stays on screen in its inactive, non-clickable
			// look. In other modes it is removed.
			if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle)
			{
				battleBackButton.SetActive(true);
				battleBackButtonImage.sprite = backButtonInactiveSprite;
				battleBackButton.gameObject.GetComponent<Button>().enabled = false;
			}
			else
			{
				battleBackButton.SetActive(false);
			}
		}
	}

	public void EndBattle(bool battleWon)
	{
		// reset the every play score value so quick reply works fine for everyone
		tempPointsTotalForEveryPlay = -1;

		// decide on what change is need to the UI based on what battle type
		if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle)
		{
			// if player won, update the ui to allow them to continue the story
			if(battleWon)
			{
				// animate the path and progress the quest
				Singleton<MapManager>.Instance.AnimateQuestPathProgress(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID, Singleton<BattleManager>.Instance.myCurrentQuest.QuestAreaCardTotal, true);

				this.currentUIState = BattleUIState.QuestBattleResult;

				battleStatusText.gameObject.SetActive(false);

				// show results
				Singleton<MapManager>.Instance.CompleteNode(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1);

				this.UpdateBattleUI();
			}
			else
			{
				SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_quest_killed");
				// if player lost, show them the exit field button
				this.BattleBackButtonPressed();
			}
		}
		else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle
		         || 
		         Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
		{
			// show results
			if(battleWon)
			{
				if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle)
				{
					this.eventPointsPanel.SetActive(false);
					this.PVPWinPanel.SetActive(true);
				}
				else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
				{
					// play special victory
					if (!SingletonPersistent<GameManager>.Instance.IsTutorialScene)
					{
						SingletonPersistent<AudioManager>.Instance.eventBattleWin.Play();
					}

					this.PVPWinPanel.SetActive(true);

					this.scoreIcon.SetActive(false);

					this.eventPointsInfoButton.SetActive(false); // allow player to see how they won once all turns are up

					this.eventPointsPanel.SetActive(true);
					PopulateEventPoints();
				}


				// Broadcast on every PVP win, not only in the tutorial. Any FSM listening for this
				// event receives it.
				PlayMakerFSM.BroadcastEvent("TutorialBattleOver");


				battleStatusText.text = ScriptLocalization.Get("mVictory");
				SingletonPersistent<AudioManager>.Instance.PlayPVPWinSting();
			}
			else
			{
				SingletonPersistent<AudioManager>.Instance.loseBattle.Play();

				if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
				{
					this.eventPointsInfoButton.SetActive(false); // allow player to see how they won once all turns are up

					this.PopulateEventPoints ();

					this.eventPointsPanel.SetActive(true);
				}
				else
				{
					this.scoreIcon.SetActive(false);
					this.eventPointsPanel.SetActive(false);
				}

				this.PVPLosePanel.SetActive(true);
				
				battleStatusText.text = ScriptLocalization.Get("mDefeat");
				SingletonPersistent<AudioManager>.Instance.PlayPVPLoseSting();

				// only this one uses applovin, so we're only going to show it here
				adButtonsPanel.SetActive(true);
			}

			if (SingletonPersistent<GameManager>.Instance.useEveryPlay)
			{
				// The delay gives PopulateEventPoints time to set tempPointsTotalForEveryPlay
				// before the recording is stopped with that value. Battles without event points
				// stop with -1.
				Invoke("ForInvokeEveryPlayStopRecording", 1.0f);

				if (SingletonPersistent<EveryPlayManager>.Instance.IsRecordingSupported())
				{
					if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle)
					{
						everyPlayShareButton.gameObject.SetActive(true);
					}
					else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
					{
						if(battleWon)
						{
							everyPlayEventWinShareButton.gameObject.SetActive(true);
						}
						else
						{
							everyPlayEventShareButton.gameObject.SetActive(true);
						}
					}
				}
			}

			// For both PVP win and loss, the result text is shown and the quest results text is
			// hidden before the PVPBattleResult state is applied.
			battleStatusText.gameObject.SetActive(true);
			battleResultsText.gameObject.SetActive(false);
			this.currentUIState = BattleUIState.PVPBattleResult;
			this.UpdateBattleUI();
		}
	}

	public void ForInvokeEveryPlayStopRecording()
	{
		SingletonPersistent<EveryPlayManager>.Instance.StopDuelRecording(tempPointsTotalForEveryPlay);
	}

	public void PVPResultButtonPressed()
	{
	}

	/// <summary>
	/// Each starPoints[i] reads pointsEarnedByRarity[i], so that array must be at least as long as
	/// starPoints. Example: rarity points 10, 20 and 30, stack 5, creature 15 give a kill bonus of
	/// 80; with survival 20 the total is 100.
	/// </summary>
	private void PopulateEventPoints()
	{
		int starPointSum = 0;

		for (int i = 0; i < starPoints.Length; i++)
		{
			starPoints[i].text = SingletonPersistent<GameManager>.Instance.pointsEarnedByRarity[i].ToString();
			starPointSum += SingletonPersistent<GameManager>.Instance.pointsEarnedByRarity[i];
		}

		stackBonus.text = SingletonPersistent<GameManager>.Instance.pointsEarnedFromStackCards.ToString();
		creatureBonus.text = SingletonPersistent<GameManager>.Instance.pointsEarnedFromCreatures.ToString();
		starPointSum += SingletonPersistent<GameManager>.Instance.pointsEarnedFromStackCards + SingletonPersistent<GameManager>.Instance.pointsEarnedFromCreatures;

		// The kill bonus shown is the rarity sum plus the stack and creature points, not a
		// separate value.
		killBonus.text = starPointSum.ToString ();
		survivalBonus.text = SingletonPersistent<GameManager>.Instance.pointsEarnedFromSurvivingCards.ToString();
		pointsTotal.text = (starPointSum + SingletonPersistent<GameManager>.Instance.pointsEarnedFromSurvivingCards).ToString();
		pointsTotalEye.text = (starPointSum + SingletonPersistent<GameManager>.Instance.pointsEarnedFromSurvivingCards).ToString();

		// update the tempPointsTotalForEveryPlay with the new total
		tempPointsTotalForEveryPlay = (starPointSum + SingletonPersistent<GameManager>.Instance.pointsEarnedFromSurvivingCards);

		quickPointsTotal.text = tempPointsTotalForEveryPlay.ToString();

		if (SingletonPersistent<GameManager>.Instance.IsTutorialScene)
		{
			// The tutorial may overwrite the totals that were just filled in, so this has to run
			// after them.
			Singleton<TutorialManager>.Instance.SetFakePVPScore(this);
		}
	}

	public void EventPointsPopUpButtonPressed()
	{
		if (!eventPointsPopUpPanel.activeInHierarchy)
		{
			eventPointsPopUpPanel.SetActive(true);
		}
		else
		{
			eventPointsPopUpPanel.SetActive(false);
		}
	}

	public void EventPointsPopUpBackButtonPressed()
	{
		ConfirmPressed();
	}

	private void QuestAreaCompleted()
	{
		SingletonPersistent<AudioManager>.Instance.pathCleared.Play();

		int questId = Singleton<BattleManager>.Instance.myCurrentQuest.QuestID;
		Debug.Log("QUEST COMPLETED: " + questId);

		battleResultQuestAreaClear.SetActive(true);

		// Same land-end rule as UpdateBattleUI: QuestID 15 gives 15 % 8 == 7, so it runs the
		// land-end sequence; QuestID 14 only hides the clear banner after three seconds.
		if (questId % 8 == 7)
		{
			Debug.Log("Land Completed!!");

			// Checked before any reward is requested, so this answers whether the journey reward
			// for this creature is still unclaimed, not whether it was just granted.
			bool firstCreatureClear = HasUnlockedJourneyAchievement(Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID);

			StartCoroutine(ProcessLandEndAnimation(firstCreatureClear));
		}
		else
		{
			StartCoroutine(HideAreaClearObject(3.0f));
		}
	}

	/// <summary>
	/// Returns true when the journey reward flag for creatureID is still 0. Creature IDs 0 to 8 map
	/// to reward slots 5 to 13, so slot = creatureID + 5. Any other ID returns false.
	/// </summary>
	public bool HasUnlockedJourneyAchievement(int creatureID)
	{
		switch (creatureID)
		{
			case 0:
				if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[5] == 0)
					return true;
				break;
			case 1:
				if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[6] == 0)
					return true;
				break;
			case 2:
				if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[7] == 0)
					return true;
				break;
			case 3:
				if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[8] == 0)
					return true;
				break;
			case 4:
				if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[9] == 0)
					return true;
				break;
			case 5:
				if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[10] == 0)
					return true;
				break;
			case 6:
				if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[11] == 0)
					return true;
				break;
			case 7:
				if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[12] == 0)
					return true;
				break;
			case 8:
				if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[13] == 0)
					return true;
				break;
			default:
				return false;
		}

		return false;
	}

	/// <summary>
	/// Uses the same creature ID to slot mapping as HasUnlockedJourneyAchievement (slot = ID + 5).
	/// The reward is requested only while the slot is 0, so calling this again after the flag is
	/// set sends nothing.
	/// </summary>
	public void JourneyClearAchievementUnlocked()
	{
		int creatureId = Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID;
		switch (creatureId)
		{
		case 0:
			if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[5] == 0)
				SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.ClearPath1);
			break;
		case 1:
			if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[6] == 0)
				SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.ClearPath2);
			break;
		case 2:
			if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[7] == 0)
				SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.ClearPath3);
			break;
		case 3:
			if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[8] == 0)
				SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.ClearPath4);
			break;
		case 4:
			if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[9] == 0)
				SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.ClearPath5);
			break;
		case 5:
			if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[10] == 0)
				SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.ClearPath6);
			break;
		case 6:
			if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[11] == 0)
				SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.ClearPath7);
			break;
		case 7:
			if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[12] == 0)
				SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.ClearPath8);
			break;
		case 8:
			if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[13] == 0)
				SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.ClearPath9);
			break;
		default:
			Debug.LogError ("Error! Journey Achievement Not Found! ID: " + creatureId);
			break;
		}
	}

	// as a full quest has just been completed, do some something special to honour the achievement
	private IEnumerator ProcessLandEndAnimation(bool firstCreatureClear)
	{
		Singleton<MapManager>.Instance.MoveToMapView();

		yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.pathCameraMoveTime);

		Debug.Log("DISPLAY THE JOURNEY FINISHED SCREEN HERE!");

		if (firstCreatureClear)
		{
			Singleton<PVPCreatureScreenUIManager>.Instance.JourneyPrepareCompletionEvents();
		}

		battleResultQuestAreaClear.SetActive(false);

		BattleBackButtonPressed();

		yield return null;
	}

	// hide an area clear object after some time
	private IEnumerator HideAreaClearObject(float waitSeconds)
	{
		yield return new WaitForSeconds(waitSeconds);

		battleResultQuestAreaClear.SetActive(false);
	}		
	
	private void InitializeQuestKeysPanel()
	{
		int i = 0;

		// make a list of the key IDs that can be won during each quest
		// is essentially 3 random unowned creature keys from the world
		questDropKeys = new int[3];

		// iterate through each creature to see what the player does not own
		bool isFound = false;
		// Picks the first three creature IDs, in ascending order, that are not in
		// pvpCreatureSlots, stopping once three are found. If fewer than three are unowned, the
		// remaining entries stay 0.
		for (int creatureID = 0; creatureID < SingletonPersistent<GameManager>.Instance.creatureKeyColors.Length; creatureID++)
		{
			isFound = false;

			// iterate through players own keys to see if this creature counts
			for (int d = 0; d < SingletonPersistent<GameManager>.Instance.playerStats.pvpCreatureSlots.Length; d++)
			{
				if (SingletonPersistent<GameManager>.Instance.playerStats.pvpCreatureSlots[d] == creatureID)
				{
					isFound = true;
				}
			}

			// if it's not found, include this in the list
			if (!isFound)
			{
				questDropKeys[i] = creatureID;
				i++;

				if (i >= questDropKeys.Length)
				{
					break;
				}
			}

		}

		creatureName.text = SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID].cardName;
	}

	// update the key UI colors
	public void UpdateQuestKeys()
	{
		// Assumes keyDropImages has at least three entries. questDropKeys has exactly three, so
		// more than three images would index past its end in the loop.
		this.keyDropImages[0].color = Color.gray;
		this.keyDropImages[1].color = Color.gray;
		this.keyDropImages[2].color = Color.gray;

		for (int i = 0; i < keyDropImages.Length; i++)
		{
			// questDropKeys is only filled by InitializeQuestKeysPanel. If that has not run, this
			// reads a null array.
			int keyID = questDropKeys[i];
			int qty = SingletonPersistent<GameManager>.Instance.GetPlayerCreaturePieceCount (keyID, Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID);

			if (qty == 0)
			{
				keyDropImages[i].color = Color.gray;
			}
			else
			{
				keyDropImages[i].color = SingletonPersistent<GameManager>.Instance.creatureKeyColors[keyID];
			}
		}
	}

	public void ActivateQuestKey(int keyIndex)
	{
		for (int i = 0; i < keyDropImages.Length; i++)
		{
			int keyID = questDropKeys[i];
			// Lights only the first image whose key matches keyIndex. A key ID not in
			// questDropKeys changes nothing.
			if (keyID == keyIndex)
			{
				keyDropImages[i].color = SingletonPersistent<GameManager>.Instance.creatureKeyColors[keyIndex];
				break;
			}
		}
	}

	#region PVP Flow

	public void PVPOpponentStartBattle()
	{
		StartCoroutine (PVPOppenentStartBattleAnim ());
	}

	private IEnumerator PVPOppenentStartBattleAnim()
	{
		// The zoom delay only applies to event battles, and only when ZoomIntoBattle returns true.
		if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle && Singleton<HomeScreenBackgroundManager>.Instance.ZoomIntoBattle())
		{
			yield return new WaitForSeconds(Singleton<HomeScreenBackgroundManager>.Instance.delayBeforeBattleStart);
		}

		// turn on the UI for PvP
		PrepareBattle();

		Singleton<Battle3DUIManager>.Instance.PrepareBattle();
		Singleton<Battle3DUIManager>.Instance.Show3DBattleUI(true);

		SingletonPersistent<AudioManager>.Instance.BeginAbilitiesCastingMusic();

		StartCoroutine(StartPvpBattle());
	}

	public IEnumerator PVPOpponentStartBattleTutorial()
	{
		PrepareBattle();

		Singleton<Battle3DUIManager>.Instance.PrepareBattle();
		Singleton<Battle3DUIManager>.Instance.Show3DBattleUI(true);

		SingletonPersistent<AudioManager>.Instance.BeginAbilitiesCastingMusic();

		Singleton<Battle3DUIManager>.Instance.TutorialAnimateCardAppearances();

		// wait until cards have stopped appearing
		while (Singleton<Battle3DUIManager>.Instance.CardsAppearing)
		{
			yield return null;
		}

		// In the tutorial, InBatte is set and the loading screen is turned off only after the
		// cards finish appearing.
		this.currentUIState = BattleUIState.InBatte;
		this.UpdateBattleUI();

		Singleton<LoadingScreenUIManager>.Instance.Loading (false);

		yield return null;
	}
	#endregion

	#region Score System for events
	// add to score, with delay for combo behaviour
	public void AddPointsToScore(int amount, float delay)
	{
		// Points only animate while the score icon is shown. PrepareBattle turns it on only for
		// event battles, so other modes ignore added points.
		if (scoreIcon.activeSelf)
		{
			StartCoroutine(AddPointsAnimation(amount, delay));
		}
	}

	private IEnumerator AddPointsAnimation(int amount, float delay)
	{
		// scoreValue is advanced at once, before the delay, so overlapping combo calls build on
		// each other's totals and none are lost. Each animation still counts from its own starting
		// value.
		int from = scoreValue;
		int to = scoreValue + amount;
		scoreValue += amount;

		while (delay > 0)
		{
			delay -= Time.deltaTime;

			yield return null;
		}

		int value = from;
		float time = 0.5f;
		
		// Counts up over 0.5 seconds. Example: from 40 to 60 at t = 0.25 shows 50. The final
		// assignment makes sure the exact end value is shown.
		for(float t = 0.0f; t < time; t += Time.deltaTime)
		{
			value = (int)Mathf.Lerp(from, to, t / time);
			scoreText.text = value.ToString();
			yield return null;
		}

		scoreText.text = to.ToString();
	}

	#endregion

	#region PVP CreatureFlow

	private IEnumerator StartPvpBattle()
	{
		// The battle starts only once the card appear animation is done, because
		// BattleStartButtonPressed ignores input while CardsAppearing is true.
		while (Singleton<Battle3DUIManager>.Instance.CardsAppearing)
		{
			yield return null;
		}

		BattleStartButtonPressed();
	}
	#endregion

	/// <summary>
	/// Tips are checked in priority order, and the first match sets the text and its button, then
	/// returns. The enhance tip needs a Normal card of rarity 3 or higher below max level and at
	/// least 3000 coins.
	/// </summary>
	public void GetBattleTip()
	{
		battleLoseDeckBuilderButton.SetActive (false);
		battleLoseShopButton.SetActive (false);
		battleLoseEnhanceButton.SetActive (false);

		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.playerFormationCards.Length; i++)
		{
			int id = SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardIndex;

			if (SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardType == CardType.Character
				&& SingletonPersistent<GameManager>.Instance.currentCharacterDeck[id].level < SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(SingletonPersistent<GameManager>.Instance.currentCharacterDeck[id].rarity)
				&& SingletonPersistent<GameManager>.Instance.currentCharacterDeck[id].rarity >= 3
				&& SingletonPersistent<GameManager>.Instance.playerStats.currentCoins >= 3000)
			{
				battleTipMessage = ScriptLocalization.Get("mTipEnhanceCard");
				this.battleTipText.text = battleTipMessage;

				battleLoseEnhanceButton.SetActive (true);

				return;
			}
		}

		// medium cards in the back row should move to the front
		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.formationColumns; i++)
		{
			int id = SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardIndex;

			if (SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardType == CardType.Character
				&& SingletonPersistent<GameManager>.Instance.currentCharacterDeck[id].range == RangeType.Medium)
			{
				battleTipMessage = ScriptLocalization.Get("mTipMediumRangeBack");
				this.battleTipText.text = battleTipMessage;

				battleLoseDeckBuilderButton.SetActive (true);

				return;
			}
		}

		// melee cards with no abilities to the front row
		for (int i = SingletonPersistent<GameManager>.Instance.formationColumns; i < SingletonPersistent<GameManager>.Instance.playerFormationCards.Length; i++)
		{
			int id = SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardIndex;

			if (SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardType == CardType.Character
				&& SingletonPersistent<GameManager>.Instance.currentCharacterDeck[id].ability == -1
				&& SingletonPersistent<GameManager>.Instance.currentCharacterDeck[id].range == RangeType.Short)
			{
				for (int j = 0; j < SingletonPersistent<GameManager>.Instance.formationColumns; j++)
				{
					if (SingletonPersistent<GameManager>.Instance.playerFormationCards[j].cardType == CardType.None)
					{
						battleTipMessage = ScriptLocalization.Get("mTipShortRangeFront");
						this.battleTipText.text = battleTipMessage;

						battleLoseDeckBuilderButton.SetActive (true);

						return;
					}
				}
			}   
		}

		// check card capacity and leftover
		int cardCost = 0;

		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.playerFormationCards.Length; i++)
		{
			if (SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardType == CardType.StackCard)
			{
				cardCost += SingletonPersistent<GameManager>.Instance.GetDeckCostOfStack(SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardQuantity);
			}
			else if (SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardType == CardType.Character)
			{
				// Normal and creature cards index different decks by cardIndex. Stack cards are
				// costed by quantity instead.
				Card card = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardIndex];
				cardCost += card.deckCost;
			}
			else if (SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardType == CardType.Creature)
			{
				Card card = SingletonPersistent<GameManager>.Instance.currentCreatureDeck[SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardIndex];
				cardCost += card.deckCost;
			}
		}

		// Leftover is the capacity for the player level minus the summed cost of the formation.
		// The "put more cards" tip needs at least 10 spare capacity and an empty slot.
		int leftover = SingletonPersistent<GameManager>.Instance.GetMaxDeckCapacity(SingletonPersistent<GameManager>.Instance.playerStats.currentLevel) - cardCost;

		if (leftover >= 10)
		{
			// check if there's any vacant slot. If there is then suggest to put more cards
			for (int i = 0; i < SingletonPersistent<GameManager>.Instance.playerFormationCards.Length; i++)
			{
				if (SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardType == CardType.None)
				{
					battleTipMessage = ScriptLocalization.Get("mTipPutMoreCards");
					this.battleTipText.text = battleTipMessage;

					battleLoseDeckBuilderButton.SetActive (true);

					return;
				}
			}
		}

		// always take to new pack
		battleLoseShopButton.SetActive (true);

		battleTipMessage = ScriptLocalization.Get("mTipBuyCards");
		this.battleTipText.text = battleTipMessage;

	}

	public void EveryPlayShareButtonPressed()
	{
		// The loading screen is shown first and turned off after 0.5 seconds by a delayed invoke,
		// covering the time before the share interface appears.
		Singleton<LoadingScreenUIManager>.Instance.Loading(true); // this will be counteracted by the function below after a delay, as every play comes with a weird delay
		Invoke("TurnOffLoadingForEveryPlayShareButtonPressed", 0.5f);

		SingletonPersistent<EveryPlayManager>.Instance.ShowShareInterface();
	}

	public void TurnOffLoadingForEveryPlayShareButtonPressed()
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
	}

	public void TurnOffEveryPlayButtons()
	{
		everyPlayEventShareButton.gameObject.SetActive (false);
		everyPlayEventWinShareButton.gameObject.SetActive (false);
		everyPlayShareButton.gameObject.SetActive (false);
	}

	#region Applovin

	public void AppLovinShowRewardAdButtonPressed()
	{
		SingletonPersistent<AdvertisingManager>.Instance.ShowAdvertisementForReward();
	}

	public void AppLovinLoadRewardAdButtonPressed()
	{
	}

	#endregion

	// accessor to get the battle UI state
	public BattleUIState GetUIState()
	{
       return currentUIState;
	}
}
