// Part of the game server stand-in: daily and weekly events (scores, ranks, reward tiers, closing
// an event and paying its reward), the event rank tables and the PvP opponent lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlayerIOClient.Server
{
	internal sealed partial class GameServer
	{
		string Period(int type, DateTime now)
		{
			DateTime d = now.AddHours(seed.G("eventTimeZoneOffset")).Date;
			if (type == 1) d = d.AddDays(-(((int)d.DayOfWeek + 6) % 7));
			return d.ToString("yyyy-MM-dd");
		}

		static EventScore Score(Account a, int type) { return type == 0 ? a.dailyEvent : a.weeklyEvent; }

		/// <summary>Everyone's score in one event (type and period), highest first.</summary>
		List<KeyValuePair<Account, int>> Scores(int type, string period)
		{
			List<KeyValuePair<Account, int>> list = new List<KeyValuePair<Account, int>>();
			foreach (Account a in state.accounts)
			{
				EventScore e = Score(a, type).period == period ? Score(a, type) : a.eventHistory.FirstOrDefault(h => h.type == type && h.period == period);
				if (e != null && e.score > 0) list.Add(new KeyValuePair<Account, int>(a, e.score));
			}
			return list.OrderByDescending(x => x.Value).ToList();
		}

		/// <summary>The reward tier of a rank, as GameManager.GetTierNumber finds it.</summary>
		int Tier(int type, int rank, int total)
		{
			if (rank <= 0 || total <= 0) return 0;
			float percentile = rank == 1 ? 100 : (float)(total - rank) / total * 100;
			foreach (JsonObject r in seed.T("EventRewards").Where(r => Js.Int(r, "eventtype") == type))
			{
				if (percentile >= 100 - Js.Int(r, "percent")) return Js.Int(r, "tier");
			}
			return 0;
		}

		/// <summary>Closes the account's finished events: ranks it, pays the tier's reward and keeps the result for the next login.</summary>
		bool CloseEvents(Account a)
		{
			bool changed = false;
			for (int type = 0; type < 2; type++)
			{
				EventScore e = Score(a, type);
				string current = Period(type, Now);
				if (e.period == current) continue;
				if (e.period != null && e.score > 0)
				{
					List<KeyValuePair<Account, int>> scores = Scores(type, e.period);
					int rank = 1 + scores.Count(x => x.Value > e.score);
					int tier = Tier(type, rank, scores.Count);
					JsonObject reward = seed.T("EventRewards").FirstOrDefault(r => Js.Int(r, "eventtype") == type && Js.Int(r, "tier") == tier);
					if (reward != null)
					{
						int ticket = Js.Int(reward, "tickettype", -1);
						if (ticket >= 0 && ticket < a.tickets.Count) a.tickets[ticket] += Js.Int(reward, "ticketvalue");
						a.coins += Js.Int(reward, "candyvalue");
						a.gems += Js.Int(reward, "fishheadvalue");
						a.pendingEventResults.Add(new EventResultEntry { date = Js.DateStr(Js.Date(e.period)), rank = rank, score = e.score, reward = Js.Int(reward, "id") });
					}
					a.eventHistory.Add(new EventScore { type = type, period = e.period, score = e.score });
					if (a.eventHistory.Count > 20) a.eventHistory.RemoveAt(0);
				}
				a.dailyEvent.type = 0;
				a.weeklyEvent.type = 1;
				e.period = current;
				e.score = 0;
				changed = true;
			}
			return changed;
		}

		void AddEventPoints(Account a, int points)
		{
			CloseEvents(a);
			a.dailyEvent.score += points;
			a.weeklyEvent.score += points;
		}

		/// <summary>DailyEventRanks / WeeklyEventRanks: a row per ranked player ({rank}) and the "total" row with each tier's lowest entry and the first place.</summary>
		List<JsonObject> EventRankTable(int type)
		{
			List<KeyValuePair<Account, int>> scores = Scores(type, Period(type, Now));
			int tiers = seed.T("EventRewards").Where(r => Js.Int(r, "eventtype") == type).Select(r => Js.Int(r, "tier")).DefaultIfEmpty(0).Max() + 1;
			int[] lowScore = new int[tiers], lowRank = new int[tiers];
			string[] lowUser = Enumerable.Repeat("", tiers).ToArray();
			List<JsonObject> rows = new List<JsonObject>();
			for (int i = 0; i < scores.Count; i++)
			{
				int rank = 1 + scores.Count(x => x.Value > scores[i].Value);
				rows.Add(new JsonObject { ["key"] = scores[i].Key.key, ["rank"] = rank, ["score"] = scores[i].Value });
				int tier = Tier(type, rank, scores.Count);
				lowScore[tier] = scores[i].Value;
				lowRank[tier] = rank;
				lowUser[tier] = scores[i].Key.username;
			}
			JsonArray users = new JsonArray(lowUser.Select(u => (JsonNode)u).ToArray());
			rows.Add(new JsonObject
			{
				["key"] = "total", ["total"] = scores.Count, ["lowestScoresPerTier"] = Js.Ints(lowScore),
				["lowestRanksPerTier"] = Js.Ints(lowRank), ["lowestUserPerTier"] = users,
				["firstPlaceUser"] = scores.Count > 0 ? scores[0].Key.username : "", ["firstPlaceScore"] = scores.Count > 0 ? scores[0].Value : 0,
			});
			return rows;
		}

		/// <summary>Another player as an opponent, with the creature pieces that can be won from them.</summary>
		JsonObject OpponentJson(Account o, int creatureId)
		{
			int per = seed.G("piecesPerCreature");
			JsonArray pieces = new JsonArray(o.creaturePieces.Where(p => creatureId < 0 || p / per == creatureId).Distinct().Select(p => (JsonNode)new JsonObject
			{
				["creaturePieceID"] = p, ["creatureID"] = p / per, ["creaturePieceIDX"] = p % per,
			}).ToArray());
			return new JsonObject
			{
				["key"] = o.key, ["username"] = o.username, ["level"] = o.level, ["XP"] = o.xp, ["leaderCardID"] = o.leaderCardID,
				["countryCode"] = o.countryCode, ["score"] = o.dailyEvent.period == Period(0, Now) ? o.dailyEvent.score : 0,
				["formation"] = o.OpponentFormation(), ["availableCreaturePieces"] = pieces,
			};
		}

		/// <summary>Other players with a formation to fight, nearest in level first.</summary>
		List<Account> Opponents(Account me, Func<Account, bool> filter, int count)
		{
			return state.accounts.Where(o => o != me && !o.banned && o.formation.Any(f => f.cardtype != CardTypes.None) && filter(o))
				.OrderBy(o => Math.Abs(o.level - me.level)).ThenBy(o => rng.Next()).Take(count).ToList();
		}
	}
}
