// Stand-in for the deltaDNA analytics SDK for Unity (namespace DeltaDNA). Nothing is sent: every call
// logs what the game gave it, and Upload reports how many recorded events it would have sent.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DeltaDNA
{
	public class DDNA : MonoBehaviour
	{
		public const string AUTO_GENERATED_USER_ID = null;

		static DDNA instance;
		readonly Settings settings = new Settings();
		AndroidNotifications androidNotifications;
		int pendingEvents;

		public static DDNA Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<DDNA>();
					if (instance == null)
					{
						GameObject go = new GameObject("DeltaDNA");
						DontDestroyOnLoad(go);
						instance = go.AddComponent<DDNA>();
					}
				}
				return instance;
			}
		}

		public Settings Settings { get { return settings; } }
		public string ClientVersion { get; set; }
		public string UserID { get; private set; }

		public AndroidNotifications AndroidNotifications
		{
			get
			{
				if (androidNotifications == null)
					androidNotifications = gameObject.AddComponent<AndroidNotifications>();
				return androidNotifications;
			}
		}

		/// <summary>
		/// collectURL and engageURL are ignored, and a null userID (AUTO_GENERATED_USER_ID) gets an
		/// id made from the device id, where the SDK generates and keeps its own.
		/// </summary>
		public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
		{
			UserID = userID ?? "ddna-" + SystemInfo.deviceUniqueIdentifier;
			Debug.Log("DDNA: SDK started (nothing is sent): env " + envKey + ", user " + UserID + ", client " + ClientVersion + ", debug " + settings.DebugMode);
		}

		public void RecordEvent(string eventName, EventBuilder eventParams)
		{
			// Only a count is kept and the event is logged, so nothing is queued for Upload to
			// send.
			pendingEvents++;
			Debug.Log("DDNA: event " + eventName + " " + eventParams);
		}

		public void Upload()
		{
			Debug.Log("DDNA: upload of " + pendingEvents + " events skipped (stand-in)");
			pendingEvents = 0;
		}
	}

	public class Settings
	{
		public bool DebugMode { get; set; }
	}

	public class AndroidNotifications : MonoBehaviour
	{
		public void RegisterForPushNotifications(string senderID)
		{
			Debug.Log("DDNA: push notifications registration for sender " + senderID + " (stand-in)");
		}
	}

	public class EventBuilder
	{
		readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();

		public EventBuilder AddParam(string key, object value)
		{
			parameters.Add(new KeyValuePair<string, object>(key, value));
			return this;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("{");
			foreach (KeyValuePair<string, object> p in parameters)
				sb.Append(sb.Length > 1 ? ", " : "").Append(p.Key).Append(": ").Append(p.Value);
			return sb.Append("}").ToString();
		}
	}

	public class ProductBuilder
	{
		readonly StringBuilder description = new StringBuilder();

		public ProductBuilder AddRealCurrency(string currencyType, int currencyAmount)
		{
			description.Append("[real ").Append(currencyType).Append(" ").Append(currencyAmount).Append("]");
			return this;
		}

		public ProductBuilder AddVirtualCurrency(string currencyName, string currencyType, int currencyAmount)
		{
			description.Append("[virtual ").Append(currencyName).Append(" ").Append(currencyType).Append(" ").Append(currencyAmount).Append("]");
			return this;
		}

		public override string ToString()
		{
			return description.ToString();
		}
	}
}
