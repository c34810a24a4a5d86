/*
 * Drives the event screens: a ranking panel, a reward-tier panel with a list of PvP opponents, a
 * leaderboard panel and an energy refill prompt. The Daily and Weekly tab buttons ask GameManager
 * for the player's rank and pass a callback that hides the loading screen and rebuilds the reward
 * panel for that event type. That rebuild works out when the event ends and stores the result in
 * secondsToEventOver and timeToEventOver, which Update then counts down while a panel is open.
 * lastSelectedEventType records the tab last chosen, so later refreshes and the leaderboard use
 * the same event. Battles start from an opponent row and pass an energy check and a formation
 * check before a coroutine requests the match from GameManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class EventScreenUIManager : Singleton<EventScreenUIManager> {

	[Header("Panels")]
	public GameObject rankingPanel;
	public GameObject rewardPanel;

	public GameObject leaderboardPanel;

	//Tab Panels
	public GameObject eventRefillEnergyPromptPanel;

	[Header("Ranking Panel")]
	public Text dailyRank;
	public Text dailyScore;
	public Text dailyTier;
	public Text dailyTierRanks;
	public Text dailyReward1Text;
	public Image dailyReward1Image;
	public Text dailyReward2Text;
	public Image dailyReward2Image;
	public Text dailyEndsInText;

	public Text weeklyRank;
	public Text weeklyScore;
	public Text weeklyTier;
	public Text weeklyTierRanks;
	public Text weeklyReward1Text;
	public Image weeklyReward1Image;
	public Text weeklyReward2Text;
	public Image weeklyReward2Image;
	public Text weeklyEndsInText;

	[Header("Reward List Panel")]

	public GridLayoutGroup eventRewardInfoLayoutGroup;
	public GameObject eventRewardItemPrefab;

	public ScrollRect rewardPanelScrollRect;

	public Text eventNameText;
	public Text timeCounterHoursText;
	public Text timeCounterMinutesText;
	public Text timeCounterSecondsText;
	public Text timeLeftText;

	public Text playerScoreText;
	public Text playerTierText;

	public Text highScoreText;

	public Text nextUpdateText;

    /// <summary>
    /// Reward rows built by PopulateRewardScreen. It stays null until the first build, and
    /// ClearRewardList destroys the rows and empties it.
    /// </summary>
    private List<GameObject> eventRewardsItemsList;

	public GameObject eventPlayerItemPrefab;
	public GridLayoutGroup eventPlayerGrid;
	public ScrollRect eventPlayerScrollRect;

	/// <summary>
	/// Opponent rows from the latest download. Each download callback replaces this list, and
	/// ClearPlayersList destroys the rows.
	/// </summary>
	private List<GameObject> eventPlayerList;

	private List<GameObject> leaderboardEntryObjects;

	/// <summary>
	/// The five rows made in Start. ShowLeaderboardScreen reuses them, filling or hiding each one,
	/// and never makes new rows.
	/// </summary>
	private List<LeaderboardEntryItem> leaderboardEntries;

	public GameObject leaderboardEntryPrefab;
	public GameObject leaderboardEntryGrid;

	[Header("Bottom Buttons")]
	public Image dailyButtonImage;
	public Sprite dailyButtonOn;
	public Sprite dailyButtonOff;
	public Text dailyButtonText;

	public Image weeklyButtonImage;
	public Sprite weeklyButtonOn;
	public Sprite weeklyButtonOff;
	public Text weeklyButtonText;

	/// <summary>
	/// Seconds until the current event ends. PopulateEventRewardsPanel sets it, and Update
	/// subtracts frame time from it only while the reward or ranking panel is active. At zero or
	/// below, the timers show an ended state.
	/// </summary>
	public double secondsToEventOver;
	/// <summary>
	/// Whole-second view of secondsToEventOver, rebuilt from it each frame. It stays at its default
	/// of zero until the first reward panel build.
	/// </summary>
	private TimeSpan timeToEventOver;

    [Header("Help Boxes")]
    public HelpBoxItemComponents[] helpBoxItems;

	/// <summary>
	/// Set from outside through SetLastPlayerBattled and read by FightPreviousPVPOpponent. It is
	/// null until set.
	/// </summary>
	private PVPOpponent lastPlayerBattled;

	/// <summary>
	/// Set to Daily in Start and changed by the tab callbacks. ShowEventRewardsListPanel and
	/// ShowLeaderboardScreen read it to pick the event.
	/// </summary>
	public EventTypes lastSelectedEventType;

	public float vertNormPos = 1;

	[Header("Leaderboard Screen")]
	public int entryDisplayLimit = 5;

	void Start () {
		// Both lists must exist before PopulateTestEntries adds to them.
		leaderboardEntryObjects = new List<GameObject> ();
		leaderboardEntries = new List<LeaderboardEntryItem> ();
		lastSelectedEventType = EventTypes.Daily;
		PopulateTestEntries ();
	}

	/// <summary>
	/// Makes five leaderboard rows with generated names "This is 0" to "This is 4", a random leader
	/// card id from 0 to 99 (the int overload of Random.Range excludes 100), ranks 1 to 5 and
	/// scores 10000, 9000, 8000, 7000 and 6000. ShowLeaderboardScreen later overwrites these rows
	/// or hides them.
	/// </summary>
	public void PopulateTestEntries(){
		for (int i = 0; i < 5; i++) {
			GameObject entryObject = Instantiate (leaderboardEntryPrefab);
			// SetParent keeps the world transform here, which can change the local scale under a
			// scaled canvas, so the scale is reset to one on the next line.
			entryObject.transform.SetParent (leaderboardEntryGrid.transform);
			entryObject.transform.localScale = Vector3.one;
			leaderboardEntryObjects.Add (entryObject);
			LeaderboardEntryItem e = entryObject.GetComponent<LeaderboardEntryItem> ();
			Player p = new Player ();
			p.playerName = "This is " + i;
			p.leaderCardID = UnityEngine.Random.Range (0, 100);
			e.PopulateLeaderboardEntry (i + 1, p, 10000 - (i * 1000));
			leaderboardEntries.Add (e);
		}
	}

	public void SetLastPlayerBattled(PVPOpponent p){
		lastPlayerBattled = p;
	}

	void Update () {
    //Event over timer
		if (rewardPanel.activeSelf) {

			if (secondsToEventOver > 0) {
				// The counters show last frame's timeToEventOver, and the value is decremented and
				// rebuilt only afterwards.
				timeCounterHoursText.text = timeToEventOver.Hours.ToString ("00");
				timeCounterMinutesText.text = timeToEventOver.Minutes.ToString ("00");
				timeCounterSecondsText.text = timeToEventOver.Seconds.ToString ("00");
				secondsToEventOver -= Time.deltaTime;

                // The cast drops the fraction, so 59.7 seconds becomes 59. The TimeSpan is rebuilt
                // from the float each frame and is never decremented itself.
                timeToEventOver = new TimeSpan(0, 0, (int)secondsToEventOver);
                // Only the days case puts a number in the text. The counters above use the Hours,
                // Minutes and Seconds parts, so 2 days and 5 hours reads "2" plus the days string,
                // with the hours counter at 05.
                if (timeToEventOver.TotalDays >= 1f) {
					timeLeftText.text = timeToEventOver.Days + " " + ScriptLocalization.Get ("hDaysRemain");
				} else if (timeToEventOver.TotalHours >= 1f) {
					timeLeftText.text = ScriptLocalization.Get ("hHoursRemain");
				} else if (timeToEventOver.TotalMinutes >= 1f) {
					timeLeftText.text = ScriptLocalization.Get ("hMinutesRemain");
				} else {
					timeLeftText.text = ScriptLocalization.Get ("hSecondsRemain");
				}

			} else {
				timeCounterHoursText.text = "00";
                timeCounterMinutesText.text = "00";
                timeCounterSecondsText.text = "00";
                timeLeftText.text = ScriptLocalization.Get ("hEventComplete");
			}
		} else if (rankingPanel.activeSelf) {
        //Event over timer
			if (secondsToEventOver > 0) {
				// The daily and weekly ranking texts share this one countdown, which was set up by
				// the last reward panel build for whichever event type that was.
				dailyEndsInText.text = "(Ends in " + timeToEventOver.Hours.ToString ("00") + "h " + timeToEventOver.Minutes.ToString ("00") + "m " + timeToEventOver.Seconds.ToString ("00") + "s)";
				secondsToEventOver -= Time.deltaTime;
                timeToEventOver = new TimeSpan(0, 0, (int)secondsToEventOver);
			} else {
				dailyEndsInText.text = ScriptLocalization.Get("hEventComplete");
			}
			string days = string.Empty;
			// The weekday comes from UtcNow shifted back 7 hours, not from eventTimeOffset, which
			// set the countdown. On Thursday this gives "3d " before today's remaining time. On
			// Sunday no case matches, so days stays empty.
			switch (DateTime.UtcNow.AddHours (-7).DayOfWeek) {
			case DayOfWeek.Monday:
				days = "6d ";
				break;
			case DayOfWeek.Tuesday:
				days = "5d ";
				break;
			case DayOfWeek.Wednesday:
				days = "4d ";
				break;
			case DayOfWeek.Thursday:
				days = "3d ";
				break;
			case DayOfWeek.Friday:
				days = "2d ";
				break;
			case DayOfWeek.Saturday:
				days = "1d ";
				break;
			}

			// This runs even after the countdown ends and uses the last timeToEventOver, so the
			// weekly text keeps its final values.
			weeklyEndsInText.text = "(Ends in " + days + timeToEventOver.Hours.ToString ("00") + "h " + timeToEventOver.Minutes.ToString ("00") + "m " + timeToEventOver.Seconds.ToString ("00") + "s)";
		}

	}

	void LateUpdate () {
		if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene) {
			if (Input.GetKeyDown (KeyCode.Escape)) {
				// Both panels take the same route home through EventScreenBackButtonPressed. That
				// route does not call ClearRewardList, so the reward rows stay until the next
				// rebuild.
				if (rewardPanel.activeSelf || rankingPanel.activeSelf) {
					EventScreenBackButtonPressed ();
				}
			}
		}
	}

	void OnEnable () {
		// The subscription is paired with the removal in OnDisable, so a disabled manager gets no
		// connection callbacks.
		GameManager.onIsConnected += ConnectionStatusChanged;
	}

	void OnDisable () {
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}

	/// <summary>
	/// On a disconnect, whichever panel is open is closed. The ranking panel is checked first, and
	/// the reward panel goes through its own back handler so its rows are cleared.
	/// </summary>
	private void ConnectionStatusChanged (bool isConnected) {
		if (!isConnected) {
			if (rankingPanel.activeSelf) {
				EventScreenBackButtonPressed ();
			} else if (rewardPanel.activeSelf) {
				RewardEventScreenBackButtonPressed ();
			}
		}
	}

	/// <summary>
	/// Callback for a rank request. It reuses lastSelectedEventType, so a refresh keeps the tab
	/// that was last chosen.
	/// </summary>
	public void ShowEventRewardsPanelFromOnComplete () {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		PopulateEventRewardsPanel (lastSelectedEventType);
	}

	public void ShowDailyEventPanelFromOnComplete () {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		// Records the tab before the rebuild so that later refreshes and the leaderboard follow
		// it.
		lastSelectedEventType = EventTypes.Daily;
		PopulateEventRewardsPanel (EventTypes.Daily);
	}

	public void ShowWeeklyEventPanelFromOnComplete () {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		lastSelectedEventType = EventTypes.Weekly;
		PopulateEventRewardsPanel (EventTypes.Weekly);
	}

	public void PopulateEventOpponentsListFromOnComplete () {
		PopulateRewardsScreenPlayersList (SingletonPersistent<GameManager>.Instance.currentPVPOpponents);
	}

	public void ShowEventRewardsListPanel (bool show, EventTypes _eventType) {
		//Destroy All Clones
		rewardPanel.SetActive (show);
		if (show) {
			// GetComponentsInChildren includes the grid's own RectTransform, so the check skips it
			// and destroys only the opponent rows under it.
			var oldEvents = eventPlayerGrid.transform.GetComponentsInChildren<RectTransform> ();
			foreach (var old in oldEvents) {
				if (old.gameObject != eventPlayerGrid.gameObject) {
					Destroy (old.gameObject);
				}
			}
			Singleton<HUDUIManager>.Instance.RefreshPVPEnergy ();
		
			// The rank request and the opponent download each finish through their own callback.
			// One rebuilds the reward panel and the other fills the opponent grid, so neither
			// waits for the other.
			SingletonPersistent<GameManager>.Instance.RequestPlayerRank (lastSelectedEventType, ShowEventRewardsPanelFromOnComplete);
			SingletonPersistent<GameManager>.Instance.DownloadPVPOpponents (PopulateEventOpponentsListFromOnComplete);
		} else {
			// Hiding the panel also empties GameManager's opponent array through ClearPlayersList.
			ClearPlayersList ();
		}
	}

	private void PopulateEventRewardsPanel (EventTypes _eventType) {
		switch (_eventType) {
		case EventTypes.Daily:
			eventNameText.text = "Daily Event";
			playerScoreText.text = SingletonPersistent<GameManager>.Instance.playerStats.dailyEventScore.ToString ();

			// A tier of 0 means the player has no tier. Any other number is looked up with
			// GetEventReward for its display name.
			if (SingletonPersistent<GameManager>.Instance.playerStats.dailyEventTier == 0) {
				playerTierText.text = "No Tier";
			} else {
				playerTierText.text = SingletonPersistent<GameManager>.Instance.GetEventReward (EventTypes.Daily, SingletonPersistent<GameManager>.Instance.playerStats.dailyEventTier).displayName;
			}
			if (SingletonPersistent<GameManager>.Instance.dailyTotalEventPlayers > 0) {
				highScoreText.text = SingletonPersistent<GameManager>.Instance.dailyEventFirstPlacePlayerName + ": " + SingletonPersistent<GameManager>.Instance.dailyEventFirstPlaceScore.ToString ();
			} else {
				highScoreText.text = "None";
			}
			dailyButtonImage.sprite = dailyButtonOn;
			dailyButtonText.color = Singleton<UIManager>.Instance.categoryButtonOnStateColor;
			weeklyButtonImage.sprite = weeklyButtonOff;
			weeklyButtonText.color = Singleton<UIManager>.Instance.categoryButtonOffStateColor;
			// Placeholder text until Update picks the wording from the remaining time.
			timeLeftText.text = ScriptLocalization.Get ("hHoursRemain");
			break;
		case EventTypes.Weekly:
			eventNameText.text = "Weekly Event";
			playerScoreText.text = SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventScore.ToString ();
			if (SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventTier == 0) {
				playerTierText.text = "No Tier";
			} else {
				playerTierText.text = SingletonPersistent<GameManager>.Instance.GetEventReward (EventTypes.Weekly, SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventTier).displayName;
			}
			if (SingletonPersistent<GameManager>.Instance.weeklyTotalEventPlayers > 0) {
				highScoreText.text = SingletonPersistent<GameManager>.Instance.weeklyEventFirstPlacePlayerName + ": " + SingletonPersistent<GameManager>.Instance.weeklyEventFirstPlaceScore.ToString ();
			} else {
				highScoreText.text = "None";
			}

			dailyButtonImage.sprite = dailyButtonOff;
			dailyButtonText.color = Singleton<UIManager>.Instance.categoryButtonOffStateColor;
			weeklyButtonImage.sprite = weeklyButtonOn;
			weeklyButtonText.color = Singleton<UIManager>.Instance.categoryButtonOnStateColor;
			break;
		}
		secondsToEventOver = 0;
		DateTime dtNow = DateTime.UtcNow;
		// The end time is 23:59:59 on the date shifted by eventTimeOffset hours from UTC. The
		// daily event ends that same day.
		DateTime ptNow = dtNow.AddHours (SingletonPersistent<GameManager>.Instance.eventTimeOffset);
		DateTime eventTimeOver = new DateTime (ptNow.Year, ptNow.Month, ptNow.Day, 23, 59, 59);
		if (_eventType == EventTypes.Weekly) {
			// The weekly end is moved forward to the coming Sunday. Wednesday adds 4 days, and
			// Sunday adds none, so the event ends that night.
			switch (eventTimeOver.DayOfWeek) {
			case DayOfWeek.Monday:
				eventTimeOver = eventTimeOver.AddDays(6);
				break;
			case DayOfWeek.Tuesday:
				eventTimeOver = eventTimeOver.AddDays(5);
				break;
			case DayOfWeek.Wednesday:
				eventTimeOver = eventTimeOver.AddDays(4);
				break;
			case DayOfWeek.Thursday:
				eventTimeOver = eventTimeOver.AddDays(3);
				break;
			case DayOfWeek.Friday:
				eventTimeOver = eventTimeOver.AddDays(2);
				break;
			case DayOfWeek.Saturday:
				eventTimeOver = eventTimeOver.AddDays(1);
				break;
			}

			timeLeftText.text = ScriptLocalization.Get ("hDaysRemain");
		}
		// Both times are on the same shifted clock, so the offset cancels out. At a shifted
		// 22:30:00 the result is 1h 29m 59s, or 5399 seconds.
		timeToEventOver = eventTimeOver - ptNow;
		secondsToEventOver = timeToEventOver.TotalSeconds;

		// Before the next sort is due, the text counts down to one minute after that sort. Only
		// the Minutes part is shown, so any whole hours are dropped.
		if (DateTime.Compare (DateTime.UtcNow, SingletonPersistent<GameManager>.Instance.lastEventSort.AddMinutes (SingletonPersistent<GameManager>.Instance.eventSortingInterval)) < 0) {
			DateTime nextSortTime = SingletonPersistent<GameManager>.Instance.lastEventSort.AddMinutes (SingletonPersistent<GameManager>.Instance.eventSortingInterval + 1);
			TimeSpan timeToNextSort = nextSortTime - DateTime.UtcNow;
			nextUpdateText.text = "in " + timeToNextSort.Minutes.ToString () + "m";
		} else {
			// Once the sort time has passed, the text estimates the wait from the clock minute.
			// With an interval of 15 at minute 37, 37 % 15 = 7 and |7 - 15| = 8, giving "in 8m". A
			// minute that divides evenly shows the full 15. The interval must not be zero, because
			// it is the divisor.
			int minutesToSubtract = DateTime.UtcNow.Minute % SingletonPersistent<GameManager>.Instance.eventSortingInterval;
			minutesToSubtract = Mathf.Abs (minutesToSubtract - SingletonPersistent<GameManager>.Instance.eventSortingInterval);
			nextUpdateText.text = "in " + minutesToSubtract.ToString () + "m";
		}

		// The reward rows are built last, after the header texts and the countdown are set.
		PopulateRewardScreen (_eventType);
	}

	private void PopulateRewardsScreenPlayersList (PVPOpponent[] players) {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        // A null array shows an error message and builds no rows. An empty array builds no rows
        // and shows no message.
        if (players == null) {
			Debug.LogError ("Error: PopulateRewardsScreenPlayerList - players is NULL. Displaying no players to battle...");
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel (true, "Cannot find any players. Please try again later.", false);
		} else {
			eventPlayerList = new List<GameObject> ();
			for (int i = 0; i < players.Length; i++) {
				GameObject playerEventObject = Instantiate (eventPlayerItemPrefab);
			    // Passing false keeps the prefab's local layout values, so the grid lays the row
			    // out.
			    playerEventObject.transform.SetParent (eventPlayerGrid.transform, false);
			    PVPPlayerEntryItem component = playerEventObject.GetComponent <PVPPlayerEntryItem> ();
			    component.AssignPlayer (players [i]);
				eventPlayerList.Add (playerEventObject);
            }
		}
	}	

	/// <summary>
	/// Builds one row per reward of the event type. Score thresholds are read from GameManager's
	/// lowest-score-by-tier array, which is indexed by the tier number, not by the row's position
	/// in the list.
	/// </summary>
	private void PopulateRewardScreen (EventTypes _eventType) {
		ClearRewardList ();
		List<EventReward> rewardList = SingletonPersistent<GameManager>.Instance.GetEventRewardsByEventType(_eventType);

        eventRewardsItemsList = new List<GameObject>();

        long milli = DateTime.Now.Ticks;

        int playersScore = 0;
		int tierPoints = 0;
		for (int i = 0; i < rewardList.Count; i++) {
			GameObject rewardItem = Instantiate (eventRewardItemPrefab);
			rewardItem.transform.SetParent(eventRewardInfoLayoutGroup.transform, false);
			EventRewardListItem rewardItemComponent = rewardItem.GetComponent<EventRewardListItem> ();
			bool hasPlayerTier = false;
			rewardItemComponent.isCurrentTier = false;
			switch (_eventType) {
			case EventTypes.Daily:
			    int playersTier = SingletonPersistent<GameManager>.Instance.playerStats.dailyEventTier;
				// With no tier, every row shows its tier's lowest score and hides its progress
				// bar.
				if (playersTier == 0) {
					rewardItemComponent.progressBar.enabled = false;
					rewardItemComponent.pointsTillNextTierText.text = SingletonPersistent<GameManager>.Instance.dailyLowestScoreByTier [rewardList [i].tier].ToString ();
				} else if (SingletonPersistent<GameManager>.Instance.dailyTotalEventPlayers > 0) {
					int[] dailyLowestScore = SingletonPersistent<GameManager>.Instance.dailyLowestScoreByTier;
					rewardItemComponent.pointsTillNextTierText.text = dailyLowestScore [rewardList [i].tier].ToString ();
					// The player's own tier: tierPoints is this tier's lowest score, and
					// playersScore is the lowest score of the previous list entry's tier, or this
					// tier's own score for tier 1.
					if (rewardList [i].tier == playersTier) {
						rewardItemComponent.isCurrentTier = hasPlayerTier = true;
						tierPoints = dailyLowestScore[rewardList[i].tier];
						if (rewardList [i].tier == 1) {
							playersScore = tierPoints; //player's score is the score of the first tier
						} else {
							// This uses the entry before it in the list, so the list order decides
							// which threshold becomes the ceiling of the bar.
							playersScore = dailyLowestScore[rewardList[i - 1].tier];
						}
					} else if (rewardList [i].tier > playersTier && dailyLowestScore.Count() > i) {
					    SetScaleForProgressBar (rewardItemComponent, dailyLowestScore [rewardList [i].tier], dailyLowestScore [rewardList [i].tier]);
					} else {
						rewardItemComponent.progressBar.enabled = false;
					}
				    // The lowest score is written here, and the hasPlayerTier block below replaces
				    // it with the player's name.
				    rewardItemComponent.nameText.text = dailyLowestScore [rewardList [i].tier].ToString ();
				} else {
					// With nobody in the event, each row shows "0", an empty name and no bar.
					rewardItemComponent.pointsTillNextTierText.text = "0";
					rewardItemComponent.nameText.text = string.Empty; 
					rewardItemComponent.progressBar.enabled = false;
				}
				break;
			case EventTypes.Weekly:
			    int playersWeeklyTier = SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventTier;
				if (playersWeeklyTier == 0) {
					rewardItemComponent.progressBar.enabled = false;
					rewardItemComponent.pointsTillNextTierText.text = SingletonPersistent<GameManager>.Instance.weeklyLowestScoreByTier [rewardList [i].tier].ToString ();
				} else if (SingletonPersistent<GameManager>.Instance.weeklyTotalEventPlayers > 0) {
					int[] weeklyLowestScore = SingletonPersistent<GameManager>.Instance.weeklyLowestScoreByTier;
					rewardItemComponent.pointsTillNextTierText.text = weeklyLowestScore [rewardList [i].tier].ToString ();

					if (rewardList [i].tier == playersWeeklyTier) {
						rewardItemComponent.isCurrentTier = hasPlayerTier = true;
						tierPoints = weeklyLowestScore[rewardList[i].tier];
						if (rewardList [i].tier == 1) {
							playersScore = tierPoints; //player's score is the score of the first tier
						} else {
							playersScore = weeklyLowestScore[rewardList[i - 1].tier];
						}
					} else if (rewardList [i].tier > playersWeeklyTier && weeklyLowestScore.Count() > i) {
						SetScaleForProgressBar (rewardItemComponent, weeklyLowestScore [rewardList [i].tier], weeklyLowestScore [rewardList [i].tier]);
					} else {
					    rewardItemComponent.progressBar.enabled = false;
					}
				    rewardItemComponent.nameText.text = weeklyLowestScore [rewardList [i].tier].ToString ();
				} else {
					rewardItemComponent.pointsTillNextTierText.text = "0";
					rewardItemComponent.nameText.text = string.Empty; 
				    rewardItemComponent.progressBar.enabled = false;
				}
				break;
			}

			if (hasPlayerTier) {
			    rewardItemComponent.currentTierImage.enabled = true;
			    rewardItemComponent.nameText.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName;
				int actualPlayerScore = 0;
				if (_eventType == EventTypes.Daily) {
					actualPlayerScore = SingletonPersistent<GameManager>.Instance.playerStats.dailyEventScore;
				} else {
					actualPlayerScore = SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventScore;
				}
				// The values are equal for tier 1, or when two tiers share a threshold. The bar is
				// then filled from the player's own score and the points text is hidden.
				if (playersScore == tierPoints) {
					rewardItemComponent.pointsTillNextTierText.enabled = false;
					SetScaleForProgressBar (rewardItemComponent, actualPlayerScore, actualPlayerScore);
				} else {
					// Example: own tier lowest 500, previous entry's tier lowest 800, player score
					// 650. Max is 300 and current is 150, so the bar is at 0.5.
					int maxPoints = playersScore - tierPoints;
					int currentPoints = actualPlayerScore - tierPoints;
					SetScaleForProgressBar (rewardItemComponent, currentPoints, maxPoints);
				}
			} else {
			    rewardItemComponent.currentTierImage.enabled = false;
			}

			rewardItemComponent.tierText.text = rewardList [i].tier.ToString ();
			// A percent of 0 shows the localized top-player label. Any other value shows the top
			// label followed by the percent and "%".
			if(rewardList[i].percent == 0){
				rewardItemComponent.percentText.text = ScriptLocalization.Get("hTopPlayer");
			} else {
				rewardItemComponent.percentText.text = ScriptLocalization.Get("hTop") + " " + rewardList [i].percent.ToString () + "%";
			}
			// This runs after the bar scale is set, because SetRewardTextAndImage reads that scale
			// to decide whether to colour the bar.
			SetRewardTextAndImage (rewardList [i], _eventType, rewardItemComponent);
		    eventRewardsItemsList.Add (rewardItem);
		}

		int playersTierNum = 0;
		if (_eventType == EventTypes.Daily) {
			playersTierNum = SingletonPersistent<GameManager>.Instance.playerStats.dailyEventTier;
		} else {
			playersTierNum = SingletonPersistent<GameManager>.Instance.playerStats.weeklyEventTier;
		}

		// Scrolls so the player's tier is in view. Tier 1 of 5 gives 0 and tier 5 gives
		// (5-1)/(5-1) = 1; no tier, or a single entry, stays at the start.
		rewardPanelScrollRect.horizontalNormalizedPosition = rewardList.Count > 1 ? Mathf.Clamp01((playersTierNum - 1f) / (rewardList.Count - 1f)) : 0f;

	}

    /// <summary>
    /// Current at or above max gives a full bar and hides the points text, and this branch is
    /// checked first, so 0 and 0 also gives a full bar. Otherwise zero or less collapses the bar,
    /// and anything else scales x by current over max: 300 of 1200 gives 0.25.
    /// </summary>
    private void SetScaleForProgressBar (EventRewardListItem listItem, int currentPoints, int maxPoints) {
        if (currentPoints >= maxPoints || currentPoints == maxPoints) {
            listItem.pointsTillNextTierText.enabled = false;
            listItem.progressBar.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        } else if (currentPoints <= 0) {
            listItem.progressBar.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
        } else {
            float t = (float)currentPoints / (float)maxPoints;
            listItem.progressBar.transform.localScale = new Vector3 (t, 1.0f, 1.0f);
        }
	}

	/// <summary>
	/// With players in the event, a tier of 0 leaves the tier text blank and a rank of 0 or less
	/// shows "---" and no score. With nobody in the event, the tier shows "N/A" and both rewards
	/// are hidden.
	/// </summary>
	public void SetRankingText (EventTypes _eventType, int _totalEventPlayers, int playersRank, int _playersTierNumber, int _playersScore, Text _tierText, Text _rankText, Text _scoreText, Text _reward1Text, Text _reward2Text, Image _reward1Image, Image _reward2Image) {
		if (_totalEventPlayers > 0) {
			
			if(_playersTierNumber != 0){
				_tierText.text = _playersTierNumber.ToString ();
			} else {
				_tierText.text = string.Empty;
			}

		    EventReward tier = SingletonPersistent<GameManager>.Instance.GetEventReward(_eventType, _playersTierNumber);

			if (playersRank > 0) {
				_rankText.text = playersRank.ToString ();
				_scoreText.text = _playersScore.ToString ();
			} else {
				_rankText.text = "---";
				_scoreText.text = string.Empty;
			}
		} else {
			_tierText.text = "N/A";
			_reward1Text.enabled = _reward2Text.enabled = false;
			_reward1Image.gameObject.SetActive (false);
			_reward2Image.gameObject.SetActive (false);
			_rankText.text = "---";
			_scoreText.text = string.Empty;
		}
	}

	/// <summary>
	/// Rank 1 is forced to 100 percent. The first reward in list order whose 100 minus percent is
	/// at or below the player's percentage wins. For example, percent 10 sets a threshold of 90, so
	/// 92 matches it. If none match, the result is 0.
	/// </summary>
	private int SetTierNumbers(float _playersTierPercentage, int _eventRank, EventTypes _eventType){
		if (_eventRank == 1) {
			_playersTierPercentage = 100;
		}
		List<EventReward> rewardList = SingletonPersistent<GameManager>.Instance.GetEventRewardsByEventType (_eventType);
		for (int i = 0; i < rewardList.Count; i++) {
			if (_playersTierPercentage >= (100 - rewardList [i].percent)) {
				return rewardList [i].tier;
			}
		}
		return 0;
	}	

	public void SetRewardTextAndImage (EventReward _eventRewardItem, EventTypes _eventType, EventRewardListItem _listItem) {
		// A null reward leaves the row unchanged.
		if (_eventRewardItem != null) {
			string ticketText = ScriptLocalization.Get ("mZero");
			if(_eventRewardItem.ticketValue != 0){
				// The counts 1 to 10 use localized words. Other non-zero counts are shown as
				// digits, and 0 keeps the mZero text.
				switch(_eventRewardItem.ticketValue){
				case 1:
					ticketText = ScriptLocalization.Get ("mOne");
					break;
				case 2:
					ticketText = ScriptLocalization.Get ("mTwo");
					break;
				case 3:
					ticketText = ScriptLocalization.Get ("mThree");
					break;
				case 4:
					ticketText = ScriptLocalization.Get ("mFour");
					break;
				case 5:
					ticketText = ScriptLocalization.Get ("mFive");
					break;
				case 6:
					ticketText = ScriptLocalization.Get ("mSix");
					break;
				case 7:
					ticketText = ScriptLocalization.Get ("mSeven");
					break;
				case 8:
					ticketText = ScriptLocalization.Get ("mEight");
					break;
				case 9:
					ticketText = ScriptLocalization.Get ("mNine");
					break;
				case 10:
					ticketText = ScriptLocalization.Get ("mTen");
					break;
				default:
					ticketText = _eventRewardItem.ticketValue.ToString();
					break;
				}
			}
			_listItem.reward1Text.text = ticketText;

		    // The enum value picks the colours and the ticket sprite. TicketType.None uses index
		    // 5, so the colour and sprite arrays must cover index 5 and every enum value.
		    int ticketInt = (int)_eventRewardItem.ticketType;
		    if (_eventRewardItem.ticketType == TicketType.None) {
		        ticketInt = 5;
                }
            //Points Earned text
            _listItem.pointsIcon.color = Singleton<UIManager>.Instance.ticketTextColors[ticketInt];

            //Ticket Reward text
            _listItem.reward1Text.color = Singleton<UIManager>.Instance.ticketTextColors[ticketInt];
            _listItem.reward1TextShadow.effectColor = Singleton<UIManager>.Instance.ticketTextShadowColors[ticketInt];
            _listItem.ticketImage.sprite = _listItem.ticketSprites [ticketInt];
            
            //Heads/Candy text
            _listItem.reward2Text.color = Singleton<UIManager>.Instance.ticketTextColors[ticketInt];
            _listItem.reward2TextShadow.effectColor = Singleton<UIManager>.Instance.ticketTextShadowColors [ticketInt];

            //Points till Next Tier Text
            _listItem.pointsTillNextTierText.color = Singleton<UIManager>.Instance.ticketTextColors[ticketInt];
            _listItem.pointsTillNextTierShadow.effectColor = Singleton<UIManager>.Instance.ticketTextShadowColors[ticketInt];

		    // The bar is coloured only when it is visible and the reward has tickets. Any
		    // exception here is swallowed, so the reward text below is still set.
		    try {
                if (_listItem.progressBar.transform.localScale.x > 0.0f && _eventRewardItem.ticketValue != 0) {
                    _listItem.setProgressBarColor(Singleton<UIManager>.Instance.ticketProgressBarColors[ticketInt]);
                }
            } catch { }

			// Fish heads take priority over candy. If neither is set, the second reward text is
			// disabled.
			if(_eventRewardItem.fishheadValue != 0){
				_listItem.reward2Text.text = _eventRewardItem.fishheadValue.ToString();
			} else if(_eventRewardItem.candyValue != 0){
		        _listItem.reward2Text.text = _eventRewardItem.candyValue.ToString ();
			} else {
				_listItem.reward2Text.enabled = false;
			}
		}
	}

	public void ShowLeaderboardScreen(bool show){
		leaderboardPanel.SetActive (show);
		if (show) {
			// A row per reward tier of the event on screen: the rank, name and score of the tier's
			// lowest entry, from the last rank download. Rows past the tiers are hidden.
			GameManager gm = SingletonPersistent<GameManager>.Instance;
			bool daily = lastSelectedEventType == EventTypes.Daily;
			string[] users = daily ? gm.dailyLowestUsersByTier : gm.weeklyLowestUsersByTier;
			int[] ranks = daily ? gm.dailyLowestRankByTier : gm.weeklyLowestRankByTier;
			int[] scores = daily ? gm.dailyLowestScoreByTier : gm.weeklyLowestScoreByTier;
			for (int i = 0; i < leaderboardEntries.Count; i++) {
				// Row i shows tier i + 1, so slot 0 of each array is skipped. If users has length
				// 4, rows 0 to 2 show tiers 1 to 3 and rows 3 and 4 are hidden. ranks and scores
				// are indexed the same way, so they must be at least as long as users.
				bool filled = users != null && i + 1 < users.Length && !string.IsNullOrEmpty (users [i + 1]);
				leaderboardEntries [i].gameObject.SetActive (filled);
				if (filled) {
					Player p = new Player ();
					p.playerName = users [i + 1];
					leaderboardEntries [i].PopulateLeaderboardEntry (ranks [i + 1], p, scores [i + 1]);
				}
			}
		}
	}

	private void ClearRewardList () {
		if (eventRewardsItemsList != null && eventRewardsItemsList.Count > 0) {
			foreach (GameObject rewardItem in eventRewardsItemsList) {
				Destroy (rewardItem);
			}
			eventRewardsItemsList.Clear ();
		}
	}

	/// <summary>
	/// This runs only when rows exist, so GameManager's opponent array is reset to an empty one
	/// only in that case.
	/// </summary>
	private void ClearPlayersList () {
		if (eventPlayerList != null && eventPlayerList.Count > 0) {
			foreach (GameObject playerEventObject in eventPlayerList) {
				Destroy (playerEventObject);
			}
			eventPlayerList.Clear();
			SingletonPersistent<GameManager>.Instance.currentPVPOpponents = new PVPOpponent[0];
		}
	}

	public void RewardEventScreenBackButtonPressed () {
		// The rows are destroyed before the screen changes, so the next build starts from an empty
		// grid.
		ClearRewardList ();
		Singleton<UIManager>.Instance.ChangeUIState (UIStateType.Home, true, true, null);
	}

	public void LeaderboardEventScreenBackButtonPressed(){
		leaderboardPanel.SetActive (false);
	}

	public void EventScreenBackButtonPressed () {
		Singleton<UIManager>.Instance.ChangeUIState (UIStateType.Home, true, true, null);
	}

	/// <summary>
	/// The button is null, so StartPVPBattle skips the flash delay. SetLastPlayerBattled must have
	/// run first, because the key of the saved opponent is read.
	/// </summary>
	public void FightPreviousPVPOpponent () {
		EventBattleButtonPressed (null, lastPlayerBattled);
	}

	/// <summary>
	/// The checks run in order: the opponent has a key, energy is at least the battle cost, and the
	/// formation is valid. When energy is short, a player with no extra refills goes to the energy
	/// refill screen, and otherwise sees the event refill prompt.
	/// </summary>
	public void EventBattleButtonPressed (PVPPlayerEntryItem button, PVPOpponent selectedOpponent) {
		if (!string.IsNullOrEmpty (selectedOpponent.key)) {
			Singleton<BattleUIManager>.Instance.GetBattleTip ();
			if (SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy >= SingletonPersistent<GameManager>.Instance.pvpEventBattleEnergyCost) {
				if (SingletonPersistent<GameManager>.Instance.IsPlayerFormationValid ()) {
					if (SingletonPersistent<GameManager>.Instance.useEveryPlay) {
						Singleton<BattleUIManager>.Instance.TurnOffEveryPlayButtons ();
						SingletonPersistent<EveryPlayManager>.Instance.StartDuelRecording ();
					}
					StartCoroutine (StartPVPBattle (button, selectedOpponent));
				} else {
					Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized (true, "mNoDeckFormation", true);
				}
			} else {
				if(SingletonPersistent<GameManager>.Instance.playerStats.extraEnergyRefills <= 0) {
					Singleton<UIManager>.Instance.ChangeUIState (UIStateType.EnergyRefill, true, false, null);
				} else {
					ShowEventEnergyRefillPrompt (true);
				}
			}
		} else {
			Debug.LogWarning ("No opponent to battle, select another creature piece");
		}
	}

	private IEnumerator StartPVPBattle (PVPPlayerEntryItem button, PVPOpponent selectedOpponent) {
		// Input is blocked only while the flash plays for 0.4 seconds. It is enabled again before
		// the loading screen appears and the details are requested.
		Singleton<UIManager>.Instance.DisableInput ();
		if (button != null) {
			button.FlashButton ();
			yield return new WaitForSeconds (0.4f);
		}
		Singleton<UIManager>.Instance.EnableInput ();

        Singleton<LoadingScreenUIManager>.Instance.Loading(true);

		Singleton<BattleManager>.Instance.currentPVPCreaturePiece = -1;
		SingletonPersistent<GameManager>.Instance.RequestPVPDetails (selectedOpponent, false);
	}

	public void ShowEventEnergyRefillPrompt(bool show) {
		eventRefillEnergyPromptPanel.SetActive (show);
	}

	public void EnergyRefillButtonPressed() {
		Debug.Log("Use energy potion!");
        SingletonPersistent<GameManager>.Instance.RequestEnergyPurchase(BattleType.PVPEventBattle, false);
	}

	public void EnergyRefillBackButtonPressed() {
		ShowEventEnergyRefillPrompt(false);
	}

	public void DailyButtonPressed () {
        
        // The loading screen shown here is hidden by the daily callback once the rank request
        // completes.
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        SingletonPersistent<GameManager>.Instance.RequestPlayerRank(EventTypes.Daily, ShowDailyEventPanelFromOnComplete);
    }

	public void WeeklyButtonPressed () {
        Singleton<LoadingScreenUIManager>.Instance.Loading(true);
        SingletonPersistent<GameManager>.Instance.RequestPlayerRank(EventTypes.Weekly, ShowWeeklyEventPanelFromOnComplete);
    }

	public void LeaderboardButtonPressed() {
		ShowLeaderboardScreen (true);
	}

	public void RewardButtonPressed () {
		// The reward button always opens the daily tab.
		DailyButtonPressed ();
	}

	public void BattleButtonPressed () {
        // The home state is entered first, and the opponent selection state is entered after it.
        Singleton<UIManager>.Instance.ChangeUIState (UIStateType.Home, true, true, null);
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true, null);
	}

	public void HelpButtonPressed () {
		Singleton<HelpBoxUIManager>.Instance.EventRewardScreenHelpBoxButtonPressed ();
	}
}
