// Stand-in for the Player.IO Unity client library (namespace PlayerIOClient): authentication, the
// Client with its services, room joining and the callback types. Nothing dials a network: the
// "server" is the in-process lobby stand-in in Server/, and every callback is delivered on the
// main thread on a later frame by NetworkDispatcher.
using System;
using System.Collections.Generic;
using PlayerIOClient.Server;

namespace PlayerIOClient
{
	public delegate void Callback();
	public delegate void Callback<T>(T value);
	public delegate void MessageReceivedEventHandler(object sender, Message e);
	public delegate void DisconnectEventHandler(object sender, string message);

	public static class PlayerIO
	{
		internal static readonly List<Connection> OpenConnections = new List<Connection>();

		public static void Authenticate(string gameId, string connectionId, Dictionary<string, string> authenticationArguments,
			string[] playerInsightSegments, Callback<Client> successCallback, Callback<PlayerIOError> errorCallback)
		{
			// The real client sends these arguments to Player.IO to be checked. This stub ignores
			// connectionId and playerInsightSegments and accepts any non-empty userId without
			// checking it.
			string userId = null;
			if (authenticationArguments != null)
			{
				authenticationArguments.TryGetValue("userId", out userId);
			}
			if (string.IsNullOrEmpty(gameId) || string.IsNullOrEmpty(userId))
			{
				NetworkDispatcher.Post(() => { if (errorCallback != null) errorCallback(new PlayerIOError("InvalidAuth", "A game id and a userId are required")); });
				return;
			}
			Client client = new Client(gameId, connectionId, userId);
			NetworkDispatcher.Post(() => { if (successCallback != null) successCallback(client); });
		}

		/// <summary>Stand-in only (tests and the host): every open connection drops and raises OnDisconnect on a later frame.</summary>
		public static void DropConnections(string reason)
		{
			foreach (Connection c in OpenConnections.ToArray())
			{
				c.Drop(reason);
			}
		}
	}

	public class Client
	{
		public readonly string GameId;
		public readonly string ConnectUserId;
		public Multiplayer Multiplayer { get; private set; }
		public BigDB BigDB { get; private set; }
		public Notifications Notifications { get; private set; }
		public PlayerInsight PlayerInsight { get; private set; }

		internal Client(string gameId, string connectionId, string userId)
		{
			GameId = gameId;
			ConnectUserId = userId;
			Multiplayer = new Multiplayer();
			BigDB = new BigDB();
			Notifications = new Notifications();
			PlayerInsight = new PlayerInsight();
		}
	}

	public class ServerEndpoint
	{
		public string Address;
		public int Port;

		public ServerEndpoint(string address, int port)
		{
			Address = address;
			Port = port;
		}

		public override string ToString()
		{
			return Address + ":" + Port;
		}
	}

	public class PlayerIOError
	{
		public readonly string ErrorCode;
		public readonly string Message;

		public PlayerIOError(string errorCode, string message)
		{
			ErrorCode = errorCode;
			Message = message;
		}

		public override string ToString()
		{
			return "PlayerIOError[" + ErrorCode + "]: " + Message;
		}
	}

	public class Multiplayer
	{
		/// <summary>Only recorded: the rooms run in-process, nothing connects to this address.</summary>
		public ServerEndpoint DevelopmentServer { get; set; }

		public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData,
			Dictionary<string, string> joinData, Callback<Connection> successCallback, Callback<PlayerIOError> errorCallback)
		{
			// The real service joins the room with this id or creates it. This stub ignores
			// roomId, visible, roomData and joinData, and opens a new connection to the one
			// in-process server on each call.
			if (roomType != "MainRoom")
			{
				NetworkDispatcher.Post(() => { if (errorCallback != null) errorCallback(new PlayerIOError("UnknownRoomType", "No room type named " + roomType)); });
				return;
			}
			Connection connection = new Connection(GameServer.Current);
			NetworkDispatcher.Post(() => { if (successCallback != null) successCallback(connection); });
		}
	}

	public class Notifications
	{
		public readonly List<string> RegisteredEndpoints = new List<string>();

		public void RegisterEndpoint(string endpointType, string identifier, Dictionary<string, string> configuration, bool enabled,
			Callback successCallback, Callback<PlayerIOError> errorCallback)
		{
			if (string.IsNullOrEmpty(endpointType) || string.IsNullOrEmpty(identifier))
			{
				NetworkDispatcher.Post(() => { if (errorCallback != null) errorCallback(new PlayerIOError("InvalidArgument", "Endpoint type and identifier are required")); });
				return;
			}
			RegisteredEndpoints.Add(endpointType + ":" + identifier + (enabled ? "" : " (disabled)"));
			NetworkDispatcher.Post(() => { if (successCallback != null) successCallback(); });
		}
	}

	public class PlayerInsight
	{
		public readonly List<string> TrackedEvents = new List<string>();

		public void TrackEvent(string eventType)
		{
			TrackedEvents.Add(eventType);
		}
	}
}
