/*
 * Keeps the game's single connection to the PlayerIO backend and turns everything that crosses it
 * into calls on GameManager and the UI singletons. ConnectLobby authenticates with PlayerIO, joins
 * a room of type "MainRoom" and attaches HandleLobbyMessage and HandleLobbyDisconnect to that
 * connection. Authenticate then sends the login request, and the server's typed replies are
 * decoded by position in HandleLobbyMessage and its JSON helpers. A second path reads static
 * tables straight from BigDB through LobbyClient, and almost every request method returns with a
 * warning when there is no live LobbyConnection. Update runs a timeout watchdog that shows a
 * cannot-connect panel while checkForConnection stays set, and the connect, disconnect,
 * login-failure and ban paths all steer that flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using PlayerIOClient;
using Afterland.MiniJSON;

public class NetworkController : MonoBehaviour {

    /// <summary>
    /// Marker strings the server puts in field 0 of most result messages; the handlers compare
    /// field 0 against these to choose the success or failure branch.
    /// </summary>
    private const string resultFail = "ResultFail";
    private const string resultSuccess = "ResultSuccess";

    /// <summary>
    /// Platform tags. The one chosen in Initiate goes into the login request and is appended to the
    /// game version when the client checks the server's list of allowed versions.
    /// </summary>
    private const string platformIOS = "ios";
    private const string platformAndroid = "android";
    private const string platformDesktop = "desktop";

    /// <summary>
    /// Set to true when the server answers with CreateAccountSuccess or LoginSuccess; nothing in
    /// this class sets it back to false, even after a disconnect.
    /// </summary>
    public bool isAuthenticated = false;

    /// <summary>
    /// Cached result of the scene search done by the Instance property.
    /// </summary>
    private static NetworkController _instance;
    /// <summary>
    /// LobbyClient is the authenticated PlayerIO client used for BigDB reads, push registration and
    /// insight events; LobbyConnection is the room connection that carries request and response
    /// messages. Both are replaced on each new connect and cleared by the disconnect handler.
    /// </summary>
    private Client LobbyClient;
    /// <summary>
    /// Built only when GameManager asks for the development server. ConnectLobby assigns it to each
    /// new client after PlayerIO authentication.
    /// </summary>
    private ServerEndpoint DevServerEndpoint;
    private Connection LobbyConnection;

    private event System.Action Authenticated;

    private string platform;

    /// <summary>
    /// Indexed by the integer value of GameManager.currentServer in ConnectLobby, so that value
    /// must be 0 or 1 or the lookup throws IndexOutOfRangeException.
    /// </summary>
    private string[] serverGameIDs = new string[] {"YOUR_TEST_GAME_ID", "YOUR_LIVE_GAME_ID"};
    /// <summary>
    /// Port paired with GameManager's development server IP when DevServerEndpoint is built.
    /// </summary>
    private int ServerEndpointPort = 8184;

    // Account identification and faction
    private string connect;
    /// <summary>
    /// connect names the login method ("facebook" or "deviceID") and token holds the matching
    /// identifier. RequestAuthentication loads both from PlayerPrefs under the same key names,
    /// fills them in when either is empty, and CreateAccountSuccess saves them again.
    /// </summary>
    private string token;
    /// <summary>
    /// Sent as an int in the login request. It keeps the enum's default value unless
    /// AuthenticateWithFaction sets it before authenticating.
    /// </summary>
    private FactionType selectedFaction;

    // Status
    private bool checkForConnection = true;
    /// <summary>
    /// networkTimeout counts seconds without a connection while checkForConnection is set, and
    /// networkTimeoutLimit is the threshold in seconds at which Update gives up and shows the error
    /// panel.
    /// </summary>
    private float networkTimeout = 0;
    private float networkTimeoutLimit = 30;
    /// <summary>
    /// Last error code taken from a LoginFailure. The timeout message shows it as a number, and it
    /// keeps its default value until the first login failure.
    /// </summary>
    private ServerErrorCode currentServerError;
    /// <summary>
    /// Set on a banned login failure. It makes HandleLobbyDisconnect return at once, so the ban
    /// path's cleared state and message are not followed by the usual lost-connection handling.
    /// </summary>
    private bool banned = false;

    /// <summary>
    /// Creature-piece JSON from the last CreatureCompletedResult, held until
    /// UpdatePlayersCreaturePieces applies it. An empty string means nothing is pending.
    /// </summary>
    private string lastCreaturePiecesDownloaded = string.Empty;

	/// <summary>
	/// Lazily finds the scene's NetworkController and caches it. While none exists it returns null
	/// and searches again on every access.
	/// </summary>
	static NetworkController Instance {
		get {
			if (_instance == null) {
				_instance = (NetworkController)FindObjectOfType (typeof(NetworkController));
			}
			return _instance;
		}
	}


	// Use this for initialization
	void Start () {
        Debug.Log("Network Controller Start");
        // DontDestroyOnLoad keeps this object, and with it the lobby connection and its handlers,
        // alive across scene loads. Initiate runs afterwards and reads GameManager settings, so
        // GameManager must already be reachable when Start runs.
        DontDestroyOnLoad(gameObject);
        Initiate();
	}

    /// <summary>
    /// Initiate anything that needs values setup from game variables and such
    /// </summary>
    void Initiate()
    {
        // The platform is fixed to the Android tag here, whatever device the build runs on, and
        // every later version check and login request uses that tag.
        platform = platformAndroid;
        // Only the endpoint object is built here. ConnectLobby applies it to the client after each
        // PlayerIO authentication when the same flag is set.
        if (SingletonPersistent<GameManager>.Instance.useDevelopmentServer)
        {
            // Create a new development server endpoint
            DevServerEndpoint = new ServerEndpoint(SingletonPersistent<GameManager>.Instance.developmentServerIP, ServerEndpointPort);
        }

        Authenticated += () =>
        {
            Debug.Log("Authenticated!");
        };
    }

    public bool isConnected()
    {
        // Both checks are needed: LobbyConnection is null before the first room join, after
        // LobbyDisconnect, after a login failure and after the disconnect handler clears it.
        return (LobbyConnection != null && LobbyConnection.Connected);
    }

	void Update () { 
        // Timeout watchdog. While checkForConnection is set and there is no live connection, frame
        // time adds up. At the limit a localized cannot-connect panel with the last server error
        // code is shown once, an analytics event with the device ID is sent, and the watchdog
        // disarms itself. For example, at 60 frames per second and the default 30-second limit,
        // the panel appears after about 1800 frames without a connection.
        if (checkForConnection)
        {
            if (!isConnected())
            {
                networkTimeout = networkTimeout + Time.deltaTime;
                if (networkTimeout >= networkTimeoutLimit)
                {
                    // The error code is appended as its integer value, so an enum member numbered
                    // 3 shows as "Code: 3".
                    string errorText = ScriptLocalization.Get("mCannotConnect") + " Code: " + ((int)currentServerError).ToString();
                    Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, errorText);
                    SingletonPersistent<AnalyticsManager>.Instance.SendEvent("not_connect_playerio","Device Unique ID(next customString)", SystemInfo.deviceUniqueIdentifier);
                    // Disarming stops the panel from being shown again every frame. Another path
                    // must set checkForConnection again (a failed connect, a disconnect during
                    // gameplay, LobbyDisconnect or a login failure) before the countdown can
                    // restart.
                    checkForConnection = false;
                    networkTimeout = 0;
                }
            }
            else
            {
                // A live connection resets the count and disarms the watchdog. This is also what
                // clears the flag after a Reconnect, because ConnectLobby only clears it when it
                // was given a success callback.
                networkTimeout = 0;
                checkForConnection = false;
            }
        }
    }

    /// <summary>
    /// Completely disconnect and reconnect - usually happens when switching app focus
    /// </summary>
    public void Reconnect()
    {
        Debug.Log("Reconnect.");
        // No success callback is passed, so once the room is joined no login request is sent and
        // the connection status text is not updated. A connection that is still live is kept,
        // because ConnectLobby returns early for it.
        ConnectLobby();
    }

    /// <summary>
    /// Identifies the player and sends the login request to the server to get player data
    /// </summary>
    public void Authenticate()
    {
        Debug.Log("Authenticate");
	    // If already connected, authenticate. If not, connect and then authenticate
	    if(isConnected())
	    {
	    	RequestAuthentication();
	    }
	    else
	    {
	    	// Request authentication should be added as a completion to the ConnectLobby method
	    	ConnectLobby(RequestAuthentication);
	    }
    }

    /// <summary>
    /// Authenticate with the selected faction from the new user flow
    /// </summary>
    public void AuthenticateWithFaction(FactionType faction)
    {
        // The faction has to be stored before Authenticate, because RequestAuthentication reads it
        // when it builds the login message.
        selectedFaction = faction;
        Authenticate();
    }

    /// <summary>
    /// Send request for authentication
    /// </summary>
    private void RequestAuthentication()
    {
        // Saved credentials take precedence. A Facebook ID or the device ID is only chosen when
        // either stored value is empty, and the choice is written back, so later logins reuse it
        // even if the Facebook login state changes.
        connect = PlayerPrefs.GetString("connect", string.Empty);
        token = PlayerPrefs.GetString("token", string.Empty);

        // For example, a first launch without a Facebook login yields connect "deviceID" and a
        // token equal to SystemInfo.deviceUniqueIdentifier. Both values are saved before the
        // request is sent.
        if (connect == string.Empty || token == string.Empty)
        {
            // setup authentication strings
            if (SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn())
            {
                token = SingletonPersistent<SocialManager>.Instance.GetFBUserID();
                connect = "facebook";                
            }
            else
            {
                token = SystemInfo.deviceUniqueIdentifier;
                connect = "deviceID";
            }
            
            PlayerPrefs.SetString("connect", connect);
            PlayerPrefs.SetString("token", token);
            PlayerPrefs.Save();
        }

        // Crash reports are tagged with the game version and the login token chosen above.
        UnityEngine.CrashLog.CrashReporting.Init("YOUR_CRASHLOG_APP_ID", SingletonPersistent<GameManager>.Instance.gameVersion, token);

        Debug.Log("Request authentication: " + connect);

        // The message type string is the LobbyRequest member's name, just as replies are matched
        // back to LobbyMessage members by their type string.
        Message authRequest = Message.Create(LobbyRequest.Authenticate.ToString());
        string currentLocalize = LocalizationManager.CurrentLanguageCode;
        Debug.Log(currentLocalize);
        // same as login but create an account if it doesn't exist
        authRequest.Add(
            connect,
            token,
            SingletonPersistent<GameManager>.Instance.playerStats.playerName,
            platform,
			SystemInfo.deviceUniqueIdentifier,
            SystemInfo.deviceModel,
            SystemInfo.deviceName,
            SystemInfo.deviceType.ToString(),
            SystemInfo.operatingSystem,
            SingletonPersistent<GameManager>.Instance.gameVersion,
            (int)selectedFaction,
            SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID,
            SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage,
            SingletonPersistent<GameManager>.Instance.firstLeaderCardID,
            currentLocalize
            );

        // The answer arrives later in HandleLobbyMessage as CreateAccountSuccess, LoginSuccess or
        // LoginFailure.
        LobbyConnection.Send(authRequest);
    }

    /// <summary>
    /// Creates a new server connection and lobby client connnection for other messages
    /// </summary>
    void ConnectLobby(System.Action success = null)
    {
        // A live connection short-circuits: the callback, if any, runs at once and no new client
        // is made.
        if (LobbyConnection != null && LobbyConnection.Connected)
        {
            // Connection already done.
            Debug.Log("Game already has a server connection and is connected.");
            if (success != null)
            {
                success();
            }
        }
        else
        {
            // Create a new connection.
            LobbyConnection = null;
            // Old references are dropped before the asynchronous connect, so isConnected reports
            // false until the new room join completes.
            LobbyClient = null;
            // The PlayerIO user ID follows the same precedence as the login token: the saved
            // token, then the Facebook ID, then the device ID. Unlike RequestAuthentication,
            // nothing is saved here.
            string devToken = PlayerPrefs.GetString("token", string.Empty);
            if (devToken == string.Empty)
            {
                if (SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn())
                {
                    devToken = SingletonPersistent<SocialManager>.Instance.GetFBUserID();
                }
                else
                {
                    devToken = SystemInfo.deviceUniqueIdentifier;
                }
            }

            Debug.Log("Create a new lobby client. " + SingletonPersistent<GameManager>.Instance.currentServer);

            // currentServer selects which entry of serverGameIDs is used as the PlayerIO game ID.
            string connectGameID = serverGameIDs[(int)SingletonPersistent<GameManager>.Instance.currentServer];
            string connectConnType = "public"; // This is a constant.
            Dictionary<string, string> connectAuth = new Dictionary<string, string>();
            connectAuth.Add("userId", devToken); // Unity Development UserID, so accounts remain tied to an ID.

            // Two nested asynchronous steps. PlayerIO authentication yields a Client, then
            // CreateJoinRoom yields the Connection, and the caller's success callback runs only
            // after both succeed.
            PlayerIO.Authenticate(
                connectGameID,
                connectConnType,
                connectAuth, null, delegate (Client client) {

                    // The development endpoint is set on the new client before CreateJoinRoom, so
                    // the room join goes to that endpoint.
                    if (SingletonPersistent<GameManager>.Instance.useDevelopmentServer)
                    {
                        client.Multiplayer.DevelopmentServer = DevServerEndpoint;
                    }

                    LobbyClient = client;
                    Debug.Log("Making room connection");
                    Singleton<HomeScreenUIManager>.Instance.UpdateConnectionStatus("mConnecting");

                    // Passes a null room ID with room type "MainRoom", visible set to false, and
                    // no room or join data.
                    LobbyClient.Multiplayer.CreateJoinRoom(null, "MainRoom", false, null, null, delegate (Connection connection) {
                        LobbyConnection = connection;

                        // The handlers are attached once to each new Connection object. Old
                        // connections are dropped rather than reused, so handlers are not stacked
                        // twice on the same connection.
                        LobbyConnection.OnMessage += HandleLobbyMessage;
                        LobbyConnection.OnDisconnect += HandleLobbyDisconnect;

                        // Only this branch runs the callback, disarms the watchdog and shows the
                        // success status. Without a callback these steps are skipped, and Update
                        // disarms the watchdog on its next frame.
                        if (success != null)
                        {
                            success();
                            Debug.Log("Server connection Success!!!!!!");
                            checkForConnection = false;
                            networkTimeout = 0;
                            Singleton<HomeScreenUIManager>.Instance.UpdateConnectionStatus("mConnectionSuccess");
                        }
                    }, delegate (PlayerIOError error) {
                        // A failed room join re-arms the watchdog and reports the error text to
                        // GameManager.
                        checkForConnection = true;
                        Debug.Log("Server join failure: " + error.ToString());
                        SingletonPersistent<GameManager>.Instance.ServerConnectFailure(error.ToString());
                    });

                }, delegate (PlayerIOError err) {
                    Debug.Log("Connection Error: " + err.ToString());
                    // A failed authentication only re-arms the watchdog. Unlike a failed room
                    // join, it does not notify GameManager.
                    checkForConnection = true;
                });
        }
    }

    /// <summary>
    /// If game loses connection from the server
    /// </summary>
    void HandleLobbyDisconnect(object sender, string error)
    {
        // do nothing if banned
        if (banned)
        {
            return;
        }

        Debug.Log("Disconnected from lobby: " + error.ToString());
        // Clearing both references makes isConnected false and makes ConnectLobby build a fresh
        // client next time.
        LobbyConnection = null;
        LobbyClient = null;

        // The watchdog is re-armed only during main gameplay. Elsewhere the loss is left to
        // GameManager.LostConnection, which runs in both cases.
        if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene)
        {
            checkForConnection = true;
        }

        SingletonPersistent<GameManager>.Instance.LostConnection(error);

    }

    /// <summary>
    /// Disconnect Server Connection
    /// </summary>
    public void LobbyDisconnect()
    {
        Debug.Log("Disconnecting from lobby ");
        // The watchdog is re-armed before disconnecting, so the cannot-connect panel appears after
        // the timeout unless a new connection is made. LobbyClient stays set, so LogInsightEvent
        // and RegisterPushEndpoint, which check only the client, can still use it.
        checkForConnection = true;
        if (LobbyConnection != null)
        {
            LobbyConnection.Disconnect();
            LobbyConnection = null;
        }
    }

    /// <summary>
    /// Handles the incoming lobby message from server
    /// </summary>
    void HandleLobbyMessage(object sender, Message message)
    {
        // Every reply is routed by its type name. Field 0 is usually the result marker and the
        // other fields depend on the message, so each case reads fixed positions that must match
        // the server's layout.
        Debug.Log("HandleLobbyMessage: " + message.Type);

        LobbyMessage receivedMessageType;
        // A type name that does not parse into LobbyMessage is dropped without any log; only
        // parsed values that have no case reach the default branch.
        if (message.Type.EnumTryParse(out receivedMessageType))
        {
            switch (receivedMessageType)
            {
                // New account. The credentials used are persisted again, the player object in
                // field 0 is applied, and field 1 holds the player's database key.
                // PlayerLoggedInAndDownloaded is called only after the stats have reached
                // GameManager.
                case LobbyMessage.CreateAccountSuccess:
                    PlayerPrefs.SetString("connect", connect);
                    PlayerPrefs.SetString("token", token);
                    PlayerPrefs.Save();
                    HandlePlayerObject(message.GetString(0));
                    SingletonPersistent<GameManager>.Instance.playerStats.playerDBKey = message.GetString(1);
                    SingletonPersistent<GameManager>.Instance.PlayerLoggedInAndDownloaded();
                    isAuthenticated = true;
                    break;
                // Field layout read here: 0 is the player JSON, 1 the creature-piece JSON, 4 the
                // database key, and an optional 5 holds event results. Fields 2 and 3 are not
                // read.
                case LobbyMessage.LoginSuccess:
                    HandlePlayerObject(message.GetString(0));
                    HandlePlayerCreaturePieces(message.GetString(1));
                    SingletonPersistent<GameManager>.Instance.playerStats.playerDBKey = message.GetString(4);
                    // Count > 5 means a sixth field exists, so index 5 can be read.
                    if (message.Count > 5)
                    {
                        HandleEventRewards(message.GetString(5));
                    }
                    SingletonPersistent<GameManager>.Instance.PlayerLoggedInAndDownloaded();
                    isAuthenticated = true;
                    break;
                case LobbyMessage.LoginFailure:
                    // Field 1 carries the error code. It is kept in currentServerError so the
                    // timeout message can show it.
                    currentServerError = (ServerErrorCode)message.GetInt(1);
                    Debug.Log("LobbyMessage.LoginFailure: " + currentServerError);
                    if (currentServerError == ServerErrorCode.Banned)
                    {
                        // The ban path disarms the watchdog and sets banned. Neither the timeout
                        // panel nor the disconnect handler then replaces the message, which
                        // includes the ID from field 2.
                        banned = true;
                        checkForConnection = false;
                        LobbyConnection = null;
                        networkTimeout = 0;
                        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Cannot connect, please email customer service with this ID: \n\n" + message.GetString(2) + " \n\nto\n\nsupport@studio.example", false);
                    }
                    else
                    {
                        // Setting networkTimeout to 100, past the default 30-second limit, makes
                        // the very next Update show the cannot-connect panel, because
                        // LobbyConnection is now null and checkForConnection is set.
                        checkForConnection = true;
                        LobbyConnection = null;
                        networkTimeout = 100; //just force to manually reconnect
                    } 
                    break;
                case LobbyMessage.GameStartedResult:
                    // Only failure is acted on: a localized server error and the splash screen.
                    // Success needs nothing here.
                    if (message.GetString(0) == resultFail)
                    {
                        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mServerError");
                        Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(true);
                    }
                    break;
                case LobbyMessage.ChangePlayerNameResult:
                    // On success field 1 holds the accepted name. On failure field 1 is read as an
                    // int error code and only logged.
                    if (message.GetString(0) == resultSuccess)
                    {
                        SingletonPersistent<GameManager>.Instance.PlayerNameChanceReceived(message.GetString(1));
                    }
                    else
                    {
                        Debug.LogWarning("Player's name was not set, server error: " + (ServerErrorCode)message.GetInt(1));
                    }
                    break;
                case LobbyMessage.SendPlayerCountryCodeResult:
                    // Same layout as the name change: the accepted country code on success, an int
                    // error code on failure.
                    if (message.GetString(0) == resultSuccess)
                    {
                        SingletonPersistent<GameManager>.Instance.PlayerCountryCodeChangeReceived(message.GetString(1));
                    }
                    else
                    {
                        Debug.LogWarning("Player's country code was not set, server error: " + (ServerErrorCode)message.GetInt(1));
                    }
                    break;
                case LobbyMessage.PlayerFactionResult:
                    // On success field 1 is a full player object. It is applied before
                    // PlayerFactionReceived is called.
                    if (message.GetString(0) == resultSuccess)
                    {
                        HandlePlayerObject(message.GetString(1));
                        SingletonPersistent<GameManager>.Instance.PlayerFactionReceived();
                    }
                    else
                    {
                        Debug.LogWarning("Player's faction was not set, server error: " + (ServerErrorCode)message.GetInt(1));
                    }
                    break;
                // Field 1 is a JSON array of opponent objects, each decoded by HandlePVPOpponent.
                // An empty array and a failure are both reported to GameManager as null, so
                // callers only need a null check.
                case LobbyMessage.FindPVPOpponentsResult:
                    Debug.Log(message.GetString(0));
                    if (message.GetString(0) == resultSuccess)
                    {
                        // decode the opponent list string
                        string opponentListString = message.GetString(1);
                        // The as-cast gives null if field 1 is not a JSON array, and reading Count
                        // would then throw.
                        List<object> opponentJSON = Json.Deserialize(opponentListString) as List<object>;
                        PVPOpponent[] opponentData = new PVPOpponent[opponentJSON.Count];
                        for (int i = 0; i < opponentJSON.Count; i++)
                        {
                            opponentData[i] = HandlePVPOpponent(opponentJSON[i]);
                        }

                        if (opponentData.Length > 0)
                        {
                            SingletonPersistent<GameManager>.Instance.PVPOpponentsRetrieved(opponentData);
                        }
                        else
                        {
                            SingletonPersistent<GameManager>.Instance.PVPOpponentsRetrieved(null);
                        }
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.PVPOpponentsRetrieved(null);
                        Debug.Log(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                // Same decoding and null handling as FindPVPOpponentsResult, for the list
                // requested for one creature.
                case LobbyMessage.FindPVPOpponentsForCreatureResult:
                    Debug.Log(message.GetString(0));
                    if (message.GetString(0) == resultSuccess)
                    {
                        // decode the opponent list string
                        string opponentsString = message.GetString(1);
                        List<object> opponentArray = Json.Deserialize(opponentsString) as List<object>;
                        PVPOpponent[] opponents = new PVPOpponent[opponentArray.Count];
                        for (int i = 0; i < opponentArray.Count; i++)
                        {
                            opponents[i] = HandlePVPOpponent(opponentArray[i]);
                        }

                        if (opponents.Length > 0)
                        {
                            SingletonPersistent<GameManager>.Instance.PVPOpponentsRetrieved(opponents);
                        }
                        else
                        {
                            SingletonPersistent<GameManager>.Instance.PVPOpponentsRetrieved(null);
                        }
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.PVPOpponentsRetrieved(null);
                        Debug.Log(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                // Each entry must carry "username" and "level"; level is parsed from its text
                // form, so a missing key or non-numeric text throws.
                case LobbyMessage.FindLeaderboardOpponentsResult:
                    Debug.Log(message.GetString(0));
                    if (message.GetString(0) == resultSuccess)
                    {
                        // decode the opponent list string
                        string opponentListString = message.GetString(1);
                        List<object> opponentJSON = Json.Deserialize(opponentListString) as List<object>;
                        LeaderboardOpponent[] opponentData = new LeaderboardOpponent[opponentJSON.Count];
                        for (int i = 0; i < opponentJSON.Count; i++)
                        {
                            // The list arrives in leaderboard order, so its position is the rank.
                            Dictionary<string, object> entry = opponentJSON[i] as Dictionary<string, object>;
                            opponentData[i].username = entry["username"].ToString();
                            opponentData[i].level = int.Parse(entry["level"].ToString());
                            // Example: the third entry (i = 2) gets rank 3.
                            opponentData[i].rank = i + 1;
                        }

                        if (opponentData.Length > 0)
                        {
                            SingletonPersistent<GameManager>.Instance.LeaderboardOpponentsRetrieved(opponentData);
                        }
                        else
                        {
                            SingletonPersistent<GameManager>.Instance.LeaderboardOpponentsRetrieved(null);
                        }
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.LeaderboardOpponentsRetrieved(null);
                        Debug.Log(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                // Only logged; no state changes on either branch.
                case LobbyMessage.UpdateFormationResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("UpdateFormationResult resultSuccess");
                    }
                    else
                    {
                        Debug.Log(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.PVPDetailsResult:
                    // On success field 1 is a single opponent JSON object. On failure GameManager
                    // receives false with an empty PVPOpponent. A "NECost" reason in field 1 takes
                    // the same path, only without the log line.
                    if (message.GetString(0) == resultSuccess)
                    {
                        string playerDetails = message.GetString(1);

                        PVPOpponent opponentDetails = HandlePVPOpponent(Json.Deserialize(playerDetails) as Dictionary<string, object>);
                        SingletonPersistent<GameManager>.Instance.PVPDetailsReceived(true, opponentDetails);
                    }
                    else if (message.GetString(1) == "NECost")
                    {
                        PVPOpponent opponentDetails = new PVPOpponent();
                        SingletonPersistent<GameManager>.Instance.PVPDetailsReceived(false, opponentDetails);
                    }
                    else
                    {
                        PVPOpponent opponentDetails = new PVPOpponent();
                        SingletonPersistent<GameManager>.Instance.PVPDetailsReceived(false, opponentDetails);
                        Debug.Log(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.PurchaseEnergyResult:
                    // On success field 1 is the updated player object, applied before GameManager
                    // is told. On failure field 1 is an int error code, and only the
                    // not-enough-gems code shows a message.
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("Purchase Energy resultSuccess");

                        HandlePlayerObject(message.GetString(1));

                        SingletonPersistent<GameManager>.Instance.EnergyPurchaseResult(true);
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.EnergyPurchaseResult(false);
                        ServerErrorCode errorCode = (ServerErrorCode)message.GetInt(1);
                        if (errorCode == ServerErrorCode.NotEnoughGems)
                        {
                            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotEnoughFishheads");
                        }
                    }
                    break;
                case LobbyMessage.IAPPurchaseResult:
                    // Every result, accepted or declined, ends with a HUD refresh.
                    Debug.Log("IAP purchase result: " + message.GetString(0) + " message count: " + message.Count);

                    if (message.GetString(0) == resultSuccess)
                    {
                        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("in_app_purchase_server_success");
                        Debug.Log("IAP purchase success, receipt validated");
                        HandlePlayerObject(message.GetString(1));

                        // An optional field 2 names the product. The first entry in
                        // IAPManager.storeProducts with that productID supplies the currency and
                        // amount shown. If no product matches, no success panel appears.
                        if (message.Count > 2)
                        {
                            Debug.Log("IAP message structure is: " + message.GetString(0) + " : " + message.GetString(1) + " : " + message.GetString(2));
                            string productID = message.GetString(2);
                            foreach (StoreProduct p in SingletonPersistent<IAPManager>.Instance.storeProducts)
                            {
                                if (p.productID == productID)
                                {
                                    Singleton<StoreScreenUIManager>.Instance.ShowPurchaseSuccess(p.currencyType, p.amount);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("in_app_purchase_server_decline");
                        Debug.Log("IAP purchase failed, receipt not validated");
                    }

                    Singleton<HUDUIManager>.Instance.RefreshHUD(false);
                    break;
                case LobbyMessage.EnhanceCardResult:
                    // Success carries the updated player object in field 1, applied before
                    // CardEnhanceResponse. A failure only passes false and logs field 1 as text.
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("EnhanceCardResult resultSuccess");

                        HandlePlayerObject(message.GetString(1));

                        SingletonPersistent<GameManager>.Instance.CardEnhanceResponse(true);
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.CardEnhanceResponse(false);

                        Debug.Log(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.SellCardsResult:
                    // Same layout as card enhancement: player object in field 1 on success, text
                    // reason in field 1 on failure.
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("SellCardResult resultSuccess");

                        HandlePlayerObject(message.GetString(1));

                        SingletonPersistent<GameManager>.Instance.CardSellResponse(true);
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.CardSellResponse(false);

                        Debug.Log(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.OpenCardPackResult:
                    // On success field 1 is a JSON array of card IDs and field 2 the updated
                    // player object. If field 1 is empty, the player object is not applied and
                    // OpenCardPackResult is not called.
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("OpenCardPackResult resultSuccess");

                        // open the pack
                        string cardsAdded = message.GetString(1);

                        if (cardsAdded != string.Empty)
                        {
                            List<object> cards = Json.Deserialize(cardsAdded) as List<object>;

                            // Example: field 1 "[12,40,7]" becomes cardData {12, 40, 7}. Each
                            // element is parsed from its text form.
                            int[] cardData = new int[cards.Count];
                            for (int i = 0; i < cardData.Length; i++)
                            {
                                int id = int.Parse(cards[i].ToString());
                                cardData[i] = id;
                            }
                            
                            HandlePlayerObject(message.GetString(2));

                            SingletonPersistent<GameManager>.Instance.OpenCardPackResult(true, cardData);
                        }
                    }
                    else
                    {
						// Field 1 is an int error code. Known codes choose a message, other codes
						// show none, and GameManager is told of the failure in every case.
						ServerErrorCode errorCode = (ServerErrorCode)message.GetInt(1);
						if (errorCode == ServerErrorCode.CardPackBuyLimitReached)
						{
							Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotPurchCardPack");
						}
						else if (errorCode == ServerErrorCode.NotEnoughGems)
                        {
							Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotEnoughRubies");
                        }
                        else if (errorCode == ServerErrorCode.NotEnoughCoins)
                        {
							Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotCandyForCardPack");
                        }
                        else if (errorCode == ServerErrorCode.UnableToLoadCardPack)
                        {
							Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mCardPackServerError");
                        }
                        else if (errorCode == ServerErrorCode.UnableToLoadCharacterCardDB)
                        {
                            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Unable to load characters from server");
                        }

                        SingletonPersistent<GameManager>.Instance.OpenCardPackResult(false, null);
                        Debug.Log(message.GetString(0) + " Description=" + (ServerErrorCode)message.GetInt(1));
                    }
                    break;
                case LobbyMessage.EvolveCardResult:
                    // In this result the player object sits at field 3, not field 1.
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("EvolveCardResult resultSuccess");

                        HandlePlayerObject(message.GetString(3));

                        SingletonPersistent<GameManager>.Instance.CardEvolveResponse(true);
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.CardEvolveResponse(false);
                        Debug.Log(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.QuestDetailsResult:
                    // Field 1 is the formation JSON and field 2 the quest ID, which is passed on
                    // with the decoded formation.
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("Quest details received: " + message.GetInt(2));
                        HandleQuestDetails(message.GetString(1), message.GetInt(2));
                    }
                    else
                    {
                        // A failure backs out of the quest: the loading screen closes, the home
                        // screen and map view return, and then a message is chosen by the error
                        // code.
                        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
                        Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(true);
                        Singleton<MapManager>.Instance.MoveToMapView();

                        ServerErrorCode errorCode = (ServerErrorCode)message.GetInt(1);
                        Debug.Log(message.GetString(0) + " Description=" + errorCode.ToString());

                        if (errorCode == ServerErrorCode.LockedQuest)
                        {
                            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mQuestLocked");
                        }
                        else if (errorCode == ServerErrorCode.UnableToLoadQuestOpponentFormation)
                        {
                            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotFindQuestForm");
                        }
                        else
                        {
                            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mErrorQuesting");
                        }
                    }
                    break;
                case LobbyMessage.StartBattleResult:
                    // Nothing is done on success; only failures are handled.
                    if (message.GetString(0) == resultSuccess)
                    {
                    }
                    else
                    {
                        ServerErrorCode errorCode = (ServerErrorCode)message.GetInt(1);
                        Debug.Log(message.GetString(0) + " Description=" + errorCode.ToString());

                        // Two error codes have their own GameManager handlers; any other code
                        // shows a generic restart message.
                        if (errorCode == ServerErrorCode.NotEnoughEnergy)
                        {
                            SingletonPersistent<GameManager>.Instance.StartBattleResultNoEnergy();
                        }
                        else if (errorCode == ServerErrorCode.EmptyFormation)
                        {
                            SingletonPersistent<GameManager>.Instance.StartBattleEmptyFormation();
                        }
                        else
                        {
                            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Error starting battle, please restart the game and try again");
                        }
                    }
                    break;
                case LobbyMessage.BattleResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                        // The pre-battle XP, XP cap, quest energy and energy cap are captured
                        // before the player object overwrites them. Example: at level 4 the XP cap
                        // comes from playerLevels[4], and if the new object reports level 5,
                        // levelUp becomes true.
                        bool levelUp = false;
                        int preLevel = SingletonPersistent<GameManager>.Instance.playerStats.currentLevel;

                        SingletonPersistent<GameManager>.Instance.preLevelUpPlayerXP = SingletonPersistent<GameManager>.Instance.playerStats.currentExperience;
                        // playerLevels is indexed by level number. GetPlayerLevelStats leaves
                        // index 0 empty and fills rows from index 1, and preLevel must stay within
                        // that array.
                        SingletonPersistent<GameManager>.Instance.preLevelUpPlayerMaxXP = SingletonPersistent<GameManager>.Instance.playerLevels[preLevel].xpToNextLevel;

                        SingletonPersistent<GameManager>.Instance.preLevelUpPlayerQuestEnergy = SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy;
                        SingletonPersistent<GameManager>.Instance.preLevelUpPlayerMaxQuestEnergy = SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy;

                        HandlePlayerObject(message.GetString(2)); //handle player object first because HandleBattleResult calls battleresult functions that update friendly deck based on the current stats of the player
                        if (SingletonPersistent<GameManager>.Instance.playerStats.currentLevel > preLevel)
                        {
                            levelUp = true;
                        }

                        // Field 1 is the JSON list of battle steps. It is decoded only after the
                        // player object has been applied.
                        HandleBattleResult(message.GetString(1), levelUp);

                        //Update PVP creature piece rewards
                        if (message.GetBoolean(4) == true)
                        {
                            //wants all creature pieces
                            GetPlayersCreaturePieces();
                        }
                        else if (message.Count > 5) //create pvp battle reward pieces
                        {
                            // Field 4 set to true reloads every creature piece from BigDB.
                            // Otherwise, when more than five fields exist, fields 5 to 9 are five
                            // ints collected as creatures, and fields 10 to 12 are three more ints
                            // passed straight to PVPBattlePointsEarnedResponse.
                            int[] creatures = new int[5];
                            creatures[0] = message.GetInt(5); creatures[1] = message.GetInt(6); creatures[2] = message.GetInt(7); creatures[3] = message.GetInt(8); creatures[4] = message.GetInt(9);
                            SingletonPersistent<GameManager>.Instance.PVPBattlePointsEarnedResponse(creatures, message.GetInt(10), message.GetInt(11), message.GetInt(12));
                        }
                    }
                    else
                    {
                        // Failure only logs the int error code from field 1.
                        ServerErrorCode errorCode = (ServerErrorCode)message.GetInt(1);
                        Debug.Log(message.GetString(0) + " Description=" + errorCode.ToString());
                    }
                    break;
                case LobbyMessage.ContinueBattleResult:
                    // only send a message if something went wrong
                    if (message.GetString(0) == resultFail)
                    {
                        SingletonPersistent<GameManager>.Instance.ContinueBattleResult(false);
                    }
                    break;
                case LobbyMessage.ConnectFacebookAccountResult:
                    //Successful Connect facebook --> (string)ResultSuccess
                    //Unsuccessful Connect facebook --> (string)ResultFail, (string)Description
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("Facebook connected to account");
                        SingletonPersistent<SocialManager>.Instance.FacebookConnectResult(true);
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description:" + message.GetString(1));
                        SingletonPersistent<SocialManager>.Instance.FacebookConnectResult(false);
                    }
                    break;
                case LobbyMessage.CreatureCompletedResult:
                    if (message.GetInt(0) != -1)
                    {
                        Debug.Log("Creature completed " + message.GetInt(0));
                        HandlePlayerObject(message.GetString(1));
                        lastCreaturePiecesDownloaded = message.GetString(2);

                        SingletonPersistent<GameManager>.Instance.CreatureCardCompleted(message.GetInt(0));
                    }
                    break;
                case LobbyMessage.TimedEnergyRefill:
                    if(message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("Energy refill");
                        // Field 1 is a bool and field 2 a float; both go straight to GameManager.
                        SingletonPersistent<GameManager>.Instance.PlayerTimedEnergyRefillReceived(message.GetBoolean(1), message.GetFloat(2));
                    }
                    break;
                case LobbyMessage.TimedCreatureRecharge:
                    Debug.Log("Creature durability recharge");
                    // This message has no result marker: field 0 is read directly as an int.
                    SingletonPersistent<GameManager>.Instance.CreatureDurabilityRecharged(message.GetInt(0));
                    break;
                case LobbyMessage.KeyStolen:
                    // Field 0 is an int and field 1 a string. An optional field 2 names who took
                    // the key, and without it an empty string is passed.
                    string stealer = string.Empty;
                    if(message.Count > 2)
                    {
                        stealer = message.GetString(2);
                    }
                    SingletonPersistent<GameManager>.Instance.CreatureKeyStolen(message.GetInt(0), message.GetString(1), stealer);
                    break;
                case LobbyMessage.FeedbackResult:
                    SingletonPersistent<GameManager>.Instance.SendFeedbackResult();
                    break;
                case LobbyMessage.ChangeLeaderCardIDResult:
                    // GameManager is notified on both branches, so any waiting UI is released
                    // either way.
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("Leadercard changed success");
                    }
                    else
                    {
						Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Unable to change your profile image to this card");
                    }
                    SingletonPersistent<GameManager>.Instance.ChangePlayerLeaderCardIDResult();
                    break;
                case LobbyMessage.PVPMatchSaveResult:
                    break;
                case LobbyMessage.OpenDailyRewardResult:
                    // The defaults describe a failed open: no reward and zero values. A success
                    // with only the marker gives a reward without event data. With more fields,
                    // field 1 is the player object and fields 2 to 4 are the event reward type,
                    // count and ID.
                    bool giveReward = false;
                    bool fromEvent = false;
                    int rewardType = 0;
                    int rewardCount = 0;
                    int rewardID = 0;

                    if(message.GetString(0) == resultSuccess)
                    {
                        giveReward = true;
                        Debug.Log("Daily reward open success");

                        if (message.Count > 1)
                        {
                            HandlePlayerObject(message.GetString(1));

                            //event data
                            fromEvent = true;
                            rewardType = message.GetInt(2);
                            rewardCount = message.GetInt(3);
                            rewardID = message.GetInt(4);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Daily reward open failed");
                        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("daily_reward_failed");
                    }

                    SingletonPersistent<GameManager>.Instance.DailyRewardResult(giveReward, fromEvent, rewardType, rewardCount, rewardID);
                    break;
                case LobbyMessage.WakeCreatureResult:
                    // Field 1 is the creature ID on success but the int error code on failure.
                    // Failures report -1 as the creature.
                    if (message.GetString(0) == resultSuccess)
                    {
                        int creatureID = message.GetInt(1);
                        HandlePlayerObject(message.GetString(2));
                        SingletonPersistent<GameManager>.Instance.CreatureWakeResult(true, creatureID);
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.CreatureWakeResult(false, -1);
                        ServerErrorCode errorCode = (ServerErrorCode)message.GetInt(1);
                        Debug.LogWarning("Unable to restore creature durability, error " + errorCode);
                        if (errorCode == ServerErrorCode.CreatureDurabilityAlreadyFull)
                        {
                            //already recharged
                        }
                        else if (errorCode == ServerErrorCode.NotEnoughGems)
                        {
                        }
                        else if (errorCode == ServerErrorCode.NoPlayerObject)
                        {
                        }
                    }
                    break;
                case LobbyMessage.AdViewRewardResult:
                    // Success applies the player object from field 1. Failure reads an int error
                    // code and only logs it. GameManager gets the outcome either way.
                    bool giveAdReward = false;
                    if (message.GetString(0) == resultSuccess)
                    {
                        HandlePlayerObject(message.GetString(1));
                        giveAdReward = true;
                    }
                    else
                    {
                        ServerErrorCode errorCode = (ServerErrorCode)message.GetInt(1);
                        Debug.LogWarning("Ad view reward failed " + errorCode);
                        if (errorCode == ServerErrorCode.TooManyAdViews)
                        {
                            //too many ad views
                        }
                    }

                    SingletonPersistent<GameManager>.Instance.AdViewResult(giveAdReward);
                    break;
                case LobbyMessage.AchievementGetResult:
                    // Success fields: 1 player object, 2 achievement ID, 3 prize, 4 prize type.
                    // AchievementResult takes them in the order type, prize, ID.
                    bool giveAchievementReward = false;
                    if (message.GetString(0) == resultSuccess)
                    {
                        HandlePlayerObject(message.GetString(1));
                        int achievementID = message.GetInt(2);
                        int prize = message.GetInt(3);
                        int prizeType = message.GetInt(4);
                        giveAchievementReward = true;
                        SingletonPersistent<GameManager>.Instance.AchievementResult(giveAchievementReward, prizeType, prize, achievementID);
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.AchievementResult(giveAchievementReward, 0, 0, 0);
                    }
                    break;
                case LobbyMessage.NewsMessagesRequestResult:
                    // Field 1 is the message count, and each message then takes six fields
                    // starting at index 2.
                    bool given = false;
                    if (message.GetString(0) == resultSuccess)
                    {
                        given = true;
                        NewsMessage[] newMessages = new NewsMessage[message.GetInt(1)];
                        for (int i = 0; i < message.GetInt(1); i++)
                        {
                            // offset = (i + 1) * 6 puts message i at indices 6i+2 to 6i+7.
                            // Example: i = 0 reads the date from 2, title 3, body 4, reward flag
                            // 5, viewability 6 and icon 7; i = 1 starts at 8.
                            int offset = (i + 1) * 6;

                            newMessages[i].date = message.GetString((uint)(offset - 4));
                            newMessages[i].title = message.GetString((uint)(offset - 3));
                            newMessages[i].messageBody = message.GetString((uint)(offset - 2));
                            newMessages[i].givesReward = message.GetBoolean((uint)(offset - 1));
                            newMessages[i].viewability = (NewsMessageViewability)message.GetInt((uint)offset);
                            newMessages[i].icon = (MessageIcons)message.GetInt((uint)offset+1);
                        }

                        SingletonPersistent<GameManager>.Instance.NewsMessageResult(given, newMessages);
                    }
                    else
                    {
                        SingletonPersistent<GameManager>.Instance.NewsMessageResult(given, null);
                    }
                    break;
                case LobbyMessage.DebugGiveAllCardsResult:
                    // Debug path. Field 1 is a JSON object holding the three decks, each rebuilt
                    // through SetPlayerDeck. The formation is then reset to rows × columns empty
                    // slots, for example 3 × 5 gives 15 slots of CardType.None. The row and column
                    // counts come from GetGlobalVariablesData, which must have run first.
                    if (message.GetString(0) == resultSuccess)
                    {
                        Dictionary<string, object> deckListings = Json.Deserialize(message.GetString(1)) as Dictionary<string, object>;
                        List<object> creatureDeck = deckListings["creatureDeck"] as List<object>;
                        List<object> stackCardDeck = deckListings["stackDeck"] as List<object>;
                        List<object> characterCardDeck = deckListings["characterDeck"] as List<object>;
                        SetPlayerDeck(CardType.Character, characterCardDeck);
                        SetPlayerDeck(CardType.Creature, creatureDeck);
                        SetPlayerDeck(CardType.StackCard, stackCardDeck);
                        PlayerFormationCard[] formation = new PlayerFormationCard[SingletonPersistent<GameManager>.Instance.formationRows * SingletonPersistent<GameManager>.Instance.formationColumns];
                        for (int i = 0; i < formation.Length; i++)
                        {
                            PlayerFormationCard pFC = new PlayerFormationCard();
                            pFC.cardType = CardType.None;
                            formation[i] = pFC;
                        }
                        SingletonPersistent<GameManager>.Instance.PlayerFormationDownloaded(formation);

                        Singleton<HomeScreenUIManager>.Instance.ShowDebugPanel(false);
                        Debug.Log("DEBUG MODE: All cards added to player deck");
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.DebugRefillEnergyResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                        // Quest energy takes the server's value from field 1, while PvP energy is
                        // set to the locally known maximum.
                        int energy = message.GetInt(1);
                        SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy = energy;
                        SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy = SingletonPersistent<GameManager>.Instance.maxPvPEnergy;

                        Singleton<HUDUIManager>.Instance.RefreshHUD();
                        Singleton<HomeScreenUIManager>.Instance.ShowDebugPanel(false);
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.DebugGive50KCoinsResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                        // The coin total from field 1 replaces the local value rather than being
                        // added to it.
                        int coins = message.GetInt(1);
                        SingletonPersistent<GameManager>.Instance.playerStats.currentCoins = coins;

                        Singleton<HUDUIManager>.Instance.RefreshHUD();
                        Singleton<HomeScreenUIManager>.Instance.ShowDebugPanel(false);
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.DebugGive100GemsResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                        // As with coins, the gem total from field 1 replaces the local value.
                        int gems = message.GetInt(1);
                        SingletonPersistent<GameManager>.Instance.playerStats.currentGems = gems;

                        Singleton<HUDUIManager>.Instance.RefreshHUD();
                        Singleton<HomeScreenUIManager>.Instance.ShowDebugPanel(false);
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.DebugResetAccountResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                        // After the fresh player object is applied, a reset sends the player back
                        // through faction selection with the debug and settings panels closed.
                        HandlePlayerObject(message.GetString(1));

                        Singleton<MapManager>.Instance.UpdateQuestPathProgress();
                        Singleton<HUDUIManager>.Instance.RefreshHUD();
                        Singleton<HomeScreenUIManager>.Instance.ShowDebugPanel(false);
                        Singleton<HomeScreenUIManager>.Instance.ShowSettingsPanel(false);
                        Singleton<FactionSelectionScreenUIManager>.Instance.ShowFactionSelectionPanel(true);
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.DebugCreateTestAccountsResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("create test accounts success");
                        Singleton<HomeScreenUIManager>.Instance.ShowDebugPanel(false);
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.DebugGive5CreatureKeysResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("creature keys given");
                        // Field 1 is a creature-piece JSON array, applied straight away.
                        HandlePlayerCreaturePieces(message.GetString(1));

                        Singleton<HomeScreenUIManager>.Instance.ShowDebugPanel(false);
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.DebugCreateFakeScoresResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                        Debug.Log("fake scores added");
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;
                case LobbyMessage.GetLeaderboardResult:
                    if (message.GetString(0) == resultSuccess)
                    {
                    }
                    else
                    {
                        Debug.LogWarning(message.GetString(0) + " Description=" + message.GetString(1));
                    }
                    break;

                default:
                    // Reached for LobbyMessage values without a case. Fields 0 and 1 are read as
                    // strings for the log.
                    Debug.LogWarning(message.GetString(0) + " Lobby Message Switch Statement NOT FOUND! Message: " + message.GetString(1));
                    break;
            }
        }
    }

    /// <summary>
    /// Handle the incoming player deck data, json -> card[]
    /// </summary>
    void SetPlayerDeck(CardType deckType, List<object> deckUserData)
    {
        //Get proper card database (or relevant props)(preferably done once) to find card template to duplicate based on soft card ID
        Card[] cardDB = new Card[0];
        // Picks the master deck to copy cards from. Types other than the three deck types keep the
        // empty array and stop at the check below.
        switch (deckType)
        {
            case CardType.Character:
                cardDB = SingletonPersistent<GameManager>.Instance.masterCharacterDeck;
                break;
            case CardType.Creature:
                cardDB = SingletonPersistent<GameManager>.Instance.masterCreatureDeck;
                break;
            case CardType.StackCard:
                cardDB = SingletonPersistent<GameManager>.Instance.masterStackCardDeck;
                break;
            default:
                break;
        }
        // With an empty master deck no Downloaded call is made for that deck type.
        if (cardDB.Length <= 0) //failsafe cause only some card types have decks
        {
            Debug.LogError("Cannot get correct master deck for setting the player's deck");
            return;
        }

        Card[] decoded = new Card[deckUserData.Count];

        for (int i = 0; i < decoded.Length; i++)
        {
            // Each entry is a JSON object. Its position i becomes the card's deckIndex, which
            // SellCards later sends back as "index".
            Dictionary<string, object> cardData = deckUserData[i] as Dictionary<string, object>;
            Card carddata = new Card();
            if (cardData.TryGetValue("id", out object cardid))
            {
                int id = int.Parse(cardid.ToString());
                // Linear search of the master deck. The first card with the same ID is copied
                // through new Card(c). If none matches, the blank Card stays and only the per-type
                // fields below are filled.
                foreach (Card c in cardDB)
                {
                    if (c.cardID == id)
                    {
                        carddata = new Card(c);
                        break;
                    }
                }

                // Character entries must carry evolution, level, attackBonus and defenseBonus. All
                // four overwrite the copied master values, and a missing key throws at its parse.
                if (deckType == CardType.Character)
                {
                    cardData.TryGetValue("evolution", out object evolution);
                    int evo = int.Parse(evolution.ToString());
                    cardData.TryGetValue("level", out cardid);
                    int lvl = int.Parse(cardid.ToString());
                    cardData.TryGetValue("attackBonus", out object attackB);
                    int attackBonus = int.Parse(attackB.ToString());
                    cardData.TryGetValue("defenseBonus", out object defB);
                    int defenseBonus = int.Parse(defB.ToString());

                    carddata.evolution = evo;
                    carddata.level = lvl;
                    carddata.attackBonus = attackBonus;
                    carddata.defenseBonus = defenseBonus;
                }
                else if (deckType == CardType.Creature)
                {
                    // Creature entries need durability and level. sleep is optional and is parsed
                    // as a DateTime only when present.
                    cardData.TryGetValue("durability", out object durability);
                    int durabilityVal = int.Parse(durability.ToString());

                    cardData.TryGetValue("level", out cardid);
                    int lvl = int.Parse(cardid.ToString());

                    if (cardData.TryGetValue("sleep", out object sleepy)) 
                    {
                        DateTime sleep = DateTime.Parse(sleepy.ToString());
                        carddata.sleep = sleep;
                    }

                    carddata.creatureDurability = durabilityVal;
                    carddata.level = lvl;
                }
                else if (deckType == CardType.StackCard)
                {
                    // Stack entries carry only a quantity, which is required.
                    cardData.TryGetValue("quantity", out object quantity);
                    int qty = int.Parse(quantity.ToString());
                    carddata.stackCardQuantity = qty;
                }
            }
            else
            {
                // An entry without an id becomes an empty slot of type None and still keeps its
                // position in the deck.
                carddata.cardType = CardType.None;
            }
            carddata.deckIndex = i;
            decoded[i] = carddata;
        }

        switch (deckType)
        {
            case CardType.Character:
                SingletonPersistent<GameManager>.Instance.PlayerCharacterCardDeckDownloaded(decoded);
                break;
            case CardType.Creature:
                SingletonPersistent<GameManager>.Instance.PlayerCreatureCardDeckDownloaded(decoded);
                break;
            case CardType.StackCard:
                SingletonPersistent<GameManager>.Instance.PlayerStackCardDeckDownloaded(decoded);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Ignore the last downloaded creature message and update the player's creature pieces based on the last downloaded result
    /// </summary>
    public void UpdatePlayersCreaturePieces()
    {
        // Applies the stored JSON once and clears it, so a second call without a new
        // CreatureCompletedResult does nothing.
        if (lastCreaturePiecesDownloaded != string.Empty)
        {
            HandlePlayerCreaturePieces(lastCreaturePiecesDownloaded);
            lastCreaturePiecesDownloaded = string.Empty;
        }
    }

    /// <summary>
    /// Completion function for receiving the player's creature piece data, json -> player object
    /// </summary>
    void HandlePlayerCreaturePieces(string json)
    {
        // An empty string means no update. Otherwise each array element is parsed from its text
        // form into an int, and the whole set replaces the list sent to GameManager.
        if (json != string.Empty)
        {
            List<object> listings = Json.Deserialize(json) as List<object>;

            int[] obtainedCreaturePieces = new int[listings.Count];
            for(int i = 0; i < obtainedCreaturePieces.Length; i++)
            {
                int val = int.Parse(listings[i].ToString());
                obtainedCreaturePieces[i] = val;
            }

            SingletonPersistent<GameManager>.Instance.PlayerCreaturePiecesDownloaded(obtainedCreaturePieces);
        }
    }

    /// <summary>
    /// Completion function for receiving the player event rewards, json -> player rewards object
    /// </summary>
    void HandleEventRewards(string json)
    {
        if (json != string.Empty)
        {
            // Each entry needs date, rank, score and reward keys. TryParse leaves a field at its
            // default (0 or DateTime.MinValue) when the text does not parse, so bad values do not
            // stop the list.
            List<object> eventResultList = Json.Deserialize(json) as List<object>;
            EventResult[] results = new EventResult[eventResultList.Count];
            for(int i = 0; i < eventResultList.Count; i++)
            {
                Dictionary<string, object> res = eventResultList[i] as Dictionary<string, object>;
                EventResult result = new EventResult();

                DateTime.TryParse(res["date"].ToString(), out result.date);
                int.TryParse(res["rank"].ToString(), out result.rank);
                int.TryParse(res["score"].ToString(), out result.score);
                int.TryParse(res["reward"].ToString(), out result.rewardID);
                results[i] = result;
            }

            SingletonPersistent<GameManager>.Instance.PlayerEventResultsDownloaded(results);
        }
    }

    /// <summary>
    /// Completion function for receiving the player data, json -> player object
    /// </summary>
    void HandlePlayerObject(string json)
    {
        // Decodes the full player object. Keys read with the indexer are required and throw
        // KeyNotFoundException when absent. Keys checked with ContainsKey first are optional and
        // fall back to the defaults declared beside them.
        Dictionary<string, object> login = Json.Deserialize(json) as Dictionary<string, object>;

        int currentQuest, currentAreaCardsKilled;
        // -1 stands for "no leaderCardID sent".
        int leaderCardID = -1;
        int currentQuestEnergy;
        float currentPvPEnergy;
        int currentCoins, currentGems, currentLevel, currentXP;
        if (login.ContainsKey("leaderCardID"))
        {
            int.TryParse(login["leaderCardID"].ToString(), out leaderCardID);
        }
        // These TryParse calls set the value to 0 when the text does not parse rather than
        // failing, but the key itself must exist.
        int.TryParse(login["currentQuest"].ToString(), out currentQuest);
        int.TryParse(login["currentAreaCardsKilled"].ToString(), out currentAreaCardsKilled);
        int.TryParse(login["questEnergy"].ToString(), out currentQuestEnergy);
        float.TryParse(login["PVPEnergy"].ToString(), out currentPvPEnergy);
        int.TryParse(login["coins"].ToString(), out currentCoins);
        int.TryParse(login["gems"].ToString(), out currentGems);
        int.TryParse(login["level"].ToString(), out currentLevel);
        int.TryParse(login["XP"].ToString(), out currentXP);
        string username = login["username"].ToString();
        bool useFBImage = false;
        if (login.ContainsKey("useFBProfileImage"))
        {
            bool.TryParse(login["useFBProfileImage"].ToString(), out useFBImage);
        }
        bool tutComplete = false;
        if (login.ContainsKey("tutorialComplete"))
        {
            bool.TryParse(login["tutorialComplete"].ToString(), out tutComplete);
        }

        // UtcNow is only the fallback for a missing key. If the key is present but does not parse,
        // TryParse sets DateTime.MinValue instead.
        DateTime playerLastLogin = DateTime.UtcNow;
        if (login.ContainsKey("lastLogin"))
        {
            DateTime.TryParse(login["lastLogin"].ToString(), out playerLastLogin);
        }

        int lifetimeSpend = 0;
        int lifetimePurchaseNumber = 0;
        if (login.ContainsKey("lifetimeSpend"))
        {
            int.TryParse(login["lifetimeSpend"].ToString(), out lifetimeSpend);
        }
        if (login.ContainsKey("lifetimePurchaseNumber"))
        {
            int.TryParse(login["lifetimePurchaseNumber"].ToString(), out lifetimePurchaseNumber);
        }
        
        DateTime startDate = new DateTime();
        if (login.ContainsKey("dateStarted"))
        {
            DateTime.TryParse(login["dateStarted"].ToString(), out startDate);
        }

        int dailyRewardCount = 0;
        int dailyRewardCountInSet = 0;
        DateTime dailyRewardLastOpened = new DateTime();
        // dailyRewardCount gates all three daily-reward keys, so when it is present,
        // dailyRewardCountInSet and dailyRewardLastOpened must be present too.
        if (login.ContainsKey("dailyRewardCount"))
        {
            int.TryParse(login["dailyRewardCount"].ToString(), out dailyRewardCount);
            int.TryParse(login["dailyRewardCountInSet"].ToString(), out dailyRewardCountInSet);
            DateTime.TryParse(login["dailyRewardLastOpened"].ToString(), out dailyRewardLastOpened);
        }

        string customerServiceID = string.Empty;
        if(login.ContainsKey("customerServiceID"))
        {
            customerServiceID = login["customerServiceID"].ToString();
        }

        string countryCode = string.Empty;
        if (login.ContainsKey("countryCode"))
        {
            countryCode = login["countryCode"].ToString();
        }
        else
        {
            // Fallback country code used when the player object has none.
            countryCode = "IG";
        }

        int dailyEventScore = 0;
        int weeklyEventScore = 0;
        // weeklyEventScore is read only when dailyEventScore exists, and is then required.
        if(login.ContainsKey("dailyEventScore"))
        {
            int.TryParse(login["dailyEventScore"].ToString(), out dailyEventScore);
            int.TryParse(login["weeklyEventScore"].ToString(), out weeklyEventScore);
        }

        int adViewsToday = 0;
        if(login.ContainsKey("adViewsToday"))
        {
            int.TryParse(login["adViewsToday"].ToString(), out adViewsToday);
        }

        // achievementRewards is required and must be a JSON array whose elements parse as ints.
        List<object> achievementList = login["achievementRewards"] as List<object>;
        int[] achievementRewards = new int[achievementList.Count];
        for (int i = 0; i < achievementList.Count; i++)
        {
            int val = int.Parse(achievementList[i].ToString());
            achievementRewards[i] = val;
        }

        int extraEnergyRefills = 0;
        if(login.ContainsKey("extraEnergyRefills"))
        {
            int.TryParse(login["extraEnergyRefills"].ToString(), out extraEnergyRefills);
        }

        // The scalar stats are delivered in one call before the card packs, tickets, decks and
        // formations, which follow in separate calls.
        SingletonPersistent<GameManager>.Instance.PlayerStatsDownloaded(username, leaderCardID, currentQuest, currentAreaCardsKilled, currentQuestEnergy, currentPvPEnergy,
            currentCoins, currentGems, currentLevel, currentXP, tutComplete, useFBImage, playerLastLogin,
            lifetimeSpend, lifetimePurchaseNumber, startDate, dailyRewardCount, dailyRewardCountInSet,
            dailyRewardLastOpened, customerServiceID, dailyEventScore, weeklyEventScore, adViewsToday, achievementRewards, extraEnergyRefills, countryCode);

        

        // All six of these list keys are required. cardPacksOpened and currentQuestFormation are
        // optional and default to empty lists.
        List<object> formationList = login["formationCards"] as List<object>;
		List<object> creatureDeckList = login["creatureDeck"] as List<object>;
        List<object> stackCardDeckList = login["stackDeck"] as List<object>;
        List<object> characterCardDeckList = login["characterDeck"] as List<object>;
        List<object> pvpSlotsList = login["pvpCreatureSlots"] as List<object>;
        List<object> ticketsList = login["tickets"] as List<object>;
        List<object> packsOpened = new List<object>();
        if (login.ContainsKey("cardPacksOpened"))
        {
            packsOpened = login["cardPacksOpened"] as List<object>;
        }

        // Example: cardPacksOpened [3,5] becomes packs {3, 5}.
        int[] packs = new int[packsOpened.Count];
        for (int i = 0; i < packsOpened.Count; i++)
        {
            int val = int.Parse(packsOpened[i].ToString());
            packs[i] = val;
        }
        SingletonPersistent<GameManager>.Instance.PlayerCardPacksOpenedDownloaded(packs);

        List<object> tempForm = new List<object>();
        if (login.ContainsKey("currentQuestFormation"))
        {
            tempForm = login["currentQuestFormation"] as List<object>;
        }


        int[] tickets = new int[ticketsList.Count];
        for (int i = 0; i < ticketsList.Count; i++)
        {
            int val = int.Parse(ticketsList[i].ToString());
            tickets[i] = val;
        }
        SingletonPersistent<GameManager>.Instance.PlayerCardPackTicketsDownloaded(tickets);


        // All three decks are delivered before the formations at the end of this method.
        SetPlayerDeck(CardType.Character, characterCardDeckList);
        SetPlayerDeck(CardType.Creature, creatureDeckList);
        SetPlayerDeck(CardType.StackCard, stackCardDeckList);


        // Each slot points at a deck card by index. "index" is preferred and "id" is accepted
        // instead; a slot with neither is skipped, which leaves that array element at its default.
        PlayerFormationCard[] formation = new PlayerFormationCard[formationList.Count];
        for (int i = 0; i < formation.Length; i++)
        {
            Dictionary<string, object> formationSlot = formationList[i] as Dictionary<string, object>;
            PlayerFormationCard card = new PlayerFormationCard();
            if (formationSlot.ContainsKey("cardtype"))
            {
                int cardIndex = 0;
                formationSlot.TryGetValue("cardtype", out object cardTypeGot);
                CardType cardtype = (CardType)int.Parse(cardTypeGot.ToString());

                if (formationSlot.TryGetValue("index", out object index))
                {
                    cardIndex = int.Parse(index.ToString());
                }
                else if (formationSlot.TryGetValue("id", out index))
                {
                    cardIndex = int.Parse(index.ToString());
                }
                else
                {
                    continue; //no way to track this card so skip it
                }

                card.cardIndex = cardIndex;
                card.cardType = cardtype;
                // Stack card slots also carry a quantity, which is required for that type.
                if (cardtype == CardType.StackCard)
                {
                    formationSlot.TryGetValue("quantity", out cardTypeGot);
                    int quant = int.Parse(cardTypeGot.ToString());
                    card.cardQuantity = quant;
                }
            }
            else
            {
                // A slot without cardtype is an empty position.
                card.cardType = CardType.None;
            }
            formation[i] = card;
        }

        // Each PvP slot object must carry slotID, parsed as an int.
        int[] pvpSlots = new int[pvpSlotsList.Count];
        for (int i = 0; i < pvpSlots.Length; i++)
        {
            Dictionary<string, object> slot = pvpSlotsList[i] as Dictionary<string, object>;
            slot.TryGetValue("slotID", out object slotIdGot);
            pvpSlots[i] = int.Parse(slotIdGot.ToString());
        }

        // A quest formation is delivered only when the key was present and its list is not empty.
        if (tempForm != null && tempForm.Count > 0)
        {
            Card[] tempFormation = new Card[tempForm.Count];

            // If the first entry has a formationid key, every entry becomes an empty placeholder
            // with cardID -1. Otherwise each entry is rebuilt from the master decks by its ID.
            bool dumbCheck = false;
            Dictionary<string, object> check0 = tempForm[0] as Dictionary<string, object>;
            if (check0.ContainsKey("formationid"))
            {
                dumbCheck = true;
            }

            for (int i = 0; i < tempFormation.Length; i++)
            {
                if (dumbCheck)
                {
                    tempFormation[i] = new Card();
                    tempFormation[i].cardType = CardType.None;
                    tempFormation[i].cardID = -1;
                }
                else
                {
                    // Rebuilt entries need id, cardtype, level and quantity; each one is parsed as
                    // an int.
                    Dictionary<string, object> tempFormationNonQuest = tempForm[i] as Dictionary<string, object>;
                    tempFormationNonQuest.TryGetValue("id", out object value);
                    int id = int.Parse(value.ToString());

                    tempFormationNonQuest.TryGetValue("cardtype", out value);
                    int cardtype = int.Parse(value.ToString());

                    tempFormationNonQuest.TryGetValue("level", out value);
                    int level = int.Parse(value.ToString());

                    tempFormationNonQuest.TryGetValue("quantity", out value);
                    int quantity = int.Parse(value.ToString());

                    tempFormation[i] = new Card();
                    // The three deck types copy the master card found by ID. None and any other
                    // type value keep a blank card with only the type set. Level and quantity then
                    // overwrite whatever was copied.
                    switch ((CardType)cardtype)
                    {
                        case CardType.Character:
                            tempFormation[i] = new Card(SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[id]);
                            break;
                        case CardType.Creature:
                            tempFormation[i] = new Card(SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[id]);
                            break;
                        case CardType.StackCard:
                            tempFormation[i] = new Card(SingletonPersistent<GameManager>.Instance.masterStackCardDeckByCardID[id]);
                            break;
                        case CardType.None:
                            tempFormation[i].cardType = CardType.None;
                            break;
                        default:
                            tempFormation[i].cardType = (CardType)cardtype;
                            break;
                    }
                    tempFormation[i].level = level;
                    tempFormation[i].stackCardQuantity = quantity;
                }
            }

            SingletonPersistent<GameManager>.Instance.PlayerCurrentQuestFormationDownloaded(tempFormation);
        }

        SingletonPersistent<GameManager>.Instance.PlayerPVPCreatureSlotsDownloaded(pvpSlots);
        SingletonPersistent<GameManager>.Instance.PlayerFormationDownloaded(formation);
    }

    /// <summary>
    /// Completion function for receiving the quest data and battle formation data, json -> card formation object
    /// </summary>
    void HandleQuestDetails(string json, int questID)
    {
        // Blank JSON is only logged, and QuestDetailsReceived is not called.
        if(json != string.Empty)
        {
            List<object> formationList = Json.Deserialize(json) as List<object>;

            Card[] formation = new Card[formationList.Count];
            for (int i = 0; i < formation.Length; i++)
            {
                Dictionary<string, object> slot = formationList[i] as Dictionary<string, object>;
                
                // Missing keys fall back to id 0, cardtype -1, level 1 and quantity 1. Example: an
                // entry {} gives a blank card whose type is cast from -1, with level 1 and
                // quantity 1, through the default branch below.
                int cardID;
                if (slot.TryGetValue("id", out object id))
                {
                    cardID = int.Parse(id.ToString());
                }
                else
                {
                    cardID = 0;
                }

                int cardType;
                if (slot.TryGetValue("cardtype", out object ctype))
                {
                    cardType = int.Parse(ctype.ToString());
                }
                else
                {
                    cardType = -1;
                }

                int cardLevel;
                if (slot.TryGetValue("level", out object level))
                {
                    cardLevel = int.Parse(level.ToString());
                }
                else
                {
                    cardLevel = 1;
                }

                int cardQuantity;
                if (slot.TryGetValue("quantity", out object quantity))
                {
                    cardQuantity = int.Parse(quantity.ToString());
                }
                else
                {
                    cardQuantity = 1;
                }

                formation[i] = new Card();
                switch ((CardType)cardType)
                {
                    case CardType.Character:
                        formation[i] = new Card(SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[cardID]);
                        break;
                    case CardType.Creature:
                        formation[i] = new Card(SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[cardID]);
                        break;
                    case CardType.StackCard:
                        formation[i] = new Card(SingletonPersistent<GameManager>.Instance.masterStackCardDeckByCardID[cardID]);
                        break;
                    case CardType.None:
                        formation[i].cardType = CardType.None;
                        break;
                    default:
                        formation[i].cardType = (CardType)cardType;
                        break;
                }
                formation[i].level = cardLevel;
                formation[i].stackCardQuantity = cardQuantity;
            }

            SingletonPersistent<GameManager>.Instance.QuestDetailsReceived(formation, questID);
        }
        else
        {
            Debug.LogError("Quest details recevied are blank for quest " + questID);
        }
    }

    /// <summary>
    /// Completion function for receiving the other player's formation, json -> pvp opponent object
    /// </summary>
    PVPOpponent HandlePVPOpponent(object opponentObject)
    {
        // Builds a PVPOpponent from one JSON object. key, username, level, XP, leaderCardID and
        // formation must be present; countryCode and score are optional.
        Dictionary<string, object> opponentJSON = opponentObject as Dictionary<string, object>;

        PVPOpponent opponentData = new PVPOpponent();

        opponentData.key = opponentJSON["key"].ToString();
        opponentData.username = opponentJSON["username"].ToString();
        if (opponentJSON.ContainsKey("countryCode")) {
            opponentData.countryCode = opponentJSON["countryCode"].ToString();
        }

        // TryGetValue leaves the value null when the key is missing, so these three parses require
        // their keys.
        opponentJSON.TryGetValue("level", out object level);
        opponentData.level = int.Parse(level.ToString());
        
        opponentJSON.TryGetValue("XP", out object xp);
        opponentData.xp = int.Parse(xp.ToString());
        
        opponentJSON.TryGetValue("leaderCardID", out object leadercardid);
        opponentData.leaderCardID = int.Parse(leadercardid.ToString());
        
        if (opponentJSON.TryGetValue("score", out object score))
        {
            opponentData.score = int.Parse(score.ToString());
        }

        List<object> formationList = opponentJSON["formation"] as List<object>;
        opponentData.formation = new Card[formationList.Count];

        for (int i = 0; i < formationList.Count; i++)
        {
            Dictionary<string, object> slot = formationList[i] as Dictionary<string, object>;
            Card card = new Card();
            // A slot is filled only when it has both cardtype and id; otherwise it becomes an
            // empty None slot.
            if (slot.ContainsKey("cardtype") && slot.ContainsKey("id"))
            {
                slot.TryGetValue("cardtype", out object cardtype);
                CardType cardType = (CardType)int.Parse(cardtype.ToString());
                slot.TryGetValue("id", out cardtype);
                int idx = int.Parse(cardtype.ToString());

                if (cardType == CardType.Character)
                {
                    // The search does not stop at the first match, so if the master deck holds
                    // duplicate IDs, the last match is used.
                    foreach (Card c in SingletonPersistent<GameManager>.Instance.masterCharacterDeck)
                    {
                        if (c.cardID == idx)
                        {
                            card = new Card(c);
                        }
                    }

                    // Characters require evolution and level. Creatures take level and durability
                    // only when present. Stack cards require quantity.
                    slot.TryGetValue("evolution", out object evo);
                    int evolution = int.Parse(evo.ToString());
                    slot.TryGetValue("level", out object lvl);
                    int cardLevel = int.Parse(lvl.ToString());


                    card.evolution = evolution;
                    card.level = cardLevel;
                }
                else if (cardType == CardType.Creature)
                {
                    foreach (Card c in SingletonPersistent<GameManager>.Instance.masterCreatureDeck)
                    {
                        if (c.cardID == idx)
                        {
                            card = new Card(c);
                        }
                    }
                    if (slot.TryGetValue("level", out object lvl))
                    {
                        int cardLevel = int.Parse(lvl.ToString());
                        card.level = cardLevel;
                    }
                    if (slot.TryGetValue("durability", out object dura))
                    {
                        int dur = int.Parse(dura.ToString());
                        card.creatureDurability = dur;
                    }
                }
                else if (cardType == CardType.StackCard)
                {
                    foreach (Card c in SingletonPersistent<GameManager>.Instance.masterStackCardDeck)
                    {
                        if (c.cardID == idx)
                        {
                            card = new Card(c);
                        }
                    }
                    
                    slot.TryGetValue("quantity", out object quantity);
                    int qty = int.Parse(quantity.ToString());
                    card.stackCardQuantity = qty;
                }
            }
            else
            {
                card.cardType = CardType.None;
            }

            opponentData.formation[i] = card;
        }

        // post battle results
        if (opponentJSON.ContainsKey("availableCreaturePieces"))
        {
            // get the available creature pieces to steal
            List<object> creaturePieceData = opponentJSON["availableCreaturePieces"] as List<object>;
            // The list is built only when availableCreaturePieces is present. Each piece takes
            // whichever of its three IDs are sent, and the missing ones keep the CreaturePiece
            // defaults.
            opponentData.availableCreaturePieces = new List<CreaturePiece>();
            for (int i = 0; i < creaturePieceData.Count; i++)
            {
                Dictionary<string, object> piece = creaturePieceData[i] as Dictionary<string, object>;
                CreaturePiece creature = new CreaturePiece();

                if (piece.ContainsKey("creaturePieceID"))
                {
                    piece.TryGetValue("creaturePieceID", out object id);
                    creature.creaturePieceID = int.Parse(id.ToString());
                }
                if (piece.ContainsKey("creatureID"))
                {
                    piece.TryGetValue("creatureID", out object id);
                    creature.creatureID = int.Parse(id.ToString());
                }
                if (piece.ContainsKey("creaturePieceIDX"))
                {
                    piece.TryGetValue("creaturePieceIDX", out object id);
                    creature.creaturePieceIDX = int.Parse(id.ToString());
                }
                
                opponentData.availableCreaturePieces.Add(creature);
            }
        }

        return opponentData;
    }

    /// <summary>
    /// Completion function for receiving the battle results data, json -> battle step object
    /// </summary>
    void HandleBattleResult(string json, bool leveledUp)
    {
        // Each step is a JSON object with eleven required keys, decoded into BattleStepDetails and
        // kept in server order. An empty string skips BattleResultResponse and only logs.
        if (json != string.Empty)
        {
            List<object> stepsList = Json.Deserialize(json) as List<object>;

            List<BattleStepDetails> battleSteps = new List<BattleStepDetails>();

            for (int i = 0; i < stepsList.Count; i++)
            {
                Dictionary<string, object> step = stepsList[i] as Dictionary<string, object>;

                BattleStepDetails d = new BattleStepDetails();

                step.TryGetValue("player", out object player);
                d.playerIndex = int.Parse(player.ToString());

                step.TryGetValue("action", out object action);
                d.action = (BattleAction)int.Parse(action.ToString());

                step.TryGetValue("row", out object row);
                d.row = int.Parse(row.ToString());

                step.TryGetValue("column", out object column);
                d.column = int.Parse(column.ToString());

                step.TryGetValue("healthchange", out object change);
                d.healthChange = int.Parse(change.ToString());

                step.TryGetValue("targetrow", out object target_Row);
                d.targetRow = int.Parse(target_Row.ToString());

                step.TryGetValue("targetcolumn", out object target_Column);
                d.targetColumn = int.Parse(target_Column.ToString());

                step.TryGetValue("ability", out object ability);
                d.ability = int.Parse(ability.ToString());

                step.TryGetValue("rewardtype", out object rewardtype);
                d.reward = (RewardType)int.Parse(rewardtype.ToString());

                step.TryGetValue("rewardamount", out object rewardamount);
                d.rewardAmount = int.Parse(rewardamount.ToString());

                step.TryGetValue("rewardid", out object rewardid);
                d.rewardID = int.Parse(rewardid.ToString());

                battleSteps.Add(d);
            }

            SingletonPersistent<GameManager>.Instance.BattleResultResponse(battleSteps, leveledUp);
        }
        else
        {
            Debug.LogError("Battle results have no steps downloaded");
        }
    }

    /// <summary>
    /// Common function to setup database connection
    /// </summary>
    public void ConnectToDatabase()
    {
        // Connects if needed; Connected then calls GetGlobalVariablesData, whose version check
        // decides whether the master data download starts.
        ConnectLobby(Connected);
    }

    /// <summary>
    /// success function after connecting lobby
    /// </summary>
    void Connected()
    {
        // Always get the global variables to verify version and such
        GetGlobalVariablesData();
    }

    /// <summary>
    /// setup push data to be sent
    /// </summary>
    public void RegisterPushEndpoint()
    {
        // Skipped when the push ID is empty or the literal text "(null)". Without a client yet,
        // the method calls itself again through Invoke after 5 seconds and keeps doing so until
        // LobbyClient exists.
        if (SingletonPersistent<GameManager>.Instance.googlePushNotifyID != string.Empty && SingletonPersistent<GameManager>.Instance.googlePushNotifyID != "(null)")
        {
            if (LobbyClient != null)
            {
                LobbyClient.Notifications.RegisterEndpoint(
                "google-cloud-messaging",
                SingletonPersistent<GameManager>.Instance.googlePushNotifyID,
                null,
                true,
                delegate ()
                {
                    // success callback
                    Debug.Log("registered push notifications");
                    Debug.Log("push endpoint " + SingletonPersistent<GameManager>.Instance.googlePushNotifyID);
                },
                delegate (PlayerIOError err)
                {
                    Debug.Log("Unable to register push " + err.ToString());
                });
            }
            else
            {
                Invoke("RegisterPushEndpoint", 5);
            }
        }
    }

    #region LOBBY MESSAGES

    /// <summary>
    /// get the entry for a player with their fb ID
    /// </summary>
    public void CheckIfPlayerExistsWithFacebookID(string facebookID, System.Action successCallback = null, System.Action failCallback = null)
    {
        // Neither callback runs when there is no connection, so callers waiting on them get no
        // answer in that case.
        if(LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }
        
        // Looks up the PlayerObjects table through its byToken index with the Facebook ID. A null
        // object means no match and runs failCallback, and so does a load error.
        LobbyClient.BigDB.LoadSingle("PlayerObjects", "byToken", new object[] { facebookID }, delegate (DatabaseObject playerObject)
        {
            // success callback
            if (playerObject != null) 
            {
                Debug.Log("Facebook player found");
                if (successCallback != null)
                {
                    successCallback();
                }
            } 
            else 
            {
                Debug.Log("Facebook player not found");
                if (failCallback != null)
                {
                    failCallback();
                }
            }
        },
        delegate (PlayerIOError err)
        {
            // error callback
            if (failCallback != null)
            {
                failCallback();
            }
        });
    }

    /// <summary>
    /// Attach the player's profile to their facebook UID
    /// </summary>
    public void AddFacebookID(string facebookID)
    {
        if(LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The server answers with ConnectFacebookAccountResult, handled in HandleLobbyMessage.
        Message conResult = Message.Create(LobbyRequest.ConnectFacebookAccount.ToString());
        conResult.Add(facebookID);
        LobbyConnection.Send(conResult);
    }
    
    /// <summary>
    /// Get the keys owned by the player
    /// </summary>
    public void GetPlayersCreaturePieces()
    {
        // get the rows for the player
        object[] index = { SingletonPersistent<GameManager>.Instance.playerStats.playerDBKey };

        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        Debug.Log("Updating player's creature keys");

        // Reads up to 1000 rows from PlayerCreaturePieces for the player's database key, which is
        // set at login. Each row's pieceID becomes one entry, and an empty result sends nothing to
        // GameManager.
        LobbyClient.BigDB.LoadRange("PlayerCreaturePieces", "byUserKey", index, null, null, 1000,
            delegate (DatabaseObject[] foundObjectsResult)
            {
                if (foundObjectsResult != null && foundObjectsResult.Length > 0)
                {
                    int[] totalCreaturePieces = new int[foundObjectsResult.Length];

                    for (int i = 0; i < foundObjectsResult.Length; i++)
                    {
                        totalCreaturePieces[i] = foundObjectsResult[i].GetInt("pieceID");
                    }

                    SingletonPersistent<GameManager>.Instance.PlayerCreaturePiecesDownloaded(totalCreaturePieces);
                }
            },
            delegate (PlayerIOError err)
            {
                Debug.LogWarning("Error loading player's creature keys " + err.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Get the global variables that are setup in the back end, also calls for each major part of masterdata to be downloaded
    /// </summary>
    public void GetGlobalVariablesData()
    {
        // get the rows for the game variables
        string[] index = { "0", "versions" };

        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }
        // Loads two GlobalVariables rows by key: "0" holds the tuning values and "versions" the
        // list of allowed client versions.
        LobbyClient.BigDB.LoadKeys("GlobalVariables", index,
            delegate (DatabaseObject[] foundObjectsResult)
            {
                // success callback
                if (foundObjectsResult.Length > 0 && foundObjectsResult[0] != null)
                {
                    // since there are multiple game version numbers, search through array for a match
                    DatabaseObject versionObject = foundObjectsResult[1];
                    DatabaseArray versionList = versionObject.GetArray("client");
                    bool versionVerified = false;

                    for (int i = 0; i < versionList.Count; i++)
                    {
                        // Each entry is compared with the game version followed by the platform
                        // tag. For example, version "1.4" on this build must appear as
                        // "1.4android". Contains(i) skips positions with no value.
                        if (versionList.Contains(i) && versionList.GetString(i) == SingletonPersistent<GameManager>.Instance.gameVersion + platform)
                        {
                            versionVerified = true;
                            break;
                        }
                    }

                    // if one is a match, enable game
                    if (versionVerified)
                    {
                        Debug.Log("Game Version Verified");

                        DatabaseObject globalResult = foundObjectsResult[0];
                        // Required tuning values, each read by name from the "0" row into
                        // GameManager.
                        SingletonPersistent<GameManager>.Instance.formationRows = globalResult.GetInt("formationRows");
                        SingletonPersistent<GameManager>.Instance.formationColumns = globalResult.GetInt("formationColumns");
                        SingletonPersistent<GameManager>.Instance.formationCenterColumn = globalResult.GetInt("formationCenterColumn");
                        SingletonPersistent<GameManager>.Instance.maxCardEvolution = globalResult.GetInt("maxCardEvolution");
                        SingletonPersistent<GameManager>.Instance.evolutionStatMultiplier = globalResult.GetFloat("evolutionStatMultiplier");
                        SingletonPersistent<GameManager>.Instance.questRewardCoinsMultiplierMin = globalResult.GetInt("questRewardCoinsMultiplierMin");
                        SingletonPersistent<GameManager>.Instance.questRewardCoinsMultiplierMax = globalResult.GetInt("questRewardCoinsMultiplierMax");
                        SingletonPersistent<GameManager>.Instance.questRewardStackCardChance = globalResult.GetInt("questRewardStackCardChance");
                        SingletonPersistent<GameManager>.Instance.questRewardCreaturePieceChance = globalResult.GetInt("questRewardCreaturePieceChance");
                        SingletonPersistent<GameManager>.Instance.pvpCreatureBattleEnergyCost = globalResult.GetInt("pvpBattleEnergyCost");
                        SingletonPersistent<GameManager>.Instance.startingQuestEnergy = globalResult.GetInt("startingQuestEnergy");
                        SingletonPersistent<GameManager>.Instance.energyGainPerLevel = globalResult.GetInt("energyGainPerLevel");
                        SingletonPersistent<GameManager>.Instance.energyGainPerAlly = globalResult.GetInt("energyGainPerAlly");
                        SingletonPersistent<GameManager>.Instance.maxPvPEnergy = globalResult.GetInt("maxPVPEnergy");
                        SingletonPersistent<GameManager>.Instance.piecesPerCreature = globalResult.GetInt("piecesPerCreature");
                        SingletonPersistent<GameManager>.Instance.stackCardHealthPerCard = globalResult.GetInt("stackCardHealthPerCard");
                        // Minutes are stored as floats and truncated to whole minutes, so 7.9
                        // becomes 7.
                        SingletonPersistent<GameManager>.Instance.questEnergyMinutesToRefill = (int)globalResult.GetFloat("questEnergyMinutesToRefill");
                        SingletonPersistent<GameManager>.Instance.pvpEnergyMinutesToRefill = (int)globalResult.GetFloat("pvpEnergyMinutesToRefill");
                        SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill = (int)globalResult.GetFloat("creatureDurabilityMinutesToRefill");
                        SingletonPersistent<GameManager>.Instance.nameMaxLength = globalResult.GetInt("nameMaxLength");
                        SingletonPersistent<GameManager>.Instance.maxKeyCount = globalResult.GetInt("maxKeyCount");
                        SingletonPersistent<GameManager>.Instance.unlimitedKeysAtLevel = globalResult.GetInt("unlimitedKeysAtLevel");
                        SingletonPersistent<GameManager>.Instance.stackCardMaxQuantity = globalResult.GetInt("stackCardMaxQuantity");
                        SingletonPersistent<GameManager>.Instance.dailyRewardTimeZoneOffset = globalResult.GetInt("dailyRewardTimeZoneOffset");
                        SingletonPersistent<GameManager>.Instance.eventSortingInterval = globalResult.GetInt("eventScoreSortingInterval");

                        // Copied element by element, so the local array takes the server array's
                        // length.
                        DatabaseArray pointsPerRarity = globalResult.GetArray("basePointsPerRarity");
                        SingletonPersistent<GameManager>.Instance.basePointsPerRarity = new int[pointsPerRarity.Count];
                        for (int i = 0; i < pointsPerRarity.Count; i++)
                        {
                            SingletonPersistent<GameManager>.Instance.basePointsPerRarity[i] = pointsPerRarity.GetInt(i);
                        }

                        SingletonPersistent<GameManager>.Instance.basePointsPerStackCard = globalResult.GetInt("basePointsPerStackCard");
                        SingletonPersistent<GameManager>.Instance.abilityEffectCap = globalResult.GetFloat("abilityEffectCap");
                        SingletonPersistent<GameManager>.Instance.fourEnergyRubyCost = globalResult.GetInt("fourEnergyRubyCost");

                        // The optional values below keep their current GameManager value when the
                        // row lacks them.
                        if (globalResult.Contains("useAnalyticsGoogle"))
                        {
                            SingletonPersistent<GameManager>.Instance.useAnalyticsGoogle = globalResult.GetBool("useAnalyticsGoogle");
                        }
                        if (globalResult.Contains("useAnalyticsDeltaDNA"))
                        {
                            SingletonPersistent<GameManager>.Instance.useAnalyticsDeltaDNA = globalResult.GetBool("useAnalyticsDeltaDNA");
                        }

                        if (globalResult.Contains("eventTimeZoneOffset"))
                        {
                            SingletonPersistent<GameManager>.Instance.eventTimeOffset = globalResult.GetInt("eventTimeZoneOffset");
                        }
                        if (globalResult.Contains("pvpEventBattleEnergyCost"))
                        {
                            SingletonPersistent<GameManager>.Instance.pvpEventBattleEnergyCost = globalResult.GetInt("pvpEventBattleEnergyCost");
                        }

                        if (globalResult.Contains("creatureWakeCostPerMinute"))
                        {
                            SingletonPersistent<GameManager>.Instance.creatureWakeCostPerMinute = globalResult.GetInt("creatureWakeCostPerMinute");
                        }

                        if (globalResult.Contains("adViewDailyLimit"))
                        {
                            SingletonPersistent<GameManager>.Instance.adViewDailyLimit = globalResult.GetInt("adViewDailyLimit");
                        }

                        // Only a verified version reaches the master data download; a mismatch
                        // goes to IncorrectVersion instead.
                        SingletonPersistent<GameManager>.Instance.DownloadMasterData();
                    }
                    // if not, call for a version update
                    else
                    {
                        Debug.Log("Incorrect game version");
                        SingletonPersistent<GameManager>.Instance.IncorrectVersion();
                    }
                }
                else
                {
                    Debug.LogWarning("Global variables not downloaded");
                }
            },
            delegate (PlayerIOError err)
            {
                // error callback
                Debug.LogWarning(err.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Get the store products (do this early in case it's slower than other server messages)
    /// </summary>
    public void GetStoreProducts()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Loads up to 1000 products through the byProductID index with no bounds.
        LobbyClient.BigDB.LoadRange("StoreProducts", "byProductID", null, null, null, 1000,
            delegate (DatabaseObject[] foundObjectsResult)
            {
                // success callback
                if (foundObjectsResult.Length > 0 && foundObjectsResult[0] != null)
                {
                    StoreProduct[] products = new StoreProduct[foundObjectsResult.Length];
                    for (int i = 0; i < products.Length; i++)
                    {
                        DatabaseObject productObject = foundObjectsResult[i];
                        products[i] = new StoreProduct();
                        products[i].id = productObject.GetInt("id");
                        products[i].productID = productObject.GetString("productid");
                        products[i].displayName = productObject.GetString("displayname");
                        products[i].description = productObject.GetString("description");
                        products[i].imageName = productObject.GetString("imagename");
                        products[i].priceUSD = productObject.GetFloat("dollars");
                        products[i].currencyType = (InGameCurrency)productObject.GetInt("type");
                        products[i].amount = productObject.GetInt("value");
                        // isfeatured and isenabled are stored as ints: 0 means false and any other
                        // value true.
                        int featureInt = productObject.GetInt("isfeatured");
                        if (featureInt == 0)
                        {
                            products[i].isFeature = false;
                        }
                        else
                        {
                            products[i].isFeature = true;
                        }
                        int enabled = productObject.GetInt("isenabled");
                        if (enabled == 0)
                        {
                            products[i].isEnabled = false;
                        }
                        else
                        {
                            products[i].isEnabled = true;
                        }
                    }

                    SingletonPersistent<GameManager>.Instance.StoreProductsDownloaded(products);
                }
                else
                {
                    Debug.LogWarning("Store products not downloaded");
                }
            },
            delegate (PlayerIOError err)
            {
                // error callback
                Debug.LogWarning(err.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Get the daily rewards
    /// </summary>
    public void GetDailyRewards()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        LobbyClient.BigDB.LoadRange("DailyRewardsNew", "byID", null, null, null, 1000,
            delegate (DatabaseObject[] foundObjectsResult)
            {
                // success callback
                if (foundObjectsResult.Length > 0 && foundObjectsResult[0] != null)
                {
                    Reward[] rewards = new Reward[foundObjectsResult.Length];
                    for (int i = 0; i < rewards.Length; i++)
                    {
                        DatabaseObject rewardObject = foundObjectsResult[i];
                        rewards[i] = new Reward();
                        rewards[i].rewardType = (RewardType)rewardObject.GetInt("rewardtype");
                        rewards[i].rewardID = rewardObject.GetInt("rewardid");
                        rewards[i].amount = rewardObject.GetInt("amount");
                    }

                    SingletonPersistent<GameManager>.Instance.DailyRewardsDownloaded(rewards);
                }
                else
                {
                    Debug.LogWarning("daily rewards not downloaded");
                }
            },
            delegate (PlayerIOError err)
            {
                // error callback
                Debug.LogWarning(err.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Send request to change the player's name on the server side
    /// </summary>
    public void ChangePlayerNameRequest(string newName)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        Message changeName = Message.Create(LobbyRequest.ChangePlayerName.ToString());
        changeName.Add(newName);
        LobbyConnection.Send(changeName);
    }

    /// <summary>
    /// Sets the player's faction
    /// </summary>
    public void SendPlayerFactionRequest(FactionType faction)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        Message changeFaction = Message.Create(LobbyRequest.SetPlayerFaction.ToString());
        changeFaction.Add((int)faction);
        LobbyConnection.Send(changeFaction);
    }

    /// <summary>
    /// Get the list of all character cards
    /// </summary>
    public void GetCharacterCardsData()
    {
        string table;
        table = "Cards";

        object[] index = null;

        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Reads up to 1000 Cards rows through the byID index and builds character cards from them.
        LobbyClient.BigDB.LoadRange(table, "byID", index, null, null, 1000,
            delegate (DatabaseObject[] cardResults)
            {
                // success callback
                Card[] cards = new Card[cardResults.Length];
                for (int i = 0; i < cardResults.Length; i++)
                {
                    cards[i] = new Card();
                    cards[i].cardType = CardType.Character;
                    cards[i].cardName = cardResults[i].GetString("cardname");
                    cards[i].rarity = cardResults[i].GetInt("rarity");
                    cards[i].ability = cardResults[i].GetInt("ability");
                    cards[i].attack = cardResults[i].GetInt("attack");
                    cards[i].cardDescription = cardResults[i].GetString("description");
                    cards[i].cardID = cardResults[i].GetInt("id");
                    cards[i].deckCost = cardResults[i].GetInt("deckcost");
                    cards[i].defense = cardResults[i].GetInt("defense");
                    cards[i].evolution = cardResults[i].GetInt("evolution");
                    cards[i].health = cardResults[i].GetInt("health");
                    cards[i].fileName = cardResults[i].GetString("filename");
                    cards[i].level = cardResults[i].GetInt("level");
                    cards[i].range = (RangeType)cardResults[i].GetInt("range");
                    cards[i].xp = cardResults[i].GetInt("xp");

                    // family and faction are stored as enum member names. A name that does not
                    // parse falls back to None and is logged instead of stopping the load.
                    FamilyType parsedFamily;
                    try
                    {
                        parsedFamily = (FamilyType)System.Enum.Parse(typeof(FamilyType), cardResults[i].GetString("family"));
                    }
                    catch (System.Exception e)
                    {
                        parsedFamily = FamilyType.None;
                        Debug.LogError("Family type is not parsable for card " + cards[i].cardName + " " + e);
                    }

                    cards[i].family = parsedFamily;

                    FactionType parsedFaction;
                    try
                    {
                        parsedFaction = (FactionType)System.Enum.Parse(typeof(FactionType), cardResults[i].GetString("faction"));
                    }
                    catch (System.Exception e)
                    {
                        parsedFaction = FactionType.None;
                        Debug.LogError("Faction type is not parsable for card " + cards[i].cardName + " " + e);
                    }

                    cards[i].faction = parsedFaction;

                    // Character cards always count as a quantity of one.
                    cards[i].stackCardQuantity = 1;

                    cards[i].attackMax = cardResults[i].GetInt("maxattack");
                    cards[i].defenseMax = cardResults[i].GetInt("maxdefense");

                    // isenabled defaults to 1 when the row lacks it, so cards stay enabled unless
                    // they are set to 0.
                    int enabled = cardResults[i].GetInt("isenabled", 1);
                    if (enabled == 0)
                    {
                        cards[i].isEnabled = false;
                    }
                    else
                    {
                        cards[i].isEnabled = true;
                    }

                }

                SingletonPersistent<GameManager>.Instance.MasterCharacterCardDataDownloaded(cards);
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Loads the StackCards table into master stack cards, using the same row layout and enum
    /// parsing as the character loader.
    /// </summary>
    public void GetStackCardsData()
    {
        string table;
        table = "StackCards";

        object[] index = null;

        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        LobbyClient.BigDB.LoadRange(table, "byID", index, null, null, 1000,
            delegate (DatabaseObject[] cardResults)
            {
                // success callback
                Card[] cards = new Card[cardResults.Length];
                for (int i = 0; i < cardResults.Length; i++)
                {
                    cards[i] = new Card();
                    cards[i].cardType = CardType.StackCard;
                    cards[i].cardName = cardResults[i].GetString("cardname");
                    cards[i].rarity = cardResults[i].GetInt("rarity");
                    // Stack cards use fixed values for ability (-1), evolution, level and xp (all
                    // 1) instead of reading them, and start with a quantity of 10.
                    cards[i].ability = -1;
                    cards[i].attack = cardResults[i].GetInt("attack");
                    cards[i].cardDescription = cardResults[i].GetString("description");
                    cards[i].cardID = cardResults[i].GetInt("id");
                    cards[i].deckCost = cardResults[i].GetInt("deckcost");
                    cards[i].defense = cardResults[i].GetInt("defense");
                    cards[i].evolution = 1;
                    cards[i].health = cardResults[i].GetInt("health");
                    cards[i].fileName = cardResults[i].GetString("filename");
                    cards[i].level = 1;
                    cards[i].range = (RangeType)cardResults[i].GetInt("range");
                    cards[i].xp = 1;

                    FamilyType parsedFamily;
                    try
                    {
                        parsedFamily = (FamilyType)System.Enum.Parse(typeof(FamilyType), cardResults[i].GetString("family"));
                    }
                    catch (System.Exception e)
                    {
                        parsedFamily = FamilyType.None;
                        Debug.LogError("Family type is not parsable for card " + cards[i].cardName + " " + e);
                    }

                    cards[i].family = parsedFamily;

                    FactionType parsedFaction;
                    try
                    {
                        parsedFaction = (FactionType)System.Enum.Parse(typeof(FactionType), cardResults[i].GetString("faction"));
                    }
                    catch (System.Exception e)
                    {
                        parsedFaction = FactionType.None;
                        Debug.LogError("Faction type is not parsable for card " + cards[i].cardName + " " + e);
                    }
                    cards[i].faction = parsedFaction;

                    cards[i].stackCardQuantity = 10;

                    int enabled = cardResults[i].GetInt("isenabled", 1);
                    if (enabled == 0)
                    {
                        cards[i].isEnabled = false;
                    }
                    else
                    {
                        cards[i].isEnabled = true;
                    }

                }

                SingletonPersistent<GameManager>.Instance.MasterStackCardDataDownloaded(cards);
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Loads MetaPVE formation slots and hands them to BattleFormationDataDownloaded.
    /// </summary>
    public void GetPVEData(bool allData, int idx)
    {
        object[] indexes = null;

        string indexer;
        // allData loads every MetaPVE row through byID; otherwise only the rows whose byFormation
        // index equals idx are loaded.
        if (!allData)
        {
            indexer = "byFormation";
            indexes = new object[] { idx };
        }
        else
        {
            indexer = "byID";
        }

        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        LobbyClient.BigDB.LoadRange("MetaPVE", indexer, indexes, null, null, 1000,
            delegate (DatabaseObject[] PVEResults)
            {
                // success callback
                FormationSlot[] updatedSlots = new FormationSlot[PVEResults.Length];
                for (int i = 0; i < PVEResults.Length; i++)
                {
                    // Each row becomes one FormationSlot holding its position, card, level,
                    // quantity and formation ID.
                    updatedSlots[i] = new FormationSlot();
                    updatedSlots[i].slotID = PVEResults[i].GetInt("id");
                    updatedSlots[i].slotRow = PVEResults[i].GetInt("row");
                    updatedSlots[i].slotColumn = PVEResults[i].GetInt("col");
                    updatedSlots[i].slotCardID = PVEResults[i].GetInt("cardid");
                    updatedSlots[i].slotCardType = PVEResults[i].GetInt("cardtype");
                    updatedSlots[i].slotCardLevel = PVEResults[i].GetInt("cardlevel");
                    updatedSlots[i].slotCardQuantity = PVEResults[i].GetInt("cardquantity");
                    updatedSlots[i].formationID = PVEResults[i].GetInt("formationid");
                }
                SingletonPersistent<GameManager>.Instance.BattleFormationDataDownloaded(updatedSlots);
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });

    }

    ///<summary>
    ///Grab the latest quest level map from the server
    /// </summary>
    public void GetQuestData()
    {
        object[] indexes = null;

        
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Loads up to 1000 Quests rows through byID; each becomes one Quest in the order the rows
        // arrive.
        LobbyClient.BigDB.LoadRange("Quests", "byID", indexes, null, null, 1000,
            delegate (DatabaseObject[] LevelsResults)
            {
                // success callback
                Quest[] quests = new Quest[LevelsResults.Length];
                for (int i = 0; i < LevelsResults.Length; i++)
                {
                    quests[i] = new Quest();
                    quests[i].QuestID = LevelsResults[i].GetInt("id");
                    quests[i].QuestLand = LevelsResults[i].GetInt("land");
                    quests[i].QuestRegion = LevelsResults[i].GetInt("region");
                    quests[i].QuestArea = LevelsResults[i].GetInt("area");
                    quests[i].QuestStep = LevelsResults[i].GetInt("step");
                    quests[i].QuestEnergyCost = LevelsResults[i].GetInt("energy");
                    quests[i].QuestStackCard = LevelsResults[i].GetInt("stackcard");
                    quests[i].QuestCreatureID = LevelsResults[i].GetInt("creature"); //We are now tracking the CREATUREID of the reward character, will be -1 if there isn't one. This allows disabling the next quest until the player obtains the creature card
                    quests[i].QuestAreaCardTotal = LevelsResults[i].GetInt("areacardtotal");
                    int PVPIsEnabled = LevelsResults[i].GetInt("pvp");
                    if (PVPIsEnabled == 0) //whether this blocks the player from tapping to battle another player
                    {
                        quests[i].QuestIsPVP = false;
                    }
                    else
                    {
                        quests[i].QuestIsPVP = true;
                    }
                }
                SingletonPersistent<GameManager>.Instance.QuestsDataDownloaded(quests);
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Get the listings of player levels
    /// </summary>
    public void GetPlayerLevelStats()
    {
        object[] indexes = null;

        
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        LobbyClient.BigDB.LoadRange("PlayerLevelStats", "byLevel", indexes, null, null, 1000,
            delegate (DatabaseObject[] LevelsResults)
            {
                // success callback
                PlayerLevel[] playerLevels = new PlayerLevel[LevelsResults.Length + 1];
                playerLevels[0] = new PlayerLevel();

                for (int i = 0; i < LevelsResults.Length; i++)
                {
                    playerLevels[i + 1] = new PlayerLevel();
                    playerLevels[i+1].level = LevelsResults[i].GetInt("level");
                    playerLevels[i+1].xpToNextLevel = LevelsResults[i].GetInt("xptonextlevel");
                    playerLevels[i+1].maxAllies = LevelsResults[i].GetInt("maxallies");
                    playerLevels[i+1].baseEnergy = LevelsResults[i].GetInt("baseenergy");
                    playerLevels[i+1].maxDeckCost = LevelsResults[i].GetInt("maxdeckcost");
                }
                SingletonPersistent<GameManager>.Instance.PlayerLevelStatsDownloaded(playerLevels);
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Grab event reward data from the server
    /// </summary>
    public void GetEventRewardsData()
    {
        object[] indexes = null;

        
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Loads up to 1000 EventRewards rows; ticket type and event type are stored as ints and
        // cast to their enums.
        LobbyClient.BigDB.LoadRange("EventRewards", "byID", indexes, null, null, 1000,
            delegate (DatabaseObject[] eventResults)
            {
            
                // success callback
                EventReward[] events = new EventReward[eventResults.Length];
                for (int i = 0; i < eventResults.Length; i++)
                {
                    events[i] = new EventReward();

                    events[i].id = eventResults[i].GetInt("id");
                    events[i].displayName = eventResults[i].GetString("displayname");
                    events[i].percent = eventResults[i].GetInt("percent");
                    events[i].ticketValue = eventResults[i].GetInt("ticketvalue");
                    events[i].ticketType = (TicketType)eventResults[i].GetInt("tickettype");
                    events[i].candyValue = eventResults[i].GetInt("candyvalue");
                    events[i].fishheadValue = eventResults[i].GetInt("fishheadvalue");
                    events[i].eventType = (EventTypes)eventResults[i].GetInt("eventtype");
                    events[i].tier = eventResults[i].GetInt("tier");
                }
                SingletonPersistent<GameManager>.Instance.EventRewardsDownloaded(events);
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Grab the ability table from the server
    /// </summary>
    public void GetAbilitiesData()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Loads up to 1000 MetaAbilities rows through byID into the Ability list.
        LobbyClient.BigDB.LoadRange("MetaAbilities", "byID", null, null, null, 1000,
            delegate (DatabaseObject[] AbilitiesResults)
            {
                Ability[] abilities = new Ability[AbilitiesResults.Length];

                for (int i = 0; i < AbilitiesResults.Length; i++)
                {
                    abilities[i] = new Ability();

                    abilities[i].abilityID = AbilitiesResults[i].GetInt("id");
                    abilities[i].abilityName = AbilitiesResults[i].GetString("name");
                    abilities[i].abilityEffectPercentage = AbilitiesResults[i].GetFloat("effectpercentage");
                    abilities[i].abilityRange = (RangeType)AbilitiesResults[i].GetInt("range");
                    abilities[i].abilityTriggerChance = AbilitiesResults[i].GetInt("triggerchance");
                    abilities[i].abilityType = (AbilityType)AbilitiesResults[i].GetInt("abilitytype");
                    abilities[i].particleName = AbilitiesResults[i].GetString("particlename");

                    FamilyType parsedFamily;
                    try
                    {
                        // targetfamily and targetfaction are stored as ints and cast directly. The
                        // cast accepts any int, so the catch blocks only take effect when the read
                        // itself fails.
                        parsedFamily = (FamilyType)AbilitiesResults[i].GetInt("targetfamily");
                    }
                    catch (System.Exception e)
                    {
                        parsedFamily = FamilyType.None;
                        Debug.LogError("Family type is not parsable for ability " + abilities[i].abilityName + " " + e);
                    }
                    abilities[i].targetFamily = parsedFamily;

                    FactionType parsedFaction;
                    try
                    {
                        parsedFaction = (FactionType)AbilitiesResults[i].GetInt("targetfaction");
                    }
                    catch (System.Exception e)
                    {
                        parsedFaction = FactionType.None;
                        Debug.LogError("Faction type is not parsable for ability " + abilities[i].abilityName + " " + e);
                    }
                    abilities[i].targetFaction = parsedFaction;
                }

                SingletonPersistent<GameManager>.Instance.AbilitiesDownloaded(abilities);
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Grab the list of master creature cards
    /// </summary>
    public void GetCreatureData()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Loads up to 1000 MetaCreatures rows, adding each creature's size and piece list to the
        // usual card fields.
        LobbyClient.BigDB.LoadRange("MetaCreatures", "byID", null, null, null, 1000,
            delegate (DatabaseObject[] CreatureResults)
            {
                Card[] creatures = new Card[CreatureResults.Length];

                for (int i = 0; i < CreatureResults.Length; i++)
                {
                    creatures[i] = new Card();
                    creatures[i].cardType = CardType.Creature;
                    creatures[i].creatureWidth = CreatureResults[i].GetInt("creaturewidth");
                    creatures[i].creatureHeight = CreatureResults[i].GetInt("creatureheight");

                    creatures[i].cardName = CreatureResults[i].GetString("cardname");
                    creatures[i].ability = CreatureResults[i].GetInt("ability");
                    creatures[i].attack = CreatureResults[i].GetInt("attack");
                    creatures[i].cardDescription = CreatureResults[i].GetString("description");
                    creatures[i].cardID = CreatureResults[i].GetInt("id");
                    creatures[i].deckCost = CreatureResults[i].GetInt("deckcost");
                    creatures[i].defense = CreatureResults[i].GetInt("defense");
                    creatures[i].evolution = CreatureResults[i].GetInt("evolution");
                    creatures[i].health = CreatureResults[i].GetInt("health");
                    creatures[i].fileName = CreatureResults[i].GetString("filename");
                    creatures[i].level = CreatureResults[i].GetInt("level");
                    creatures[i].range = (RangeType)CreatureResults[i].GetInt("range");
                    creatures[i].xp = CreatureResults[i].GetInt("xp");
                    creatures[i].stackCardQuantity = 1;

                    // Each creature's CreaturePieces array holds objects whose id values make up
                    // the creature's piece list.
                    DatabaseArray creaturePieces = CreatureResults[i].GetArray("CreaturePieces");
                    int[] pieces = new int[creaturePieces.Count];
                    for (int j = 0; j < creaturePieces.Count; j++)
                    {
                        var obj = creaturePieces.GetObject(j);
                        pieces[j] = obj.GetInt("id");
                    }
                    creatures[i].creaturePieces = pieces;
                }
                SingletonPersistent<GameManager>.Instance.MasterCreatureCardDataDownloaded(creatures);
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Grab the list of the start card set for each faction from the server
    /// </summary>
    public void GetLeaderCardIDs()
    {
        // Three StartingLeaderCards rows are loaded by key.
        string[] indexes = { "0", "1", "2" };

        
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        LobbyClient.BigDB.LoadKeys("StartingLeaderCards", indexes,
            delegate (DatabaseObject[] leadercardResults)
            {
                // success callback
                int[,] startingLeaders = new int[3,2];
                for (int i = 0; i < leadercardResults.Length; i++)
                {
                    DatabaseArray cardListing = leadercardResults[i].GetArray("cards");
                    for (int j = 0; j < cardListing.Count; j++)
                    {
                        startingLeaders[i,j] = cardListing.GetInt(j);
                    }
                }
                SingletonPersistent<GameManager>.Instance.LeaderCardIDsDownloaded(startingLeaders);
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Grab the list of countries from the server
    /// </summary>
    public void GetCountryData()
    {
        object[] index = null;
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }
        
        // Starts the byCountryName range at "AA", reads up to 1000 rows, and replaces the
        // countries dictionary. Two rows with the same isoCode would make Dictionary.Add throw.
        // The flag dictionary is built after every country is added.
        LobbyClient.BigDB.LoadRange("CountryInfo", "byCountryName", index, "AA", null, 1000,
            delegate (DatabaseObject[] countryData)
            {
                // success callback
                SingletonPersistent<GameManager>.Instance.countries = new Dictionary<string, Country> ();

                foreach (DatabaseObject o in countryData)
                {
                    Country c = new Country();
                    c.countryName = o.GetString("countryName");
                    c.isoCode = o.GetString("isoCode");

                    Debug.Log("Loaded country " + c.countryName);
                    SingletonPersistent<GameManager>.Instance.countries.Add(c.isoCode, c);
                }

                SingletonPersistent<GameManager>.Instance.BuildCountryFlagSpriteDictionary();
            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Server connection error, please try again later");
            });
    }

    /// <summary>
    /// Send the FindPVPOpponents messsage, completion is that the player will either have battle results or a list of available opponents
    /// </summary>
    public void FindPVPOpponents(int pieceToSearch)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The search value is the only field; the answer arrives as FindPVPOpponentsResult.
        Message findPVPOpponents = Message.Create(LobbyRequest.FindPVPOpponents.ToString());
        findPVPOpponents.Add(pieceToSearch);
        LobbyConnection.Send(findPVPOpponents);
    }

    /// <summary>
    /// Send the FindPVPOpponentsForCreature messsage, completion is that the player will either have player list of players to fight about a specific creature
    /// </summary>
    public void FindPVPOpponentsForCreature(int creatureID)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Answered by FindPVPOpponentsForCreatureResult with the same opponent JSON layout.
        Message findPVPOpponents = Message.Create(LobbyRequest.FindPVPOpponentsForCreature.ToString());
        findPVPOpponents.Add(creatureID);
        LobbyConnection.Send(findPVPOpponents);
    }
  
    /// <summary>
    /// Send the FindLeaderboardOpponents messsage, completion is that the player will the player's overall leaderboard rank along with 
    /// the 100 top leaderboard players
    /// </summary>
    public void FindLeaderboardOpponents()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The request has no fields; the answer arrives as FindLeaderboardOpponentsResult.
        Message findLeaderboardOpponents = Message.Create(LobbyRequest.FindLeaderboardOpponents.ToString());
        LobbyConnection.Send(findLeaderboardOpponents);
    }

    /// <summary>
    /// Send the RequestPVPDetails message, retrieves the battle formation and basic details for this player for a pvp duel
    /// </summary>
    public void RequestPVPDetails(string userKey, bool isCreatureKeyBattle = false)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Fields are the opponent key, then the creature-key flag. The answer arrives as
        // PVPDetailsResult.
        Message requestMessage = Message.Create(LobbyRequest.RequestPVPDetails.ToString());
        requestMessage.Add(userKey);
        requestMessage.Add(isCreatureKeyBattle);
        LobbyConnection.Send(requestMessage);
    }

    /// <summary>
    /// Send the RequestQuestDetails message, retrieves the battle formation for this quest ID
    /// </summary>
    public void RequestQuestDetails(int questID)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Answered by QuestDetailsResult, which carries the formation JSON and echoes the quest
        // ID.
        Message requestMessage = Message.Create(LobbyRequest.RequestQuestDetails.ToString());
        requestMessage.Add(questID);
        LobbyConnection.Send(requestMessage);
    }

    /// <summary>
    /// Send the StartBattle message, initializes the battle server side and sends the result for the first battle round
    /// </summary>
    public void StartBattle(BattleType battleType, int questID)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The battle type goes as its int value, followed by the quest ID. StartBattleResult
        // handles only failures.
        Message requestMessage = Message.Create(LobbyRequest.StartBattle.ToString());
        requestMessage.Add((int)battleType);
        requestMessage.Add(questID);
        
        Debug.Log("!!!! Starting battle... " + battleType.ToString() + "," + questID);

        LobbyConnection.Send(requestMessage);
    }

    /// <summary>
    /// Send the ContinueBattle message, this will generate the results for the next part of a battle
    /// </summary>
    public void ContinueBattle()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The request has no fields. Only a failed ContinueBattleResult is acted on.
        Message requestMessage = Message.Create(LobbyRequest.ContinueBattle.ToString());
        LobbyConnection.Send(requestMessage);
    }

    /// <summary>
    /// Send the UpdateFormationList message, stores the formation the user has set for their defense squad
    /// </summary>
    public void UpdateFormationList(PlayerFormationCard[] formation)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Serializes the formation as {"formationCards":[...]} with one object per slot in order.
        // Empty and CreaturePart slots become {}, so positions are kept. Example: a stack card at
        // deck index 3 with quantity 5 becomes {"index":3,"cardtype":n,"quantity":5}.
        Dictionary<string, object> requestData = new Dictionary<string, object>();

		List<object> formationList = new List<object>();
		for(int i = 0; i < formation.Length; i++)
		{
			Dictionary<string, object> formationSlot = new Dictionary<string, object> ();
			if(formation[i].cardType != CardType.None && formation[i].cardType != CardType.CreaturePart)
			{
				formationSlot.Add("index", formation[i].cardIndex);
				formationSlot.Add("cardtype", (int)formation[i].cardType);
            }
            // Character and creature levels, evolution and durability are read from the current
            // decks at the slot's cardIndex, so that index must be valid for the matching deck.
            if (formation[i].cardType == CardType.Character)
            {
                formationSlot.Add("level", SingletonPersistent<GameManager>.Instance.currentCharacterDeck[formation[i].cardIndex].level);
                formationSlot.Add("evolution", SingletonPersistent<GameManager>.Instance.currentCharacterDeck[formation[i].cardIndex].evolution);
            }
            else if (formation[i].cardType == CardType.Creature)
            {
                formationSlot.Add("level", SingletonPersistent<GameManager>.Instance.currentCreatureDeck[formation[i].cardIndex].level);
                formationSlot.Add("durability", SingletonPersistent<GameManager>.Instance.currentCreatureDeck[formation[i].cardIndex].creatureDurability);
            }
            else if (formation[i].cardType == CardType.StackCard)
            {
                formationSlot.Add("quantity", formation[i].cardQuantity);
            }
			formationList.Add(formationSlot);
		}
        requestData.Add("formationCards", formationList); //array of card slots

        Message requestFormationUpdate = Message.Create(LobbyRequest.UpdateFormation.ToString());
        requestFormationUpdate.Add(Json.Serialize(requestData));
        LobbyConnection.Send(requestFormationUpdate);
    }

    /// <summary>
    /// Grab the list of card packs from the server
    /// </summary>
    public void GetCardPacksData()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        string table;
        table = "CardPacks";

        // Unlike most loaders, a failure here is only logged and shows no message panel.
        LobbyClient.BigDB.LoadRange(table, "byID", null, null, null, 1000,
            delegate (DatabaseObject[] CardPacksResult)
            {
                // success callback
                CardPack[] cardPacks = new CardPack[CardPacksResult.Length];
                for (int i = 0; i < CardPacksResult.Length; i++)
                {
                    cardPacks[i] = new CardPack();
                    cardPacks[i].id = CardPacksResult[i].GetInt("id");
                    cardPacks[i].name = CardPacksResult[i].GetString("name");
                    cardPacks[i].description = CardPacksResult[i].GetString("description");
                    cardPacks[i].bannerImageLoc = CardPacksResult[i].GetString("bannerimage");
                    cardPacks[i].thumbnailImageLoc = CardPacksResult[i].GetString("thumbnailimage");
                    cardPacks[i].weight1 = CardPacksResult[i].GetInt("weight1");
                    cardPacks[i].weight2 = CardPacksResult[i].GetInt("weight2");
                    cardPacks[i].weight3 = CardPacksResult[i].GetInt("weight3");
                    cardPacks[i].weight4 = CardPacksResult[i].GetInt("weight4");
                    cardPacks[i].weight5 = CardPacksResult[i].GetInt("weight5");
                    cardPacks[i].cost = CardPacksResult[i].GetInt("cost");
                    cardPacks[i].priority = CardPacksResult[i].GetInt("priority");
                    cardPacks[i].ticket = (TicketType)CardPacksResult[i].GetInt("ticket");
                    cardPacks[i].startDate = CardPacksResult[i].GetDateTime("startdate");
                    cardPacks[i].endDate = CardPacksResult[i].GetDateTime("enddate");
                    cardPacks[i].currency = (InGameCurrency)CardPacksResult[i].GetInt("currency");
                    int featureInt = CardPacksResult[i].GetInt("isfeatured");
                    if (featureInt == 0)
                    {
                        cardPacks[i].isFeatured = false;
                    }
                    else
                    {
                        cardPacks[i].isFeatured = true;
                    }
                    int enabled = CardPacksResult[i].GetInt("isenabled");
                    if (enabled == 0)
                    {
                        cardPacks[i].isEnabled = false;
                    }
                    else
                    {
                        cardPacks[i].isEnabled = true;
                    }
                    cardPacks[i].quantity = CardPacksResult[i].GetInt("quantity");
                    cardPacks[i].freePackId = CardPacksResult[i].GetInt("freepackid");
                    cardPacks[i].buyLimit = CardPacksResult[i].GetInt("buylimit");
                    cardPacks[i].nameKey = CardPacksResult[i].GetString("namekey");
                    cardPacks[i].descriptionKey = CardPacksResult[i].GetString("descriptionkey");
                    cardPacks[i].cardPackType = (CardPackType)CardPacksResult[i].GetInt("cardpacktype");
                }

                SingletonPersistent<GameManager>.Instance.CardPacksDataDownloaded(cardPacks);

            }, delegate (PlayerIOError errorCallback)
            {
                // error callback
                Debug.Log(errorCallback.ToString());
            });
    }

    ///<summary>
    ///Purchase Energy messages, either OnePack or FivePack
    /// </summary>
    public void PurchaseEnergy(bool questEnergy, bool pvpEnergy, bool _bought4Pack = false)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        Message purchaseEnergy = Message.Create(LobbyRequest.PurchaseEnergy.ToString());
        purchaseEnergy.Add(questEnergy);
        purchaseEnergy.Add(pvpEnergy);
        // The third field is added only when it is true, so the server receives either two or
        // three fields.
        if (_bought4Pack)
        {
            purchaseEnergy.Add(_bought4Pack);
        }
        LobbyConnection.Send(purchaseEnergy);
    }

    ///<summary>
    ///Enhance Card messages, adds XP cards to card to level it up
    /// </summary>
    public void EnhanceCard(int cardIndex, CardType cardType, int finalLevel)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Fields are the deck index, the card type as an int, and the target level; the answer is
        // EnhanceCardResult.
        Message enhanceCard = Message.Create(LobbyRequest.EnhanceCard.ToString());
        enhanceCard.Add(cardIndex);
        enhanceCard.Add((int)cardType);
        enhanceCard.Add(finalLevel);
        LobbyConnection.Send(enhanceCard);
    }

    ///<summary>
    ///Evolve Card messages, uses the duplicate card to evolve a card
    /// </summary>
    public void EvolveCard(int card1Index, int card2Index)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The two deck indexes are sent in order; the answer is EvolveCardResult, whose player
        // object sits at field 3.
        Message evolveCard = Message.Create(LobbyRequest.EvolveCard.ToString());
        evolveCard.Add(card1Index);
        evolveCard.Add(card2Index);
        LobbyConnection.Send(evolveCard);
    }

    ///<summary>
    ///Open Card Pack message, opens cards (if bought with tokens in the store) or purchases the cards
    /// </summary>
    public void OpenCardPack(int packID)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        Message openPack = Message.Create(LobbyRequest.OpenCardPack.ToString());
        // The pack ID is the only field; the answer is OpenCardPackResult.
        openPack.Add(packID);
        LobbyConnection.Send(openPack);
    }

    /// <summary>
    /// Send the SellCards message, sell the selected cards for ingame currency at the server
    /// </summary>
    public void SellCards(Card[] cardsToSell)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Each card becomes an object with id, deckIndex (sent as "index") and type as an int, and
        // stack cards add their quantity. None and CreaturePart entries become {}.
        Dictionary<string, object> requestData = new Dictionary<string, object>();

        List<object> sellList = new List<object>();
        for (int i = 0; i < cardsToSell.Length; i++)
        {
            Dictionary<string, object> sellCards = new Dictionary<string, object>();
            if (cardsToSell[i].cardType != CardType.None && cardsToSell[i].cardType != CardType.CreaturePart)
            {
                sellCards.Add("id", cardsToSell[i].cardID);
                sellCards.Add("index", cardsToSell[i].deckIndex);
                sellCards.Add("cardtype", (int)cardsToSell[i].cardType);
            }
            if (cardsToSell[i].cardType == CardType.StackCard)
            {
                sellCards.Add("quantity", cardsToSell[i].stackCardQuantity);
            }
            sellList.Add(sellCards);
        }
        requestData.Add("sellCards", sellList); //array of card slots

        Message requestSellCards = Message.Create(LobbyRequest.SellCards.ToString());
        requestSellCards.Add(Json.Serialize(requestData));
        LobbyConnection.Send(requestSellCards);
    }

    /// <summary>
    /// Sends the product ID and the store receipt; IAPPurchaseResult reports whether the server
    /// accepted the receipt.
    /// </summary>
    public void IAPPurchaseRequest(string productID, string receipt)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        Message message = Message.Create(LobbyRequest.IAPPurchase.ToString());
        message.Add(productID);
        message.Add(receipt);

        LobbyConnection.Send(message);
        // The analytics event fires right after sending, before the server has judged the receipt.
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("in_app_purchase_before_server");
    }

    public void SendFeedback(string email, string message)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Fields are the email text, then the message text; the answer is FeedbackResult.
        Message feedback = Message.Create(LobbyRequest.Feedback.ToString());
        feedback.Add(email);
        feedback.Add(message);

        LobbyConnection.Send(feedback);
    }

    public void SendPlayerCountryCode(string countryISOCode)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The answer is SendPlayerCountryCodeResult, which echoes the accepted code on success.
        Message countryCodeMessage = Message.Create(LobbyRequest.SendPlayerCountryCode.ToString());
        countryCodeMessage.Add(countryISOCode);

        LobbyConnection.Send(countryCodeMessage);
    }

    public void ChangeLeaderCardID(int newCardID, bool useFBID)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // Fields are the new card ID, then the profile-image flag; ChangeLeaderCardIDResult
        // notifies GameManager on both branches.
        Message changeLeaderCardID = Message.Create(LobbyRequest.ChangeLeaderCardID.ToString());
        changeLeaderCardID.Add(newCardID);
        changeLeaderCardID.Add(useFBID);
        LobbyConnection.Send(changeLeaderCardID);
    }

    public void LogInsightEvent(string description)
    {
        // Checks only the client, not the room connection, so events can still be tracked after
        // LobbyDisconnect.
        if (LobbyClient != null)
        {
            LobbyClient.PlayerInsight.TrackEvent(description);
        }
    }

    public void OpenDailyRewardRequest()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The request has no fields; OpenDailyRewardResult decides whether a reward and any event
        // data are given.
        Message dailyReward = Message.Create(LobbyRequest.OpenDailyReward.ToString());
        LobbyConnection.Send(dailyReward);
    }

    public void RequestPlayerRank(EventTypes typeOfEvent)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The last sort time is requested separately and reported on its own when it arrives; the
        // rank load below does not wait for it.
        LobbyClient.BigDB.Load("GlobalVariables", "EventScores", delegate (DatabaseObject globalResults)
        {
            if (globalResults != null)
            {
                DateTime lastSort = globalResults.GetDateTime("lastsort");
                SingletonPersistent<GameManager>.Instance.LastEventSortResult(lastSort);
            }
        });

        // Two keys: the player's own rank row, keyed by the database key set at login, and the
        // shared "total" row.
        string[] indexes = { SingletonPersistent<GameManager>.Instance.playerStats.playerDBKey, "total" };
        if (typeOfEvent == EventTypes.Daily)
        {
            LobbyClient.BigDB.LoadKeys("DailyEventRanks", indexes, delegate (DatabaseObject[] results)
            {
                // Defaults apply when a row is missing: rank and total 0, and ten-slot tier arrays
                // of zeros or nulls. When lowestScoresPerTier exists, the per-tier arrays take the
                // server's lengths, and the ranks and users arrays are then required too.
                int dailyRank = 0;
                int dailyTotal = 0;
                int[] dailyScoresByTier = new int[10];
                int[] dailyRanksByTier = new int[10];
                string[] dailyUsersByTier = new string[10];
                string dailyFirstUser = string.Empty;
                int dailyFirstScore = 0;
                if (results != null && results.Length > 0)
                {
                    if (results[0] != null && results[0].Contains("rank"))
                    {
                        dailyRank = results[0].GetInt("rank");
                    }
                    if (results.Length > 1 && results[1] != null && results[1].Contains("total"))
                    {
                        dailyTotal = results[1].GetInt("total");
                        dailyFirstUser = results[1].GetString("firstPlaceUser");
                        dailyFirstScore = results[1].GetInt("firstPlaceScore");

                        if (results[1].Contains("lowestScoresPerTier"))
                        {
                            DatabaseArray dailyScoresPerTier = results[1].GetArray("lowestScoresPerTier");
                            dailyScoresByTier = new int[dailyScoresPerTier.Count];
                            for (int i = 0; i < dailyScoresPerTier.Count; i++)
                            {
                                dailyScoresByTier[i] = dailyScoresPerTier.GetInt(i);
                            }
                            DatabaseArray dailyRanks = results[1].GetArray("lowestRanksPerTier");
                            dailyRanksByTier = new int[dailyRanks.Count];
                            for (int i = 0; i < dailyRanks.Count; i++)
                            {
                                dailyRanksByTier[i] = dailyRanks.GetInt(i);
                            }
                            DatabaseArray dailyUsers = results[1].GetArray("lowestUserPerTier");
                            dailyUsersByTier = new string[dailyUsers.Count];
                            for (int i = 0; i < dailyUsers.Count; i++)
                            {
                                dailyUsersByTier[i] = dailyUsers.GetString(i);
                            }
                        }
                    }
                }
                SingletonPersistent<GameManager>.Instance.PlayerRankResult(EventTypes.Daily, dailyRank, dailyTotal, dailyScoresByTier, dailyRanksByTier, dailyUsersByTier, dailyFirstUser, dailyFirstScore);
            });
        }
        else if(typeOfEvent == EventTypes.Weekly)
        {
            // Same layout and defaults as the daily branch, read from WeeklyEventRanks. Other
            // event types only get the sort-time request.
            LobbyClient.BigDB.LoadKeys("WeeklyEventRanks", indexes, delegate (DatabaseObject[] weeklyResults)
            {
                int weeklyRank = 0;
                int weeklyTotal = 0;
                int[] weeklyScoresByTier = new int[10];
                int[] weeklyRanksByTier = new int[10];
                string[] weeklyUsersByTier = new string[10];
                string weeklyFirstUser = string.Empty;
                int weeklyFirstScore = 0;
                if (weeklyResults != null && weeklyResults.Length > 0)
                {
                    if (weeklyResults[0] != null && weeklyResults[0].Contains("rank"))
                    {
                        weeklyRank = weeklyResults[0].GetInt("rank");
                    }
                    if (weeklyResults.Length > 1 && weeklyResults[1] != null && weeklyResults[1].Contains("total"))
                    {
                        weeklyTotal = weeklyResults[1].GetInt("total");
                        weeklyFirstUser = weeklyResults[1].GetString("firstPlaceUser");
                        weeklyFirstScore = weeklyResults[1].GetInt("firstPlaceScore");

                        if (weeklyResults[1].Contains("lowestScoresPerTier"))
                        {
                            DatabaseArray weeklyScoresPerTier = weeklyResults[1].GetArray("lowestScoresPerTier");
                            weeklyScoresByTier = new int[weeklyScoresPerTier.Count];
                            for (int i = 0; i < weeklyScoresPerTier.Count; i++)
                            {
                                weeklyScoresByTier[i] = weeklyScoresPerTier.GetInt(i);
                            }
                            DatabaseArray weeklyRanks = weeklyResults[1].GetArray("lowestRanksPerTier");
                            weeklyRanksByTier = new int[weeklyRanks.Count];
                            for (int i = 0; i < weeklyRanks.Count; i++)
                            {
                                weeklyRanksByTier[i] = weeklyRanks.GetInt(i);
                            }
                            DatabaseArray weeklyUsers = weeklyResults[1].GetArray("lowestUserPerTier");
                            weeklyUsersByTier = new string[weeklyUsers.Count];
                            for (int i = 0; i < weeklyUsers.Count; i++)
                            {
                                weeklyUsersByTier[i] = weeklyUsers.GetString(i);
                            }
                        }
                    }
                }
                SingletonPersistent<GameManager>.Instance.PlayerRankResult(EventTypes.Weekly, weeklyRank, weeklyTotal, weeklyScoresByTier, weeklyRanksByTier, weeklyUsersByTier, weeklyFirstUser, weeklyFirstScore);
            });
        }
    }

    public void RequestCreatureWake(Card creatureToWake)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        Message message = Message.Create(LobbyRequest.WakeCreature.ToString());
        // Only the card ID is sent; WakeCreatureResult answers with the ID on success and -1 to
        // GameManager on failure.
        message.Add(creatureToWake.cardID);
        LobbyConnection.Send(message);
    }

    /// <summary>
    /// Request that an award is given from the ad view
    /// </summary>
    public void RequestAdViewReward()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The request has no fields; AdViewRewardResult reports whether a reward was granted.
        Message message = Message.Create(LobbyRequest.AdViewReward.ToString());
        LobbyConnection.Send(message);
    }

    public void RequestAchievementReward(AchievementsInGame _achievementID)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        Message message = Message.Create(LobbyRequest.AchievementGet.ToString());
        // The achievement goes as its int value; AchievementGetResult answers.
        message.Add((int)_achievementID);
        LobbyConnection.Send(message);
    }

    public void RequestNewsMessages()
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The request has no fields; NewsMessagesRequestResult answers with a count followed by
        // six fields per message.
        Message message = Message.Create(LobbyRequest.NewsMessagesRequest.ToString());
        LobbyConnection.Send(message);
    }

    /// <summary>
    /// Send the debug, request to the server
    /// </summary>
    public void DebugRequest(LobbyRequest requestType)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        Message message = Message.Create(requestType.ToString());
        // DebugCreateFakeScores carries one extra int field, 200; other debug requests send only
        // their type.
        if (requestType == LobbyRequest.DebugCreateFakeScores)
        {
            message.Add(200);
        }
        LobbyConnection.Send(message);
    }

    /// <summary>
    /// Send the request to replay a match by its saved ID in matches table
    /// </summary>
    public void DebugReplaySavedMatch(string matchID)
    {
        if (LobbyConnection == null || !LobbyConnection.Connected)
        {
            Debug.LogWarning("Not connected");
            return;
        }

        // The match ID is the only field.
        Message message = Message.Create(LobbyRequest.DebugReplaySavedMatch.ToString());
        message.Add(matchID);
        LobbyConnection.Send(message);
    }

    #endregion
}
