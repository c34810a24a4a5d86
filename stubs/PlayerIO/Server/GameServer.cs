// Stand-in for the game's Player.IO server (the "MainRoom" lobby) and its BigDB: one in-process
// server per data folder (UnityEngine.Application.persistentDataPath), its accounts kept in a JSON
// file there, beside the PlayerPrefs. Each request from NetworkController is answered with the
// LobbyMessage and fields that NetworkController reads, computed from the request and the
// server's state. The request handlers are in the other GameServer.*.cs files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace PlayerIOClient.Server
{
	internal sealed class ServerSession
	{
		internal readonly Connection Connection;
		internal Account Account;
		internal Battle Battle;
		internal string PvpOpponentKey;
		internal bool PvpForCreatureKey;
		internal int PvpCreatureId = -1;

		internal ServerSession(Connection connection)
		{
			Connection = connection;
		}
	}

	internal sealed class ServerState
	{
		public int nextAccount = 1;
		public List<Account> accounts = new List<Account>();
		public List<string> feedback = new List<string>();
		// The server's last time, so that after a restart its clock starts from the later of it and the wall clock.
		public DateTime lastNow;
	}

	internal sealed partial class GameServer
	{
		const string ResultSuccess = "ResultSuccess", ResultFail = "ResultFail";
		const string FileName = "playerio-server.json";

		static readonly Dictionary<string, GameServer> servers = new Dictionary<string, GameServer>();
		static Seed sharedSeed;

		readonly string file;
		readonly Seed seed;
		readonly ServerState state;
		// Drawn from the engine's Random, so a seeded run (Runtime.Seed) plays the same battles and draws.
		readonly System.Random rng = new System.Random(UnityEngine.Random.Range(0, int.MaxValue));
		readonly List<ServerSession> sessions = new List<ServerSession>();
		DateTime clockBase = DateTime.UtcNow;
		float clockStart = -1;
		bool saved;

		/// <summary>The server of the current data folder; a new folder gets its own (fresh or reloaded) server.</summary>
		internal static GameServer Current
		{
			get
			{
				string folder = Application.persistentDataPath ?? "";
				GameServer s;
				// A folder whose server file was deleted since (a test starting afresh) gets a fresh server too.
				if (!servers.TryGetValue(folder, out s) || (s.saved && !File.Exists(s.file)))
				{
					if (sharedSeed == null) sharedSeed = new Seed();
					s = new GameServer(folder, sharedSeed);
					servers[folder] = s;
				}
				return s;
			}
		}

		GameServer(string folder, Seed seed)
		{
			this.seed = seed;
			file = Path.Combine(folder, FileName);
			saved = File.Exists(file);
			state = saved ? JsonSerializer.Deserialize<ServerState>(File.ReadAllText(file), Js.Options) : new ServerState();
		}

		/// <summary>Server time: the later of its kept last time and the wall clock at start, then advancing with the engine's clock.</summary>
		internal DateTime Now
		{
			get
			{
				float t = Time.realtimeSinceStartup;
				if (clockStart < 0 || t < clockStart)
				{
					clockBase = state.lastNow > DateTime.UtcNow ? state.lastNow : DateTime.UtcNow;
					clockStart = t;
				}
				DateTime now = clockBase.AddSeconds(t - clockStart);
				if (now > state.lastNow) state.lastNow = now;
				return state.lastNow;
			}
		}

		void Save()
		{
			string dir = Path.GetDirectoryName(file);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(state, Js.Options));
			File.Move(file + ".tmp", file, true);
			saved = true;
		}

		internal void SessionClosed(ServerSession s)
		{
			sessions.Remove(s);
		}

		static void Send(ServerSession s, string type, params object[] values)
		{
			s.Connection.Deliver(Message.Create(type, values));
		}

		// Failure replies whose [1] the client reads as a string description; the others carry an int ServerErrorCode.
		static readonly HashSet<string> stringFailures = new HashSet<string>
		{
			"FindPVPOpponentsResult", "FindPVPOpponentsForCreatureResult", "FindLeaderboardOpponentsResult", "UpdateFormationResult",
			"PVPDetailsResult", "EnhanceCardResult", "SellCardsResult", "EvolveCardResult", "ConnectFacebookAccountResult",
		};

		static string ResultName(string request)
		{
			switch (request)
			{
				case "Authenticate": return "LoginFailure";
				case "SetPlayerFaction": return "PlayerFactionResult";
				case "RequestPVPDetails": return "PVPDetailsResult";
				case "RequestQuestDetails": return "QuestDetailsResult";
				default: return request + "Result";
			}
		}

		static void Fail(ServerSession s, string resultType, int code, string description)
		{
			if (stringFailures.Contains(resultType) || resultType.StartsWith("Debug", StringComparison.Ordinal))
			{
				Send(s, resultType, ResultFail, description);
			}
			else
			{
				Send(s, resultType, ResultFail, code);
			}
		}

		internal void Handle(ServerSession s, Message m)
		{
			if (!sessions.Contains(s)) sessions.Add(s);
			string type = m.Type;
			try
			{
				if (type == "Authenticate")
				{
					Authenticate(s, m);
				}
				else if (s.Account == null)
				{
					Fail(s, ResultName(type), Errors.NoPlayerObject, "Not logged in");
				}
				else
				{
					Refresh(s, s.Account);
					if (!Dispatch(s, m))
					{
						Debug.LogWarning("Server stand-in: no handler for request " + type);
						return;
					}
				}
				Save();
			}
			catch (Exception e)
			{
				Debug.LogError("Server stand-in: request " + type + " failed: " + e);
				Fail(s, ResultName(type), Errors.General, "Server error");
			}
		}

		/// <summary>Pushes from the server between requests (energy refills, creature recharges); run by the dispatcher each frame.</summary>
		internal static void Tick()
		{
			foreach (GameServer server in servers.Values)
			{
				bool changed = false;
				foreach (ServerSession s in server.sessions.ToArray())
				{
					if (s.Account != null && s.Connection.Connected)
					{
						changed |= server.Refresh(s, s.Account);
					}
				}
				if (changed) server.Save();
			}
		}

		/// <summary>The BigDB table of that name: a seed table, or one computed from the accounts.</summary>
		internal List<JsonObject> Table(string name)
		{
			switch (name)
			{
				case "PlayerCreaturePieces":
					return state.accounts.SelectMany(a => a.creaturePieces.Select(p => new JsonObject { ["userKey"] = a.key, ["pieceID"] = p })).ToList();
				case "PlayerObjects":
					return state.accounts.Select(a => new JsonObject { ["key"] = a.key, ["token"] = a.connect == "facebook" ? a.token : a.facebookId, ["username"] = a.username }).ToList();
				case "DailyEventRanks":
					return EventRankTable(0);
				case "WeeklyEventRanks":
					return EventRankTable(1);
				case "GlobalVariables":
					List<JsonObject> rows = new List<JsonObject>(seed.T(name));
					int interval = Math.Max(1, seed.G("eventScoreSortingInterval"));
					DateTime now = Now;
					DateTime sorted = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute / interval * interval % 60, 0, DateTimeKind.Utc);
					rows.Add(new JsonObject { ["key"] = "EventScores", ["lastsort"] = Js.DateStr(sorted) });
					return rows;
				default:
					List<JsonObject> t;
					return seed.Tables.TryGetValue(name, out t) ? t : null;
			}
		}

		Account FindAccount(string key)
		{
			return state.accounts.FirstOrDefault(a => a.key == key);
		}

		static string PlayerJson(Account a)
		{
			return a.ToPlayerObject().ToJsonString();
		}
	}
}
