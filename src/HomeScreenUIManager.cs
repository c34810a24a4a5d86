/*
 * Drives the home screen of the main scene: it shows or hides the home panel and its side panels,
 * fills in player name, level, avatar, version and badge counts, and turns button presses into
 * calls on the shared GameManager, UIManager, HUD and other singleton managers. Most state lives
 * elsewhere. What it keeps itself is panel visibility plus a set of PlayerPrefs flags that let
 * tutorial notifications, the help bubble and the rating prompt appear once. Start sets up the
 * version label and tutorial triggers, ShowHomeScreen refreshes every home widget, and Update with
 * LateUpdate map the Escape key onto closing open panels or asking to quit.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Other managers reach this component through Singleton&lt;HomeScreenUIManager&gt;.Instance, and
/// ShowHomeScreenAnim also uses that path on itself for the rating prompt.
/// </summary>
public class HomeScreenUIManager : Singleton<HomeScreenUIManager> {	
	
	#region Components
	public GameObject homePanel;
	/// <summary>
	/// Holds localized connection text set through UpdateConnectionStatus; it switches to the
	/// lost-connection term when GameManager reports a disconnect.
	/// </summary>
	public Text connectionStatus;
	/// <summary>
	/// Built in Start from GameManager.gameVersion plus the server suffixes.
	/// </summary>
	public Text gameVersionText;
	/// <summary>
	/// Filled by LoggedIntoAccount, and only while in the main gameplay scene.
	/// </summary>
	public Text customerServiceID;
	
	[Header("Player Profile")]	
	public Image leaderCardImage;
	public Text playerLevelText;
	public Text playerNameText;
	
	[Header("Debug Panel")]	
	public GameObject debugPanel;	
	/// <summary>
	/// Optional in the scene; Start hides it only when it is assigned.
	/// </summary>
	public GameObject debugCreateTestAccountsButton;	
	
	[Header("Credits Panel")]	
	public GameObject creditsPanel;	
	
	[Header("Settings Panel")]	
	public GameObject settingsPanel;	
	public GameObject settingsAchievementButton;	
	
	[Header("Google Play Panel")]	
	public GameObject googlePlayPanel;	
	
	[Header("Languages Panel")]	
	public GameObject languagesPanel;	

	[Header("Home Buttons")]
	public GameObject cardPackButton;	
	public GameObject deckBuilderButton;	
	public Transform deckBuilderSpeechBubbleAnchor;	
	public GameObject collectionsButton;	
	public GameObject settingsButton;	
	public GameObject googlePlayButton;	
	public GameObject iosGameCenterButton;	
	/// <summary>
	/// Ticket badge toggled by UpdateTicketMiniNotification; its text holds the summed ticket
	/// count.
	/// </summary>
	public GameObject cardPackTicketNotification;	
	public Text cardPackTicketNotificationText;	
	/// <summary>
	/// Journey badge toggled by UpdateJourneyNotification, which counts keyStealers entries.
	/// </summary>
	public GameObject journeyNotification;	
	public Text journeyNotificationText;	
	// triggers
	public GameObject journeyTriggerOneNotification;	
	/// <summary>
	/// Tutorial marker shown by StartTriggerTwoDeckBuilder and hidden either through
	/// SetDeckbuilderTriggerTwoNotificationToDisabled or for players above level 1.
	/// </summary>
	public GameObject deckbuilderTriggerTwoNotification;	
	public GameObject leaderboardButton;	
	
	[Header("Feedback")]	
	public GameObject feedbackPanel;	
	/// <summary>
	/// Its placeholder texts count as no email in SendFeedbackButtonPressed.
	/// </summary>
	public InputField feedbackEmailField;	
	public InputField feedbackMessageField;	
	
	[Header("For EveryPlay")]	
	public Button everyPlayRecordOptionButton;	
	public Text everyPlayRecordOptionButtonText;	
	public GameObject everyPlayPanel;	
	
	[Header("Rate My App")]	
	public GameObject rateMyAppPanel;	
	
	[Header("Help Boxes")]	
	public HelpBoxItemComponents[] helpBoxItems;	
	
	// SubSettings
	[Header("SubSettings")]	
	public GameObject subSettingsPanel;
	
	
	// Sub Settings Statuses
	[Header("SubSettings On/Off Texts")]	
	/// <summary>
	/// The push notifications text.
	/// </summary>
	public Text pushNotificationsText;	
	/// <summary>
	/// The energy display text.
	/// </summary>
	public Text energyDisplayText;	
	public Text musicText;	
	public Text everyplayText;	
		
	// Help Options
	[Header("Other")]	
	public GameObject helpOptionsPanel;	
	/// <summary>
	/// Resized and moved by HelpOptionsButtonPressed according to the screen aspect.
	/// </summary>
	public RectTransform helpOptionPanelRectTransform;	
	/// <summary>
	/// Anchor for the one-time help speech bubble shown by UpdateHelpSpeechBubble.
	/// </summary>
	public GameObject helpButtonSpeechBubbleAnchor;	
	
	// positions and sizes of help options
	private Vector2 helpOptionsWidthPhone = new Vector2(750, 275);
	/// <summary>
	/// Both tablet layouts share this size; only their position differs between the two tablet
	/// aspect ranges.
	/// </summary>
	private Vector2 helpOptionsWidthTablet = new Vector2(440, 275);
	private Vector2 pivotBottomRight = new Vector2(1, 0);
	private Vector2 pivotMiddleCenter = new Vector2(0.5f, 0.5f);
	/// <summary>
	/// Local positions applied together with the sizes above, picked by HelpOptionsButtonPressed
	/// from the camera aspect.
	/// </summary>
	private Vector2 helpOptionsPositionPhone = new Vector2(0, -511);
	private Vector2 helpOptionsPositionTablet23 = new Vector2(170, -465);
	private Vector2 helpOptionsPositionTablet34 = new Vector2(225, -465);
	#endregion
	
	void Start() {
		googlePlayButton.SetActive(false);		
		iosGameCenterButton.SetActive(false);	
		// The tutorial triggers run on every Start, but their PlayerPrefs flags decide whether
		// anything is shown.
		StartTriggerOnePartOne();
		StartTriggerTwoDeckBuilder();	
		
		// The null check lets scenes leave the test-accounts button unassigned.
		if(debugCreateTestAccountsButton != null) {
			debugCreateTestAccountsButton.SetActive(false);	
		}
			
		
		// With currentServer set to Staging and the development server on, the label reads
		// gameVersion followed by "-Staging-Dev".
		gameVersionText.text = SingletonPersistent<GameManager>.Instance.gameVersion;	
		
		if(SingletonPersistent<GameManager>.Instance.currentServer == ServerType.Staging) {
			gameVersionText.text += "-Staging";	
		}
		
		if(SingletonPersistent<GameManager>.Instance.useDevelopmentServer) {
			gameVersionText.text += "-Dev";	
		}
		
		googlePlayButton.SetActive(true);		
	}
	
	/// <summary>
	/// Subscribing in OnEnable and removing in OnDisable keeps the static GameManager event from
	/// calling this component while it is disabled or after it is destroyed.
	/// </summary>
	void OnEnable() {
		GameManager.onIsConnected += ConnectionStatusChanged;
	}
    
    void OnDisable() {
		GameManager.onIsConnected -= ConnectionStatusChanged;
    }
	
	// Used for Android Back button
	void Update() {
		// Back button pressed
        if(SingletonPersistent<GameManager>.Instance.IsMainGameplayScene && Input.GetKeyDown(KeyCode.Escape)) {
			// Escape asks to quit only when the home panel is showing with no store, settings,
			// credits or feedback panel over it; otherwise LateUpdate closes the top panel
			// instead.
			if(homePanel.activeSelf) {
				if(!Singleton<StoreScreenUIManager>.Instance.IsStoreActive() && !settingsPanel.activeSelf && !creditsPanel.activeSelf && !feedbackPanel.activeSelf) {
					Singleton<QuitConfirmScreenUIManager>.Instance.ShowQuitConfirm(true);						
				}			
			}	
		}       
    }
    
    /// <summary>
    /// Unity runs Update before LateUpdate in the same frame, so Update sees the panel still open
    /// and skips the quit prompt before this method closes it. One Escape press therefore closes a
    /// panel without also asking to quit.
    /// </summary>
    void LateUpdate() {
    	// Back button pressed
        if(SingletonPersistent<GameManager>.Instance.IsMainGameplayScene && Input.GetKeyDown(KeyCode.Escape)) {
        	// Settings is closed only when neither credits nor feedback sits on top of it, so each
        	// press closes the topmost panel; credits is checked before feedback.
        	if(settingsPanel.activeSelf && !creditsPanel.activeSelf && !feedbackPanel.activeSelf) {
				SettingsButtonPressed();											
			}
			else if(creditsPanel.activeSelf) {
				CreditsButtonPressed();					
			}
			else if(feedbackPanel.activeSelf) {
				CancelFeedbackButtonPressed();			
			}
		}        
    }
    
    /// <summary>
    /// Only a lost connection is handled: the home screen is brought back and the status label
    /// shows the lost-connection term. A restored connection changes nothing here.
    /// </summary>
    private void ConnectionStatusChanged(bool isConnected) {
		if(!isConnected) {
			// show home screen
			ShowHomeScreen(true);		
			UpdateConnectionStatus("mLostConnection");
		}			
	}  	
	
	#region General Buttons
	public void ConnectButtonPressed() {
		SingletonPersistent<GameManager>.Instance.ConnectToDatabase();	
	}
	
	public void LoginButtonPressed() {
		SingletonPersistent<GameManager>.Instance.LoginPlayer();	
	}
	#endregion
	
	#region Feedback Panel
	public void FeedbackButtonPressed() {
		feedbackPanel.SetActive(true);
	}
	
	public void SendFeedbackButtonPressed() {
		// Rejects the two placeholder texts, an empty field and any text without an at sign; "a@b"
		// passes, "abc" does not. On success only the message field returns to its placeholder, so
		// the email stays filled for the next send.
		if(feedbackEmailField.text == "EMAIL" || feedbackEmailField.text == "Enter Email" || feedbackEmailField.text == string.Empty || !feedbackEmailField.text.Contains("@")) {
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Please enter a valid email address", true);
		}
		else {
			SingletonPersistent<GameManager>.Instance.SendFeedback(feedbackEmailField.text, feedbackMessageField.text);		
			feedbackPanel.SetActive(false);	
			feedbackMessageField.text = "Enter feedback...";	
		}		
	}

	public void CancelFeedbackButtonPressed() {
		// Restores both placeholders, which SendFeedbackButtonPressed treats as an empty email.
		feedbackEmailField.text = "EMAIL";
		feedbackMessageField.text = "Enter feedback...";
		feedbackPanel.SetActive(false);	
	}
	#endregion
	
	#region Facebook	
	public void ConnectToFacebookButtonPressed() {
		// When the Facebook SDK is not initialized the press does nothing. Otherwise the loading
		// overlay is shown and ConnectFacebookIDToPlayer goes to CallFBLogin as its first
		// callback, with null as the second.
		if(SingletonPersistent<SocialManager>.Instance.isFBInitialized()) {
			Singleton<LoadingScreenUIManager>.Instance.Loading(true);
			SingletonPersistent<SocialManager>.Instance.CallFBLogin(SingletonPersistent<GameManager>.Instance.ConnectFacebookIDToPlayer, null);	
		}					
	}
	#endregion	

	#region Leaderboards + PVP	
	public void LeaderboardButtonPressed() {
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Leaderboard);
	}
	#endregion

	#region Card / Battle / Deckbuilder Screen	
	public void DeckBuilderButtonPressed() {
		// With no current deck, whether null or of length zero, the press is ignored and the UI
		// stays on the home screen.
		if(SingletonPersistent<GameManager>.Instance.currentCharacterDeck == null || SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length == 0) {
			return;
		}
		
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder);
	}
	#endregion
	
	#region Profile	
	public void LoggedIntoAccount() {
		if(SingletonPersistent<GameManager>.Instance.IsMainGameplayScene) {
			// Outside the main gameplay scene the customer service ID label is left untouched.
			customerServiceID.text = SingletonPersistent<GameManager>.Instance.playerStats.customerServiceID;
		}
	}
	#endregion
	
	#region Home Screen
	public void ShowHomeScreen(bool show) {		
		// Runs as a coroutine because the first-login zoom waits before the home panel appears.
		StartCoroutine(ShowHomeScreenAnim(show));
	}
	
	IEnumerator ShowHomeScreenAnim(bool show) {
		
		// Remove Journey and Deckbuilder notifications if the player is a seasoned player
		Player player = SingletonPersistent<GameManager>.Instance.playerStats;
		// Any player above level 1 gets both tutorial flags set for good. StartTriggerOnePartOne
		// and StartTriggerTwoDeckBuilder then skip their notifications from the next Start on, and
		// a deckbuilder notification that Start already showed is hidden now.
		if(player.currentLevel > 1) {
			Debug.Log("Player is seasoned: " + player.currentLevel + ". Turning off Star");		
			PlayerPrefs.SetInt("SeenTriggerOneJourney", 1);
			PlayerPrefs.SetInt("SeenTriggerTwoDeckbuilder", 1);
			PlayerPrefs.Save();			
			SetDeckbuilderTriggerTwoNotificationToDisabled();
		}
		
		Singleton<HomeScreenBackgroundManager>.Instance.ShowHomeScreenBackground(show);		
		// only happens when player does first login. Zooms in to home screen
		if(Singleton<HomeScreenBackgroundManager>.Instance.ZoomIntoHome()) {		
			// The HUD is hidden for delayBeforeBattleStart seconds while the background zooms in,
			// then restored before the home panel is activated.
			Singleton<HUDUIManager>.Instance.ShowHUD(false);
			Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(false);				
			yield return new WaitForSeconds(Singleton<HomeScreenBackgroundManager>.Instance.delayBeforeBattleStart);	
			Singleton<HUDUIManager>.Instance.ShowHUD(true);
			Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(true);					
		}	
		// The home panel follows show only after any zoom wait; when hiding, the refresh below is
		// skipped.
		homePanel.SetActive(show);		
		if(show) {
			Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(true);				
			Singleton<HUDUIManager>.Instance.ShowHUD(true);	
			// Name, level, ticket and journey badges are refreshed from current GameManager data
			// each time the home screen is shown.
			UpdatePlayerHomeInfo();	
			UpdateTicketMiniNotification();	
			UpdateJourneyNotification();
		
			UpdateHelpSpeechBubble();
		
			// show rate my app screen event
			if(PlayerPrefs.HasKey("LoginCount") && !PlayerPrefs.HasKey("AppRated")) {
				// The prompt needs a LoginCount of at least 4 and no AppRated key, so a count of 3
				// shows nothing and 4 shows it. AppRated is saved before showing, so later visits
				// skip it while the key remains. The HUD just shown above is hidden again behind
				// the prompt.
				int loginCount = PlayerPrefs.GetInt("LoginCount");
				if(loginCount >= 4) {
					PlayerPrefs.SetInt("AppRated", 1);
					PlayerPrefs.Save();
					Singleton<HomeScreenUIManager>.Instance.ShowRateAppScreen(true);
					Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(false);
					Singleton<HUDUIManager>.Instance.ShowHUD(false);			
				}		
			}
		}
	}
	
	public void UpdateHelpSpeechBubble() {
		// The key is written before the bubble is shown, so the bubble appears only on the first
		// home screen showing on this device's preferences.
		if(!PlayerPrefs.HasKey("SeenHelpBubble")) {
			PlayerPrefs.SetInt("SeenHelpBubble", 1);
			PlayerPrefs.Save();		
			Singleton<SpeechBubbleManager>.Instance.ShowSpeechBubble(true, "mHaveQuestionsHelpButton", helpButtonSpeechBubbleAnchor.transform, SpeechBubbleOrientation.bottomRight, false);			
		}		
	}
	
	#region Triggers
	public void StartTriggerOnePartOne() {
		// PlayerPrefs.GetInt returns 0 for a missing key. A fresh install with the player at level
		// 0 or below therefore shows the journey notification and continues trigger one on the PVP
		// creature screen.
		if(PlayerPrefs.GetInt("SeenTriggerOneJourney") == 0 && SingletonPersistent<GameManager>.Instance.playerStats.currentLevel <= 0) {
			journeyTriggerOneNotification.SetActive(true);
			Singleton<PVPCreatureScreenUIManager>.Instance.ContinueTriggerOnePartOne();
		}							
	}
	
	public void SetJourneyTriggerOneNotificationToDisabled() {
		journeyTriggerOneNotification.SetActive(false);
	}	
	
	/// <summary>
	/// Sets up and starts trigger two - Deckbuilding.
	/// </summary>
	public void StartTriggerTwoDeckBuilder() {
		// Unlike trigger one there is no level check here; ShowHomeScreenAnim sets this key for
		// players above level 1.
		if(PlayerPrefs.GetInt("SeenTriggerTwoDeckbuilder") == 0) {
			deckbuilderTriggerTwoNotification.SetActive(true);
			Singleton<DeckBuilderUIManager>.Instance.ContinueTriggerTwo();		
		}
	}
	
	public void SetDeckbuilderTriggerTwoNotificationToDisabled() {
		deckbuilderTriggerTwoNotification.SetActive(false);
	}
	#endregion
	
	public void UpdateConnectionStatus(string key) {
		// The key is a localization term that I2 Localization resolves in the current language.
		connectionStatus.text = I2.Loc.ScriptLocalization.Get(key);
	}
	#endregion Home Screen
	
	#region Collections Screen		
	public void CollectionButtonPressed() {
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Collection);
	}
	#endregion

	#region Store Card Packs Screen
	public void CardPacksButtonPressed() {
		// The analytics event is sent before the state change, once per press.
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_shop_screen", 1);
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreCardPacks, true);
	}
	#endregion Card Packs Screen
	
	#region Settings
	public void SettingsButtonPressed() {
		// Toggles, so pressing while the panel is open closes it; LateUpdate relies on this to
		// close settings on Escape.
		ShowSettingsPanel(!settingsPanel.activeSelf);						
	}	
	
	
	#region Google Play	
	public void GooglePlayButtonPressed() { 
		// Opens the achievement UI rather than a separate panel, then logs the analytics event.
		GooglePlayAchievementsButtonPressed();
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_google_play_screen");
	}
	
	public void IOSGameCenterButtonPressed() {
		SingletonPersistent<AchievementManager>.Instance.ShowAchievementUI();
	}
	
	public void ShowGooglePlayPanel(bool show) {
		googlePlayPanel.SetActive(show);		
	}
	
	public void GooglePlayAchievementsButtonPressed() { 
		// Connects first when the Google Play connection is not initialized, then requests the
		// achievement UI straight away.
		if(!GooglePlayConnection.instance.isInitialized) {
			GooglePlayConnection.instance.connect();
		}	
		SingletonPersistent<AchievementManager>.Instance.ShowAchievementUI();	
	}	
		
	public void GooglePlaySignInButtonPressed() {
		SingletonPersistent<AchievementManager>.Instance.SignIntoGooglePlay();
	}
	
	public void GooglePlaySignOutButtonPressed() {
		SingletonPersistent<AchievementManager>.Instance.SignOutOfGooglePlay();
	}
	
	public void GooglePlaySignOutAndResetButtonPressed() {
	}
	#endregion
	
	public void HockeyappFeedbackButtonPressed() {
		// Gets the running Android activity from UnityPlayer's static currentActivity field and
		// passes it to the plugin's startFeedbackForm.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); 
		AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity"); 
		AndroidJavaClass hockeyJC = new AndroidJavaClass("net.hockeyapp.unity.HockeyUnityPlugin"); 
		hockeyJC.CallStatic("startFeedbackForm", "YOUR_HOCKEYAPP_APP_ID", currentActivity);
	}

	public void ShowSettingsPanel(bool show) {
		settingsPanel.SetActive(show);
	}
	#endregion
	
	#region Credits
	public void CreditsButtonPressed() {
		// Toggles the credits panel; LateUpdate relies on this to close it on Escape.
		ShowCreditsPanel(!creditsPanel.activeSelf);						
	}

	public void ShowCreditsPanel(bool show) {
		creditsPanel.SetActive(show);
	}	
	#endregion

	#region Notifications	
	/// <summary>
	/// Sums every slot of currentTickets, so [2, 0, 1] gives a badge reading 3, while a total of 0
	/// hides the badge.
	/// </summary>
	public void UpdateTicketMiniNotification() {
		// count how many tickets player has
		int ticketCount = 0;
		for(int i = 0; i < SingletonPersistent<GameManager>.Instance.playerStats.currentTickets.Length; i++) {
			ticketCount += SingletonPersistent<GameManager>.Instance.playerStats.currentTickets[i];
		}			
		
		if(ticketCount > 0) {	
			cardPackTicketNotification.SetActive(true);	
			cardPackTicketNotificationText.text = ticketCount.ToString();
		}
		else {
			cardPackTicketNotification.SetActive(false);		
		}					
	}
	
	public void UpdateJourneyNotification() {
		// The badge shows the number of keys in keyStealers; an empty dictionary hides it.
		int creatureCount = SingletonPersistent<GameManager>.Instance.keyStealers.Keys.Count;
		if(creatureCount > 0) {	
			journeyNotification.SetActive(true);	
			journeyNotificationText.text = creatureCount.ToString();
		}
		else {
			journeyNotification.SetActive(false);		
		}					
	}
	#endregion
	
	#region Profile info
	public void UpdatePlayerHomeInfo() {
		// Both labels read straight from playerStats; calling ToString on a null playerName would
		// throw.
		playerLevelText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentLevel.ToString();
		playerNameText.text = SingletonPersistent<GameManager>.Instance.playerStats.playerName.ToString();
	}
	
	public void UpdatePlayerProfile() {
		// Make sure we're using the profile leader card or profile image
		if(SingletonPersistent<SocialManager>.Instance.profileImage == null || !SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage) {		
			// The leader card sprite is used when no Facebook profile image is loaded or the
			// player has not opted into it; leaderCardID indexes cardSprites directly, so it must
			// be in range.
			UpdatePlayerProfileImage(SingletonPersistent<GameManager>.Instance.cardSprites[SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID]);			
		}
		else {
			UpdatePlayerProfileImage(SingletonPersistent<SocialManager>.Instance.profileImage);			
		}
		
		Singleton<CustomizeProfileScreenUIManager>.Instance.UpdatePlayerName();
	}
	
	public void UpdatePlayerProfileImage(Texture2D texture) {
		// The sprite covers the whole texture, so a 128 by 128 texture gives a rect from (0,0) to
		// (128,128), with the pivot at the top-right corner (1,1).
		Sprite mySprite = Sprite.Create(texture, new Rect(0, 0, (float) texture.width, (float) texture.height), new Vector2(1, 1));				
		Singleton<HUDUIManager>.Instance.SetPlayerAvatar(mySprite);		
	}
	
	public void UpdatePlayerProfileImage(Sprite mySprite) {
		Singleton<HUDUIManager>.Instance.SetPlayerAvatar(mySprite);		
	}
	#endregion

	#region Sub Settings
	public void ToggleMusicButtonPressed() {
		// ToggleMusic runs first so that UpdateToggleTexts reads the new isMute value.
		SingletonPersistent<AudioManager>.Instance.ToggleMusic();
		UpdateToggleTexts();
	}
	
	public void SetLanguage(string newLanguage) {
		// Names unknown to LocalizationManager are ignored and the current language stays.
		if(I2.Loc.LocalizationManager.HasLanguage(newLanguage)) {
			I2.Loc.LocalizationManager.CurrentLanguage = newLanguage;	
		}			
	}
	#endregion
	
	#region Path screen / Event Ranking
	public void PathButtonPressed() {	
		Quest quest = SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, SingletonPersistent<GameManager>.Instance.quests.Length - 1)];		
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.QuestPath, true, true);		
	}	
	
	public void RankingButtonPressed() {
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventRanking, true);
	}
	#endregion Path Screen / Event Ranking
	
	#region DEBUG
	#region DEBUG Panel
	public void DebugButtonPressed() {
		// Flips the debug panel's current visibility.
		ShowDebugPanel(!debugPanel.activeSelf);	
	}
	
	public void ShowDebugPanel(bool show) {		
		debugPanel.SetActive(show);	
	}
	
	public void DebugGiveAllCardsButtonPressed() {
		SingletonPersistent<GameManager>.Instance.DebugGivePlayerAllCards();
	}
	
	public void DebugRefillEnergyButtonPressed() {
		SingletonPersistent<GameManager>.Instance.DebugRefillEnergy();
	}
	
	public void DebugGive50KCoinsButtonPressed() {
		SingletonPersistent<GameManager>.Instance.DebugGive50KCoins();
	}
	
	public void DebugGive20GemsButtonPressed() {
		SingletonPersistent<GameManager>.Instance.DebugGive100Gems();
	}
	
	public void DebugResetAccount() {
		SingletonPersistent<GameManager>.Instance.DebugResetAccount();
	}
		
	public void DebugCreateTestAccounts() {
		SingletonPersistent<GameManager>.Instance.DebugCreateTestAccounts();	
	}
	
	public void DebugGive5CreatureKeys() {
		SingletonPersistent<GameManager>.Instance.DebugGive5CreatureKeys();					
	}	
	
	public void DebugCreateFakeScores() {
		SingletonPersistent<GameManager>.Instance.DebugCreateFakeScores();								
	}	
	
	public void UseDevelopmentServerToggled(bool useDev) { 
		Debug.Log("Dev Server Toggle: " + useDev);
		// The choice is set in memory and saved under "dev" as 1 or 0, and the user is told to
		// restart. Start appends "-Dev" to the version label whenever useDevelopmentServer is set.
		SingletonPersistent<GameManager>.Instance.useDevelopmentServer = useDev;
		
		int useDevInt = 0;
		if(useDev) {
			useDevInt = 1;
		}
		PlayerPrefs.SetInt("dev", useDevInt);	
		PlayerPrefs.Save();	
		
		Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mRestartToServerChange", true);
		ShowDebugPanel(false);
	}
	#endregion DEBUG Panel	
	#endregion DEBUG
	
	#region EveryPlay Screen
	
   public void ShowEveryPlayPanel() {
   		// The record option button appears only when EveryPlayManager reports recording support,
   		// and its label follows GameManager.useEveryPlay; the panel itself is shown either way.
   		if(SingletonPersistent<EveryPlayManager>.Instance.IsRecordingSupported()) {   	
   			everyPlayRecordOptionButton.gameObject.SetActive(true);	
   			if(SingletonPersistent<GameManager>.Instance.useEveryPlay) {
   				everyPlayRecordOptionButtonText.text = I2.Loc.ScriptLocalization.Get("bRecordDuelsOn");	
   			
   			}else {
   				everyPlayRecordOptionButtonText.text = I2.Loc.ScriptLocalization.Get("bRecordDuelsOff");
   			}	
   		}  
   		else {
   			everyPlayRecordOptionButton.gameObject.SetActive(false);
   		}	
   		   	
		everyPlayPanel.SetActive(true);
	}
	
	public void EveryPlayCommunityButtonPressed() {
		SingletonPersistent<EveryPlayManager>.Instance.ShowEveryPlayInterface();
	}
	
	public void EveryPlayRecordDuelSettingButtonPressed() {
		// Flips the recording setting through GameManager, then refreshes the sub-settings labels
		// and reruns ShowEveryPlayPanel so the button label matches.
		if(SingletonPersistent<GameManager>.Instance.useEveryPlay == true) {
			SingletonPersistent<GameManager>.Instance.ChangeEveryPlayRecordSetting(false);
		}else {
			SingletonPersistent<GameManager>.Instance.ChangeEveryPlayRecordSetting(true);
		}
		UpdateToggleTexts();
		ShowEveryPlayPanel();
	}
	
  #endregion EveryPlay Screen
	
	#region Sub Settings	
	/// <summary>
	/// Toggles energy displaying the time left or energy points.
	/// </summary>
	public void EnergyTextButtonPressed() {	
		// Flips a stored 1 to 0 and a stored 0 to 1, and saves any other stored value unchanged.
		// With no key it writes 0, which UpdateToggleTexts already treats as points, so the first
		// press leaves the label on points.
		if(PlayerPrefs.HasKey("EnergyTimeShown")) {
			int checkTime = PlayerPrefs.GetInt("EnergyTimeShown");			
			if(checkTime == 1) {
				PlayerPrefs.SetInt("EnergyTimeShown", 0);				
			}else if(checkTime == 0) {
				PlayerPrefs.SetInt("EnergyTimeShown", 1);								
			}
			PlayerPrefs.Save();
		}		
		else {
			// Setting this to 0 will actually make energy show the energy points first, not time left		
			PlayerPrefs.SetInt("EnergyTimeShown", 0);						
			PlayerPrefs.Save();			
		}
		UpdateToggleTexts();
	}	
	
	/// <summary>
	/// Toggles on sub settings
	/// </summary>
	public void SubSettingsButtonPressed() {
		subSettingsPanel.SetActive(true);
	}
	
	/// <summary>
	/// Toggles off
	/// </summary>
	public void SubSettingsBackButtonPressed() {
		subSettingsPanel.SetActive(false);
	}

	/// <summary>
	/// Toggles push notification settings
	/// </summary>
	public void PushNotificationsButtonPressed() {
		Debug.LogWarning("Warning: The Push Notifications On/Off is not yet implemented.");
		UpdateToggleTexts();
	}
	
	/// <summary>
	/// Refreshes the text components that display the toggle features States.
	/// </summary>
	public void UpdateToggleTexts() {
		// Each label reads its own source: music from AudioManager.isMute, recording from the
		// useEveryPlay preference (default 1, on), and energy from EnergyTimeShown (default 0),
		// where any value above 0 selects the time label.
		musicText.text = I2.Loc.ScriptLocalization.Get(SingletonPersistent<AudioManager>.Instance.isMute ? "bMusicOff" : "bMusicOn");
		everyplayText.text = I2.Loc.ScriptLocalization.Get(PlayerPrefs.GetInt("useEveryPlay", 1) == 1 ? "bRecordDuelsOn" : "bRecordDuelsOff");
		energyDisplayText.text = I2.Loc.ScriptLocalization.Get(PlayerPrefs.GetInt("EnergyTimeShown", 0) > 0 ? "bEnergyTime" : "bEnergyPoints");
	}
	
	public void PushForPVPEnergySettingButtonPressed() {
		// Passes the negation of the current flag, so each press turns the push setting the other
		// way.
		SingletonPersistent<GameManager>.Instance.ChangePVPEnergyPushSetting(!SingletonPersistent<GameManager>.Instance.sendPushForPVPEnergy);
	}
	
	public void PushForCreatureAwakeSettingButtonPressed() {
		SingletonPersistent<GameManager>.Instance.ChangeCreatureAwakePushSetting(!SingletonPersistent<GameManager>.Instance.sendPushForCreature);
	}
	
	public void EveryPlaySettingsPanelBackButtonPressed() {
		everyPlayPanel.SetActive(false);
	}
	#endregion
	
	
	#region Rate My App
	public void ShowRateAppScreen(bool show) {
		// The HUD and the home panel are always set opposite to the rating panel, so closing the
		// prompt brings them back.
		rateMyAppPanel.SetActive(show);				
		Singleton<HUDUIManager>.Instance.ShowHUD(!show);
		Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(!show);				
		homePanel.SetActive(!show);
	}
	
	public void RateMyAppYesPressed() {
		// Opens the store page through the system URL handler, then closes the prompt.
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.cyvimexinc.afterland");
		ShowRateAppScreen(false);
	}	
	
	public void RateMyAppNoPressed() {
		ShowRateAppScreen(false);	
	}	
	#endregion
	
	
	public void AchievementsButtonPressed() {
		SingletonPersistent<AchievementManager>.Instance.ShowAchievementUI();
	}
	
	#region Languages
	public void LanguagesButtonPressed() {
		languagesPanel.SetActive(true);	
	}
	
	/// <summary>
	/// Back button from Languages panel.
	/// </summary>
	public void LanguagesBackButtonPressed() {
		languagesPanel.SetActive(false);	
	}
	#endregion
	
	#region For Help Option Buttons
	public void AfterlandWikiButtonPressed() {
		// Help links open outside the game through Application.OpenURL.
		Application.OpenURL("http://afterland.wikia.com/");	
	}
	
	public void EasyStoreButtonPressed() {
		Application.OpenURL("https://www.etsy.com/ca/shop/CyviMex");			
	}
	
	public void ForumButtonPressed() {
		Application.OpenURL("http://afterland.wikia.com/wiki/Special:Forum");			
	}
	
	public void HelpButtonPressed() {
		// Toggles the help options panel, then lets HelpBoxUIManager react to the same press.
		HelpOptionsButtonPressed();
		Singleton<HelpBoxUIManager>.Instance.HomeScreenHelpBoxButtonPressed();
	}
	
	public void HelpOptionsButtonPressed() {
		// Close speech bubble first
		if(Singleton<SpeechBubbleManager>.Instance.bubbleTail.gameObject.activeSelf) {
			Singleton<SpeechBubbleManager>.Instance.BubblePressed();
		}
		// Camera.main.aspect is width over height. Portrait 9:16 (0.5625) takes the phone layout,
		// 2:3 (about 0.667) the narrower tablet position, and 3:4 (0.75) the last branch. The
		// layout is reapplied on every press, even when the press closes the panel.
		if(Camera.main.aspect <= 0.565f) {
			helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthPhone;
			helpOptionPanelRectTransform.localPosition = helpOptionsPositionPhone;		
		}
		else if(Camera.main.aspect <= 0.67f) {
			helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
			helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet23;					
		}
		else {
			helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
			helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet34;
		}
		helpOptionsPanel.SetActive(!helpOptionsPanel.activeSelf);
	}
	
	public void HelpFAQButtonPressed() {
		Singleton<HelpFAQUIManager>.Instance.HomeScreenFAQButtonPressed();
	}
	
	public void ShowNotificationSettings() {
	}
	
	public void NewsButtonPressed() {
		// The loading overlay is shown before the news request and is not hidden in this method.
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		SingletonPersistent<GameManager>.Instance.NewsMessageRequest();	
	}
	#endregion Help Option Buttons
}
