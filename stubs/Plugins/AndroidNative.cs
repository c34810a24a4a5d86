// Stand-in for Stan's Assets "Android Native" Unity plugin (global namespace): SA_Singleton, Google Play
// billing, Google Play games connection and achievements, Google+ account, Google Cloud Messaging,
// local notifications and Google Analytics. No store app or Google service is reached: billing answers
// unpaid unless a test approves the next purchase, and the rest keeps its state and raises its events.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _instance;

	public static T instance { get { return Instance; } }

	// The scene's T, or a new GameObject carrying T that survives level loads.
	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = UnityEngine.Object.FindObjectOfType<T>();
				if (_instance == null)
				{
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<T>();
				}
			}
			return _instance;
		}
	}

	public static bool HasInstance { get { return _instance != null; } }

	// Raises an event on a later frame, as the plugin does when the Java side answers.
	protected void Later(Action action)
	{
		StartCoroutine(LaterRoutine(action));
	}

	IEnumerator LaterRoutine(Action action)
	{
		yield return null;
		action();
	}
}

// ---------------------------------------------------------------- billing

public class BillingResult
{
	public const int BILLING_RESPONSE_RESULT_OK = 0;
	public const int BILLING_RESPONSE_RESULT_ERROR = 6;
	public const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

	public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
	{
		this.response = response;
		this.message = message;
		this.purchase = purchase;
	}

	public int response { get; private set; }
	public string message { get; private set; }
	public GooglePurchaseTemplate purchase { get; private set; }
	public bool isSuccess { get { return response == BILLING_RESPONSE_RESULT_OK; } }
}

public class GooglePurchaseTemplate
{
	public string SKU;
	public string orderId;
	public string originalJson;
}

public class GoogleProductTemplate
{
	public string SKU;
	public string LocalizedPrice;
	public string PriceCurrencyCode;
	public string Title;
}

public class AndroidInventory
{
	readonly List<GoogleProductTemplate> products = new List<GoogleProductTemplate>();
	readonly List<GooglePurchaseTemplate> purchases = new List<GooglePurchaseTemplate>();

	public List<GoogleProductTemplate> Products { get { return products; } }
	internal List<GooglePurchaseTemplate> Purchases { get { return purchases; } }

	// null for a SKU the store was never asked about, as in the plugin.
	public GoogleProductTemplate GetProductDetails(string sku)
	{
		return products.Find(p => p.SKU == sku);
	}

	public bool IsProductPurchased(string sku)
	{
		return purchases.Exists(p => p.SKU == sku);
	}

	internal void AddProduct(string sku)
	{
		// The price and currency are fixed here and the title is the SKU, where the plugin's
		// products carry the details Google Play returns for each SKU.
		if (GetProductDetails(sku) == null)
			products.Add(new GoogleProductTemplate { SKU = sku, Title = sku, LocalizedPrice = "$0.99", PriceCurrencyCode = "USD" });
	}
}

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	public static event Action<BillingResult> ActionProductPurchased = delegate { };
	public static event Action<BillingResult> ActionProductConsumed = delegate { };
	public static event Action<BillingResult> ActionBillingSetupFinished = delegate { };
	public static event Action<BillingResult> ActionRetrieveProducsFinished = delegate { };

	static int orderCounter;
	bool approveNextPurchase;

	readonly AndroidInventory inventory = new AndroidInventory();

	public AndroidInventory Inventory { get { return inventory; } }

	// A new app run (tests start several in one process) keeps no listener of an earlier run.
	void Awake()
	{
		ActionProductPurchased = ActionProductConsumed = ActionBillingSetupFinished = ActionRetrieveProducsFinished = delegate { };
	}

	// For tests only: the next Purchase succeeds, as if the player had paid. Nothing else sets it.
	public static void TestApproveNextPurchase()
	{
		Instance.approveNextPurchase = true;
	}

	public void LoadStore()
	{
		Debug.Log("AndroidInAppPurchaseManager: connecting to the billing stand-in");
		Later(() => ActionBillingSetupFinished(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, "Setup successful")));
	}

	public void RetrieveProducDetails()
	{
		// Nothing is queried: the count is only of the SKUs that Purchase has added so far, where
		// the plugin asks Google Play for the products.
		Later(() => ActionRetrieveProducsFinished(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, inventory.Products.Count + " products loaded")));
	}

	public void Purchase(string sku)
	{
		inventory.AddProduct(sku);
		// Google Play would ask the player to pay; here the result comes from a flag a test sets,
		// read and cleared at once, so each TestApproveNextPurchase approves only one purchase.
		bool approved = approveNextPurchase;
		approveNextPurchase = false;
		Debug.Log("AndroidInAppPurchaseManager: purchase of " + sku + (approved ? " approved by a test" : " declined"));
		if (!approved)
		{
			Later(() => ActionProductPurchased(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_ERROR, "Payment declined: billing stand-in")));
			return;
		}
		orderCounter++;
		// Order ids are made locally from a static counter that every manager in the process
		// shares, not returned by Google Play; for example, the third approved purchase gets
		// GPA.TEST-0003.
		GooglePurchaseTemplate purchase = new GooglePurchaseTemplate { SKU = sku, orderId = "GPA.TEST-" + orderCounter.ToString("D4") };
		purchase.originalJson = "{\"orderId\":\"" + purchase.orderId + "\",\"productId\":\"" + sku + "\",\"purchaseTime\":"
			+ DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0,\"purchaseToken\":\"token-" + purchase.orderId + "\"}";
		inventory.Purchases.Add(purchase);
		UnityEngine.StandIn.Runtime.ApprovedOrders[purchase.orderId] = sku;
		Later(() => ActionProductPurchased(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, "Purchase successful", purchase)));
	}

	public void Consume(string sku)
	{
		// Consuming only drops the first purchase with that SKU from the local list, where the
		// plugin asks Google Play to consume it.
		GooglePurchaseTemplate purchase = inventory.Purchases.Find(p => p.SKU == sku);
		if (purchase == null)
		{
			Later(() => ActionProductConsumed(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED, "Item not owned: " + sku)));
			return;
		}
		inventory.Purchases.Remove(purchase);
		Later(() => ActionProductConsumed(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, "Consumed " + sku, purchase)));
	}
}

// ---------------------------------------------------------------- Google Play games

public enum GPConnectionState
{
	STATE_UNINITIALIZED,
	STATE_CONNECTED,
	STATE_DISCONNECTED,
	STATE_CONNECTING
}

public enum GP_ConnectionResultCode
{
	SUCCESS = 0
}

public class GooglePlayConnectionResult
{
	public GP_ConnectionResultCode code;
	public bool IsSuccess { get { return code == GP_ConnectionResultCode.SUCCESS; } }
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived = delegate { };

	GPConnectionState connectionState = GPConnectionState.STATE_UNINITIALIZED;

	public static GPConnectionState state
	{
		get { return HasInstance ? Instance.connectionState : GPConnectionState.STATE_UNINITIALIZED; }
		internal set { Instance.connectionState = value; }
	}

	public bool isInitialized { get { return connectionState == GPConnectionState.STATE_CONNECTED; } }

	public void connect()
	{
		if (connectionState == GPConnectionState.STATE_CONNECTED || connectionState == GPConnectionState.STATE_CONNECTING)
			return;
		connectionState = GPConnectionState.STATE_CONNECTING;
		Debug.Log("GooglePlayConnection: connecting");
		// The connection succeeds one frame later in every case, where Google Play can fail or ask
		// the player to sign in.
		Later(() =>
		{
			connectionState = GPConnectionState.STATE_CONNECTED;
			ActionConnectionResultReceived(new GooglePlayConnectionResult { code = GP_ConnectionResultCode.SUCCESS });
		});
	}
}

public class GPAchievement
{
	public GPAchievement(string id, int totalSteps)
	{
		Id = id;
		this.totalSteps = totalSteps;
	}

	public string Id { get; private set; }
	public int currentSteps { get; internal set; }
	public int totalSteps { get; private set; }
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
	readonly Dictionary<string, GPAchievement> achievements = new Dictionary<string, GPAchievement>();

	public GPAchievement GetAchievement(string id)
	{
		GPAchievement achievement;
		if (!achievements.TryGetValue(id, out achievement))
			achievements[id] = achievement = new GPAchievement(id, 1);
		return achievement;
	}

	public void UnlockAchievementById(string id)
	{
		GPAchievement achievement = GetAchievement(id);
		achievement.currentSteps = achievement.totalSteps;
		Debug.Log("GooglePlayManager: achievement unlocked: " + id);
	}

	public void ResetAllAchievements()
	{
		foreach (GPAchievement achievement in achievements.Values)
			achievement.currentSteps = 0;
		Debug.Log("GooglePlayManager: all achievements reset");
	}

	public void ShowAchievementsUI()
	{
		Debug.Log("GooglePlayManager: achievements UI");
		foreach (GPAchievement a in achievements.Values)
			Debug.Log("  " + a.Id + " " + a.currentSteps + "/" + a.totalSteps);
	}
}

public class GooglePlusAPI : SA_Singleton<GooglePlusAPI>
{
	public void ClearDefaultAccount()
	{
		GooglePlayConnection.state = GPConnectionState.STATE_DISCONNECTED;
		Debug.Log("GooglePlusAPI: default account cleared, disconnected");
	}
}

// ---------------------------------------------------------------- push and local notifications

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
	public string registrationId { get; private set; }

	public void Init()
	{
		Debug.Log("GoogleCloudMessageService: initialized");
	}

	public void RgisterDevice()
	{
		// The id is built from the device id rather than obtained from Google's messaging service.
		registrationId = "gcm-" + SystemInfo.deviceUniqueIdentifier;
		Debug.Log("GoogleCloudMessageService: device registered as " + registrationId);
	}
}

public class LocalNotificationTemplate
{
	public int id;
	public string title;
	public string message;
	public int delaySeconds;
}

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
	int lastId;

	public readonly List<LocalNotificationTemplate> Scheduled = new List<LocalNotificationTemplate>();

	public int ScheduleLocalNotification(string title, string message, int seconds)
	{
		// The notification is only kept in Scheduled and logged and is never handed to Android, so
		// it never shows.
		LocalNotificationTemplate n = new LocalNotificationTemplate { id = ++lastId, title = title, message = message, delaySeconds = seconds };
		Scheduled.Add(n);
		Debug.Log("AndroidNotificationManager: notification " + n.id + " in " + seconds + " s: " + title + " - " + message);
		return n.id;
	}

	public void CancelAllLocalNotifications()
	{
		Debug.Log("AndroidNotificationManager: " + Scheduled.Count + " notifications cancelled");
		Scheduled.Clear();
	}
}

// ---------------------------------------------------------------- analytics

public class AndroidGoogleAnalytics : SA_Singleton<AndroidGoogleAnalytics>
{
	public void StartTracking()
	{
		Debug.Log("AndroidGoogleAnalytics: tracking started (nothing is sent)");
	}

	public void EnableAdvertisingIdCollection(bool enabled)
	{
		Debug.Log("AndroidGoogleAnalytics: advertising id collection " + enabled);
	}

	public void SendEvent(string category, string action, string label)
	{
		Debug.Log("AndroidGoogleAnalytics: event " + category + " / " + action + " / " + label);
	}

	public void SendEvent(string category, string action, string label, long value)
	{
		Debug.Log("AndroidGoogleAnalytics: event " + category + " / " + action + " / " + label + " = " + value);
	}
}
