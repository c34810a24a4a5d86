/*
 * Records game events and forwards each one to as many as three outlets: the network controller's
 * Insight log, the DeltaDNA SDK and Android Google Analytics, with the last two switched by
 * GameManager flags. A SuperProperty object holds player attributes that are copied into the
 * parameters of every DeltaDNA event. Start fills the fixed fields, while UpdateSuperProperty and
 * SetCampaignID set identity and campaign later. Each send refreshes player level and Facebook
 * status before building its parameters. Initialize starts the DeltaDNA SDK and Google tracking,
 * which the send methods then call into. Purchases become DeltaDNA "transaction" events built from
 * IAP product data, and pause and quit send an event and then flush DeltaDNA.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DeltaDNA;
 
public class AnalyticsManager : SingletonPersistent 
<AnalyticsManager> 
{
	/// <summary>
	/// Set once in Awake and may stay null when no NetworkController exists; every send checks for
	/// null and then skips the Insight log.
	/// </summary>
	NetworkController currentNetworkController;
	public SuperProperty playerSuperProperty;

	/// <summary>
	/// Every send method dereferences playerSuperProperty, so sends rely on this having run first.
	/// </summary>
	void Start() {
		playerSuperProperty = new SuperProperty();
		playerSuperProperty.testGroup = GameManager.Instance.currentTestGroup;
		playerSuperProperty.language = Application.systemLanguage.ToString();
		playerSuperProperty.appVersion = GameManager.Instance.gameVersion;
		playerSuperProperty.platform = "ANDROID";
	}

	void Awake()
	{
		// FindObjectOfType searches only when this object wakes, so a NetworkController created
		// later is never picked up.
		currentNetworkController = FindObjectOfType<NetworkController>();
		DontDestroyOnLoad(this);
	}

	public void Initialize() { 
		// --- DeltaDNA init ---
		if(GameManager.Instance.useAnalyticsDeltaDNA)
		{
			DDNA.Instance.Settings.DebugMode = false;
			
			DDNA.Instance.ClientVersion = "1.0.0";
			// The live key is used only on the Prod server when useDevelopmentServer is not set;
			// every other case uses the dev key.
			if(GameManager.Instance.currentServer == ServerType.Production && !GameManager.Instance.useDevelopmentServer)
				DDNA.Instance.StartSDK( "DDNA_ENVIRONMENT_KEY_LIVE", "DDNA_COLLECT_URL", "DDNA_ENGAGE_URL", DDNA.AUTO_GENERATED_USER_ID);
			else
				DDNA.Instance.StartSDK( "DDNA_ENVIRONMENT_KEY_DEV", "DDNA_COLLECT_URL", "DDNA_ENGAGE_URL", DDNA.AUTO_GENERATED_USER_ID);
				
			// Push registration sits inside the DeltaDNA branch, so it happens only when DeltaDNA
			// analytics is enabled.
			DDNA.Instance.AndroidNotifications.RegisterForPushNotifications("PUSH_SENDER_ID");
		}
		// ---------------------

		if(GameManager.Instance.useAnalyticsGoogle)
		{
			AndroidGoogleAnalytics.Instance.StartTracking();
			// Advertising ID collection is switched on right after tracking starts, and only when
			// Google analytics is enabled.
			AndroidGoogleAnalytics.Instance.EnableAdvertisingIdCollection(true);
		}
	}

	/// <summary>
	/// The value -1 means "no value": the main overload then leaves "value" out of the parameters
	/// and sends Google the three-argument event.
	/// </summary>
	public void SendEvent(string description) {
		SendEvent(description, -1);
	}
	public void SendEvent(string description, int _value) {
		SendEvent(description, _value, string.Empty, string.Empty, string.Empty, string.Empty);
	}
	/// <summary>
	/// These string overloads always pass value 1, so SendEvent("x", "a") records value 1 and
	/// customString1 "a".
	/// </summary>
	public void SendEvent(string description, string parameter) {
		SendEvent(description, 1, parameter, string.Empty, string.Empty, string.Empty);
	}
	public void SendEvent(string description, string parameter, string parameter2) {
		SendEvent(description, 1, parameter, parameter2, string.Empty, string.Empty);
	}
	public void SendEvent(string description, string parameter, string parameter2, string parameter3) {
		SendEvent(description, 1, parameter, parameter2, parameter3, string.Empty);
	}
	public void SendEvent(string description, string parameter, string parameter2, string parameter3, string parameter4) {
		SendEvent(description, 1, parameter, parameter2, parameter3, parameter4);
	}

	/// <summary>
	/// Builds one parameter dictionary from the super properties and the optional arguments, and
	/// sends DeltaDNA every entry under the event name description.
	/// </summary>
	public void SendEvent(string description, int value, string parameter, string parameter2, string parameter3, string parameter4) {
		// --- Game Specific Parameters ---
		playerSuperProperty.playerLevel = GameManager.Instance.playerStats.currentLevel;
		// Refreshed on every call so each event carries the player's level and Facebook state at
		// the moment it is sent.
		playerSuperProperty.connectedToFacebook = SocialManager.Instance.IsFBLoggedIn();
		// --------------------------------

		// --- Insight ---
		if(currentNetworkController != null) 
			currentNetworkController.LogInsightEvent(description);
		// -----------------------------	

		var allSuperValues = new Dictionary<string, object>(1) 
		{
			{"accountID", playerSuperProperty.accountID},
			{"platform", playerSuperProperty.platform},
			{"dateStarted", playerSuperProperty.dateStarted},
			{"lifetimePurchaseNumber", playerSuperProperty.lifetimePurchaseNumber},
			{"lifetimeSpendValue", playerSuperProperty.lifetimeSpendValue},
			{"playerLevel", playerSuperProperty.playerLevel},
			{"campaignID", playerSuperProperty.campaignID},
			{"testGroup", (int) playerSuperProperty.testGroup},
			{"connectedToFacebook", playerSuperProperty.connectedToFacebook},
			{"language", playerSuperProperty.language},
			{"appVersion", playerSuperProperty.appVersion},
		};

		// Only -1 is skipped; 0 and negative values other than -1 are still sent.
		if (value != -1)
			allSuperValues.Add("value", value);
		// Null or empty strings are skipped one by one, so SendEvent(d, "", "b") records only
		// customString2 = "b".
		if (!string.IsNullOrEmpty(parameter)) 
			allSuperValues.Add("customString1", parameter);
		if (!string.IsNullOrEmpty(parameter2)) 
			allSuperValues.Add("customString2", parameter2);
		if (!string.IsNullOrEmpty(parameter3)) 
			allSuperValues.Add("customString3", parameter3);
		if (!string.IsNullOrEmpty(parameter4)) 
			allSuperValues.Add("customString4", parameter4);

		// --- DeltaDNA ---
		if(GameManager.Instance.useAnalyticsDeltaDNA) 
		{
			var event4DDNA = new EventBuilder();
			foreach(KeyValuePair<string, object> pair in allSuperValues) {
				// Every dictionary entry, including the optional custom strings, becomes a
				// DeltaDNA parameter of the same name.
				event4DDNA.AddParam(pair.Key, pair.Value);
			}
			
			DDNA.Instance.RecordEvent(description, event4DDNA);
		}
		// ----------------

		// --- Google Analytics ---
		if(GameManager.Instance.useAnalyticsGoogle && AndroidGoogleAnalytics.HasInstance) 
		{
			// Category, Action, Lable, Value, 
			if (value != -1)
				AndroidGoogleAnalytics.Instance.SendEvent("GameEvent", description, description, value);
			else
				AndroidGoogleAnalytics.Instance.SendEvent("GameEvent", description, description);
		}
	// ------------------------
	}
	
	
	/// <summary>
	/// Unlike SendEvent, the loading fields are always added, even when they hold -1, and value
	/// goes only to Google. The parameter set leaves out dateStarted, lifetime fields, playerLevel
	/// and campaignID, and appVersion is read from GameManager.
	/// </summary>
	public void SendEventDLDataSets(string description, int value = -1, int completedLoading = -1, int totalToLoadDataSets = -1, int _loadTime = -1) {	
		// --- Game Specific Parameters ---
		playerSuperProperty.playerLevel = GameManager.Instance.playerStats.currentLevel;
		playerSuperProperty.connectedToFacebook = SocialManager.Instance.IsFBLoggedIn();
		// --------------------------------	
		
		// --- Insight ---
		if(currentNetworkController != null) 
			currentNetworkController.LogInsightEvent(description);
		// ----------------	
		
		var allSuperValues = new Dictionary<string, object>(1) 
		{
			{"accountID", playerSuperProperty.accountID},
			{"platform", playerSuperProperty.platform},
			{"testGroup", (int) playerSuperProperty.testGroup},
			{"connectedToFacebook", playerSuperProperty.connectedToFacebook},
			{"language", playerSuperProperty.language},
			{"appVersion", GameManager.Instance.gameVersion},
			{"completedLoadingDataSet", completedLoading},
			{"totalToLoadDataSets", totalToLoadDataSets},
			{"loadTime", _loadTime},
		};
		
		// --- DeltaDNA ---
		if(GameManager.Instance.useAnalyticsDeltaDNA) 
		{
			var event4DDNA = new EventBuilder();
			// Same mapping as SendEvent: each dictionary entry becomes one DeltaDNA parameter.
			foreach(KeyValuePair<string, object> pair in allSuperValues) {
				event4DDNA.AddParam(pair.Key, pair.Value);
			}
			
			DDNA.Instance.RecordEvent(description, event4DDNA);
		}
		// ----------------	
		
		// --- Google Analytics ---
		if(GameManager.Instance.useAnalyticsGoogle) 
		{
			// Category, Action, Lable, Value, 
			if (value != -1)
				AndroidGoogleAnalytics.Instance.SendEvent("GameEvent", description, description, value);
			else
				AndroidGoogleAnalytics.Instance.SendEvent("GameEvent", description, description);
		}
		// ------------------------
	}
	

	/// <summary>
	/// Scans every store product and records one transaction for each product whose ID matches.
	/// When nothing matches, or DeltaDNA is off, nothing is sent.
	/// </summary>
	public void SendPurchaseEvent(string productID) {
		// --- Game Specific Parameters ---
		playerSuperProperty.playerLevel = GameManager.Instance.playerStats.currentLevel;
		playerSuperProperty.connectedToFacebook = SocialManager.Instance.IsFBLoggedIn();


		foreach (var item in IAPManager.Instance.storeProducts) {
			Debug.Log("IAP: AnalyticsManager: comparing productID " + item.productID + " to " + productID);
			if(item.productID == productID) 
			{
				if(GameManager.Instance.useAnalyticsDeltaDNA) 
				{
					// Element 0 is read as the currency symbol and element 1 as the local price
					// string.
					List<string> storeProductInfo = IAPManager.Instance.getSymbolAndLocalPriceById(productID);
		            Debug.Log("IAP: AnalyticsManager: storeProductInfo is " + storeProductInfo);
		            
		            // Decimal.Parse uses the current culture and throws if element 1 is not a
		            // number in that format.
		            decimal secondHalfofLCPrice = Decimal.Parse(storeProductInfo[1]);
		            Debug.Log("IAP: AnalyticsManager: sending purchase analytics to DDNA. storeProduct symbol:" + storeProductInfo[0] 
		                      + " storeProduct Local Currency: " + storeProductInfo[1] + " (" + secondHalfofLCPrice + ")");
					
					// The USD price is sent multiplied by 100 and cut to an int, so 2.5 becomes
					// 250. The local price goes through Decimal.Round, which rounds halves to
					// even: 2.5 gives 2 and 3.5 gives 4. A Hard currency item is labeled "PREMIUM"
					// and any other type "GRIND".
					EventBuilder transactionEvent = new EventBuilder()
						.AddParam("accountID", playerSuperProperty.accountID)
						.AddParam("platform", playerSuperProperty.platform)
						.AddParam("dateStarted", playerSuperProperty.dateStarted)
						.AddParam("lifetimePurchaseNumber", playerSuperProperty.lifetimePurchaseNumber)
						.AddParam("lifetimeSpendValue", playerSuperProperty.lifetimeSpendValue)
						.AddParam("playerLevel", playerSuperProperty.playerLevel)
						.AddParam("campaignID", playerSuperProperty.campaignID)
						.AddParam("testGroup", (int) playerSuperProperty.testGroup)
						.AddParam("connectedToFacebook", playerSuperProperty.connectedToFacebook)
						.AddParam("language", playerSuperProperty.language)
						.AddParam("productID", productID)
						.AddParam("productPriceUSD", (int)(item.priceUSD * 100))
						.AddParam("transactionServer", "GOOGLE")
						.AddParam("productsReceived", new ProductBuilder().AddVirtualCurrency( item.displayName, item.currencyType == InGameCurrency.Hard ? "PREMIUM" : "GRIND", item.amount))
						.AddParam("productsSpent", new ProductBuilder().AddRealCurrency(storeProductInfo[0], (int)Decimal.Round(secondHalfofLCPrice)))
						.AddParam("transactionType", "PURCHASE")
						.AddParam("transactionName", "Purchase " + item.currencyType.ToString());
					
					DDNA.Instance.RecordEvent("transaction", transactionEvent);
				}
			}
		}
		// --------------------------------
	}
	
	/// <summary>
	/// dateStarted is stored with DateTime.ToString(), so its format follows the current culture.
	/// </summary>
	public void UpdateSuperProperty(string _userID, DateTime _dateStarted) {
		playerSuperProperty.accountID = _userID;
		playerSuperProperty.dateStarted = _dateStarted.ToString();
	}


	/// <summary>
	/// The focus handler has an empty body, so gaining or losing focus has no effect here.
	/// </summary>
	public void OnApplicationFocus(bool focus) {
		if(focus) {
			
		}
	}

	public void OnApplicationPause(bool pause) {
		if(pause) {
			// The pause event is queued first so that the Upload call below also sends it.
			SendEvent("on_app_pause");
			if(GameManager.Instance.useAnalyticsDeltaDNA) 
			{
				DDNA.Instance.Upload();
			}
		}
	}

	public void OnApplicationQuit() {
		// Same order as on pause: send the quit event, then upload so it goes out with anything
		// else queued.
		SendEvent("on_app_quit");
		if(GameManager.Instance.useAnalyticsDeltaDNA) 
		{
			DDNA.Instance.Upload();
		}
	}

	/// <summary>
	/// The ID is written only while it still holds the default "unidentified", so the first
	/// campaign set stays and later calls are ignored.
	/// </summary>
	public void SetCampaignID(string _campaignID) {
		if(playerSuperProperty.campaignID == "unidentified") {
			playerSuperProperty.campaignID = _campaignID;
		}
	}
	
}
/// <summary>
/// Plain data holder for the attributes attached to events; campaignID starts as "unidentified",
/// the value SetCampaignID checks.
/// </summary>
public class SuperProperty 
{
		public string accountID;
		public string platform;
		public string dateStarted;
		public int lifetimeSpendValue;
		public int lifetimePurchaseNumber;
		public int playerLevel;
		public TestGroup testGroup;
		public string campaignID = "unidentified";
		public bool connectedToFacebook;
		public string language;
		public string appVersion;
	}
