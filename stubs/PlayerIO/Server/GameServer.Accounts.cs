// Part of the game server stand-in: login and account creation, and the account rules that run on
// every request (energy refill over time, creature recharge, daily counters, event closing), with
// the helpers that give cards, pieces, XP and levels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlayerIOClient.Server
{
	internal sealed partial class GameServer
	{
		void Authenticate(ServerSession s, Message m)
		{
			string connect = m.GetString(0), token = m.GetString(1);
			if (string.IsNullOrEmpty(connect) || string.IsNullOrEmpty(token))
			{
				Send(s, "LoginFailure", ResultFail, Errors.General, "");
				return;
			}
			Account a = state.accounts.FirstOrDefault(x => x.connect == connect && x.token == token)
				?? (connect == "facebook" ? state.accounts.FirstOrDefault(x => x.facebookId == token) : null);
			if (a != null && a.banned)
			{
				Send(s, "LoginFailure", ResultFail, Errors.Banned, a.customerServiceID);
				return;
			}
			if (a == null)
			{
				a = CreateAccount(connect, token, m.GetString(2), m.GetInt(10), m.GetInt(11), m.GetBoolean(12));
				a.language = m.GetString(14);
				s.Account = a;
				Refresh(s, a, false);
				Send(s, "CreateAccountSuccess", PlayerJson(a), a.key);
				return;
			}
			s.Account = a;
			a.lastLogin = Now;
			a.language = m.GetString(14);
			Refresh(s, a, false);
			string results = a.pendingEventResults.Count == 0 ? "" : new JsonArray(a.pendingEventResults.Select(r => (JsonNode)new JsonObject
			{
				["date"] = r.date, ["rank"] = r.rank, ["score"] = r.score, ["reward"] = r.reward,
			}).ToArray()).ToJsonString();
			a.pendingEventResults.Clear();
			// Keys stolen while away, told before the login reply whose piece list already lacks them.
			foreach (StolenKey k in a.pendingStolenKeys) Send(s, "KeyStolen", k.piece, k.thief, k.thiefKey);
			a.pendingStolenKeys.Clear();
			Send(s, "LoginSuccess", PlayerJson(a), Js.Ints(a.creaturePieces).ToJsonString(), "", "", a.key, results);
		}

		Account CreateAccount(string connect, string token, string name, int faction, int leaderCardID, bool useFB)
		{
			DateTime now = Now;
			Account a = new Account
			{
				key = "player" + state.nextAccount++,
				connect = connect,
				token = token,
				facebookId = connect == "facebook" ? token : null,
				customerServiceID = "CS" + rng.Next(100000, 999999),
				dateStarted = now,
				lastLogin = now,
				useFBProfileImage = useFB,
				coins = 1000,
				gems = 150,
				tickets = new List<int> { 2, 0, 0, 0, 0 },
				questEnergyTime = now,
				pvpEnergyTime = now,
				pvpEnergy = seed.G("maxPVPEnergy"),
				dailyRewardLastOpened = now.AddHours(seed.G("dailyRewardTimeZoneOffset")).AddDays(-1),
			};
			a.username = name != null && name.Trim().Length > 0 && name.Trim().Length <= seed.G("nameMaxLength") ? name.Trim() : "Player " + a.key.Substring(6);
			JsonObject leader = seed.Card(leaderCardID);
			if (faction <= Factions.None || faction >= Factions.Names.Length)
			{
				faction = leader != null ? Array.IndexOf(Factions.Names, Js.Str(leader, "faction")) : Factions.Names.Length - 1;
			}
			if (faction <= Factions.None) faction = Factions.Names.Length - 1;
			a.faction = faction;
			a.leaderCardID = leader != null ? leaderCardID : StartingLeader(faction);
			a.questEnergy = seed.MaxEnergy(1);
			StartingDeck(a);
			state.accounts.Add(a);
			return a;
		}

		/// <summary>The faction's starting leader: the first card of its StartingLeaderCards row.</summary>
		int StartingLeader(int faction)
		{
			return Js.Int((JsonValue)((JsonArray)seed.Row("StartingLeaderCards", (faction - 1).ToString())["cards"])[0]);
		}

		/// <summary>The leader card, four common cards of the faction and a stack of helpers, all placed in the formation.</summary>
		void StartingDeck(Account a)
		{
			string factionName = Factions.Names[a.faction];
			List<int> commons = seed.T("Cards").Where(c => Js.Str(c, "faction") == factionName && Js.Int(c, "rarity") == 1)
				.Select(c => Js.Int(c, "id")).Where(id => id != a.leaderCardID).Take(4).ToList();
			a.characterDeck = new List<CharacterEntry> { new CharacterEntry { id = a.leaderCardID } };
			a.characterDeck.AddRange(commons.Select(id => new CharacterEntry { id = id }));
			JsonObject stack = seed.T("StackCards").FirstOrDefault(c => Js.Str(c, "faction") == factionName) ?? seed.T("StackCards")[0];
			a.stackDeck = new List<StackEntry> { new StackEntry { id = Js.Int(stack, "id"), quantity = 10 } };
			a.creatureDeck = new List<CreatureEntry>();
			a.formation = Enumerable.Range(0, Battle.Rows * Battle.Columns).Select(i => new FormationSlot()).ToList();
			int[] frontColumns = { 2, 1, 3, 0, 4 };
			for (int i = 0; i < a.characterDeck.Count && i < frontColumns.Length; i++)
			{
				a.formation[frontColumns[i]] = new FormationSlot { cardtype = CardTypes.Character, index = i };
			}
			a.formation[Battle.Columns + 2] = new FormationSlot { cardtype = CardTypes.StackCard, index = 0, quantity = 10 };
		}

		/// <summary>Applies what time did to the account; pushes the timed refills to the session. True when something changed.</summary>
		bool Refresh(ServerSession s, Account a, bool push = true)
		{
			DateTime now = Now;
			bool changed = false;
			double questEnergy = a.questEnergy;
			changed |= Refill(s, true, ref questEnergy, ref a.questEnergyTime, seed.MaxEnergy(a.level), seed.GF("questEnergyMinutesToRefill"), now, push);
			a.questEnergy = (int)questEnergy;
			changed |= Refill(s, false, ref a.pvpEnergy, ref a.pvpEnergyTime, seed.G("maxPVPEnergy"), seed.GF("pvpEnergyMinutesToRefill"), now, push);
			for (int i = 0; i < a.creatureDeck.Count; i++)
			{
				CreatureEntry c = a.creatureDeck[i];
				if (c.sleep.HasValue && (now - c.sleep.Value).TotalMinutes >= seed.GF("creatureDurabilityMinutesToRefill") * Js.Int(seed.Creature(c.id), "deckcost", 1))
				{
					c.durability = c.level;
					c.sleep = null;
					if (push) Send(s, "TimedCreatureRecharge", i);
					changed = true;
				}
			}
			string today = OffsetDay(now, seed.G("dailyRewardTimeZoneOffset"));
			if (a.adViewsDay != today)
			{
				a.adViewsDay = today;
				a.adViewsToday = 0;
				changed = true;
			}
			if (a.dailyRewardCountInSet >= seed.T("DailyRewardsNew").Count && OffsetDay(a.dailyRewardLastOpened, 0) != today)
			{
				a.dailyRewardCountInSet = 0;
				changed = true;
			}
			changed |= CloseEvents(a);
			return changed;
		}

		/// <summary>Quest (quest true) or PvP energy: the whole refills that its minutes each gave since its time, pushed to the session. True when some came back.</summary>
		static bool Refill(ServerSession s, bool quest, ref double energy, ref DateTime time, int max, double minutesEach, DateTime now, bool push)
		{
			if (energy >= max)
			{
				time = now;
				return false;
			}
			double minutes = Math.Max(0.01, minutesEach);
			int gained = (int)((now - time).TotalMinutes / minutes);
			if (gained <= 0) return false;
			energy = Math.Min(max, energy + gained);
			time = time.AddMinutes(gained * minutes);
			if (push) Send(s, "TimedEnergyRefill", ResultSuccess, quest, (float)energy);
			return true;
		}

		static string OffsetDay(DateTime utc, int offsetHours)
		{
			return utc.AddHours(offsetHours).ToString("yyyy-MM-dd");
		}

		void GiveXP(Account a, int amount)
		{
			a.xp += amount;
			while (a.level < seed.MaxLevel && a.xp >= Js.Int(seed.Level(a.level), "xptonextlevel"))
			{
				a.xp -= Js.Int(seed.Level(a.level), "xptonextlevel");
				a.level++;
				a.questEnergy = Math.Max(a.questEnergy, seed.MaxEnergy(a.level));
			}
		}

		void GiveStack(Account a, int stackId, int quantity)
		{
			StackEntry e = a.stackDeck.FirstOrDefault(x => x.id == stackId);
			if (e == null) a.stackDeck.Add(new StackEntry { id = stackId, quantity = Math.Min(quantity, seed.G("stackCardMaxQuantity")) });
			else e.quantity = Math.Min(e.quantity + quantity, seed.G("stackCardMaxQuantity"));
		}

		/// <summary>Adds a creature piece; with one of each of a creature's pieces the creature is freed (or levels up). Returns that creature's id, or -1.</summary>
		int GivePiece(Account a, int pieceId)
		{
			a.creaturePieces.Add(pieceId);
			int per = seed.G("piecesPerCreature");
			int creatureId = pieceId / per;
			List<int> needed = Enumerable.Range(creatureId * per, per).ToList();
			if (seed.Creature(creatureId) == null || !needed.All(p => a.creaturePieces.Contains(p))) return -1;
			foreach (int p in needed) a.creaturePieces.Remove(p);
			CreatureEntry c = a.creatureDeck.FirstOrDefault(x => x.id == creatureId);
			if (c == null) a.creatureDeck.Add(new CreatureEntry { id = creatureId, level = 1, durability = 1 });
			else c.durability = ++c.level;
			return creatureId;
		}

		/// <summary>The push that tells the client a creature was completed (sent after the reply that completed it).</summary>
		void CreatureCompleted(ServerSession s, Account a, int creatureId)
		{
			if (creatureId >= 0) Send(s, "CreatureCompletedResult", creatureId, PlayerJson(a), Js.Ints(a.creaturePieces).ToJsonString());
		}

		/// <summary>Draws a card pack's cards (and its free bonus pack's) into the character deck, by the packs' rarity weights.</summary>
		List<int> DrawPack(Account a, JsonObject pack)
		{
			List<int> drawn = new List<int>();
			DrawCards(pack, drawn);
			int free = Js.Int(pack, "freepackid", -1);
			if (free != -1 && seed.Pack(free) != null) DrawCards(seed.Pack(free), drawn);
			foreach (int id in drawn) a.characterDeck.Add(new CharacterEntry { id = id, level = Js.Int(seed.Card(id), "level", 1), evolution = Js.Int(seed.Card(id), "evolution", 1) });
			return drawn;
		}

		void DrawCards(JsonObject pack, List<int> drawn)
		{
			int[] weights = Enumerable.Range(1, 5).Select(i => Js.Int(pack, "weight" + i)).ToArray();
			for (int n = 0; n < Js.Int(pack, "quantity"); n++)
			{
				int roll = rng.Next(Math.Max(1, weights.Sum())), rarity = 1;
				while (rarity < 5 && roll >= weights[rarity - 1])
				{
					roll -= weights[rarity - 1];
					rarity++;
				}
				List<JsonObject> cards = seed.T("Cards").Where(c => Js.Int(c, "rarity") == rarity && Js.Int(c, "isenabled", 1) != 0).ToList();
				drawn.Add(Js.Int(cards[rng.Next(cards.Count)], "id"));
			}
		}
	}
}
