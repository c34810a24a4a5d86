// Part of the game server stand-in: a player account as the server stores it (the PlayerObjects
// table of the real backend) and the player object JSON ("P") that the client's
// NetworkController.HandlePlayerObject reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlayerIOClient.Server
{
	internal sealed class CharacterEntry { public int id; public int level = 1; public int evolution = 1; public int attackBonus; public int defenseBonus; }
	internal sealed class CreatureEntry { public int id; public int level = 1; public int durability = 1; public DateTime? sleep; }
	internal sealed class StackEntry { public int id; public int quantity; }
	/// <summary>A formation slot: cardtype 0 is empty; index is a position in the deck of that type.</summary>
	internal sealed class FormationSlot { public int cardtype; public int index; public int quantity; }
	/// <summary>A slot of the quest formation being fought: what is left of it.</summary>
	internal sealed class QuestSlot { public int id = -1; public int cardtype; public int level = 1; public int quantity = 1; }
	internal sealed class EventScore { public int type; public string period; public int score; }
	internal sealed class EventResultEntry { public string date; public int rank; public int score; public int reward; }
	/// <summary>A key taken by another player while this one was not connected, told at the next login.</summary>
	internal sealed class StolenKey { public int piece; public string thief; public string thiefKey; }

	internal sealed class Account
	{
		public string key;
		public string connect;
		public string token;
		public string facebookId;
		public bool isBot;
		public bool banned;
		public string username;
		public int faction;
		public int leaderCardID = -1;
		public bool useFBProfileImage;
		public bool tutorialComplete = true;
		public string countryCode = "US";
		public string language;
		public string customerServiceID;
		public DateTime dateStarted;
		public DateTime lastLogin;

		public int currentQuest;
		public int currentAreaCardsKilled;
		public int highestQuestCompleted = -1;
		public List<QuestSlot> currentQuestFormation = new List<QuestSlot>();

		public int level = 1;
		public int xp;
		public int questEnergy;
		public DateTime questEnergyTime;
		public double pvpEnergy;
		public DateTime pvpEnergyTime;
		public int extraEnergyRefills;
		public int coins;
		public int gems;
		public List<int> tickets = new List<int> { 0, 0, 0, 0, 0 };
		public int lifetimeSpend;
		public int lifetimePurchaseNumber;

		public int dailyRewardCount;
		public int dailyRewardCountInSet;
		public DateTime dailyRewardLastOpened;
		public int adViewsToday;
		public string adViewsDay;
		public List<int> achievementRewards = Enumerable.Repeat(0, 14).ToList();
		public List<int> cardPacksOpened = new List<int>();

		public List<CharacterEntry> characterDeck = new List<CharacterEntry>();
		public List<CreatureEntry> creatureDeck = new List<CreatureEntry>();
		public List<StackEntry> stackDeck = new List<StackEntry>();
		public List<FormationSlot> formation = new List<FormationSlot>();
		public List<int> creaturePieces = new List<int>();

		public EventScore dailyEvent = new EventScore { type = 0 };
		public EventScore weeklyEvent = new EventScore { type = 1 };
		public List<EventScore> eventHistory = new List<EventScore>();
		public List<EventResultEntry> pendingEventResults = new List<EventResultEntry>();
		public List<StolenKey> pendingStolenKeys = new List<StolenKey>();

		/// <summary>The player object ("P") as the client reads it.</summary>
		internal JsonObject ToPlayerObject()
		{
			JsonObject p = new JsonObject
			{
				["currentQuest"] = currentQuest,
				["currentAreaCardsKilled"] = currentAreaCardsKilled,
				["questEnergy"] = questEnergy,
				["PVPEnergy"] = Math.Round(pvpEnergy, 3),
				["coins"] = coins,
				["gems"] = gems,
				["level"] = level,
				["XP"] = xp,
				["username"] = username,
				["leaderCardID"] = leaderCardID,
				["useFBProfileImage"] = useFBProfileImage,
				["tutorialComplete"] = tutorialComplete,
				["lastLogin"] = Js.DateStr(lastLogin),
				["dateStarted"] = Js.DateStr(dateStarted),
				["lifetimeSpend"] = lifetimeSpend,
				["lifetimePurchaseNumber"] = lifetimePurchaseNumber,
				["dailyRewardCount"] = dailyRewardCount,
				["dailyRewardCountInSet"] = dailyRewardCountInSet,
				["dailyRewardLastOpened"] = Js.DateStr(dailyRewardLastOpened),
				["customerServiceID"] = customerServiceID,
				["countryCode"] = countryCode,
				["dailyEventScore"] = dailyEvent.score,
				["weeklyEventScore"] = weeklyEvent.score,
				["adViewsToday"] = adViewsToday,
				["extraEnergyRefills"] = extraEnergyRefills,
				["achievementRewards"] = Js.Ints(achievementRewards),
				["tickets"] = Js.Ints(tickets),
				["cardPacksOpened"] = Js.Ints(cardPacksOpened),
				["characterDeck"] = new JsonArray(characterDeck.Select(c => (JsonNode)new JsonObject
				{
					["id"] = c.id, ["level"] = c.level, ["evolution"] = c.evolution, ["attackBonus"] = c.attackBonus, ["defenseBonus"] = c.defenseBonus,
				}).ToArray()),
				["creatureDeck"] = new JsonArray(creatureDeck.Select(c =>
				{
					JsonObject o = new JsonObject { ["id"] = c.id, ["level"] = c.level, ["durability"] = c.durability };
					if (c.sleep.HasValue) o["sleep"] = Js.DateStr(c.sleep.Value);
					return (JsonNode)o;
				}).ToArray()),
				["stackDeck"] = new JsonArray(stackDeck.Select(c => (JsonNode)new JsonObject { ["id"] = c.id, ["quantity"] = c.quantity }).ToArray()),
				["formationCards"] = new JsonArray(formation.Select(s => (JsonNode)SlotJson(s)).ToArray()),
				["pvpCreatureSlots"] = new JsonArray(creatureDeck.Select(c => (JsonNode)new JsonObject { ["slotID"] = c.id }).ToArray()),
			};
			if (currentAreaCardsKilled > 0 && currentQuestFormation.Count > 0)
			{
				p["currentQuestFormation"] = new JsonArray(currentQuestFormation.Select(q => (JsonNode)new JsonObject
				{
					["id"] = q.id, ["cardtype"] = q.cardtype, ["level"] = q.level, ["quantity"] = q.quantity,
				}).ToArray());
			}
			return p;
		}

		JsonObject SlotJson(FormationSlot s)
		{
			JsonObject o = new JsonObject();
			if (s.cardtype == CardTypes.None) return o;
			o["index"] = s.index;
			o["cardtype"] = s.cardtype;
			if (s.cardtype == CardTypes.Character)
			{
				o["level"] = characterDeck[s.index].level;
				o["evolution"] = characterDeck[s.index].evolution;
			}
			else if (s.cardtype == CardTypes.Creature)
			{
				o["level"] = creatureDeck[s.index].level;
				o["durability"] = creatureDeck[s.index].durability;
			}
			else if (s.cardtype == CardTypes.StackCard)
			{
				o["quantity"] = s.quantity;
			}
			return o;
		}

		/// <summary>The formation as another player sees it (card ids, not deck indexes).</summary>
		internal JsonArray OpponentFormation()
		{
			JsonArray a = new JsonArray();
			foreach (FormationSlot s in formation)
			{
				JsonObject o = new JsonObject();
				if (s.cardtype == CardTypes.Character)
				{
					CharacterEntry c = characterDeck[s.index];
					o["cardtype"] = s.cardtype; o["id"] = c.id; o["level"] = c.level; o["evolution"] = c.evolution;
				}
				else if (s.cardtype == CardTypes.Creature)
				{
					CreatureEntry c = creatureDeck[s.index];
					o["cardtype"] = s.cardtype; o["id"] = c.id; o["level"] = c.level; o["durability"] = c.durability;
				}
				else if (s.cardtype == CardTypes.StackCard)
				{
					o["cardtype"] = s.cardtype; o["id"] = stackDeck[s.index].id; o["quantity"] = s.quantity;
				}
				a.Add(o);
			}
			return a;
		}

		/// <summary>Removes deck entries and keeps the formation's deck indexes pointing at the same cards.</summary>
		internal void RemoveFromDeck(int cardType, IEnumerable<int> indexes)
		{
			foreach (int i in indexes.Distinct().OrderByDescending(i => i))
			{
				if (cardType == CardTypes.Character) characterDeck.RemoveAt(i);
				else if (cardType == CardTypes.Creature) creatureDeck.RemoveAt(i);
				else stackDeck.RemoveAt(i);
				foreach (FormationSlot s in formation.Where(s => s.cardtype == cardType))
				{
					if (s.index == i) { s.cardtype = CardTypes.None; s.index = 0; s.quantity = 0; }
					else if (s.index > i) s.index--;
				}
			}
		}
	}
}
