// Part of the game server stand-in: the lobby requests other than battles (profile, formation,
// energy, cards, store, daily and ad rewards, achievements, news, leaderboards, the Debug* cheats).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine.StandIn;

namespace PlayerIOClient.Server
{
	internal sealed partial class GameServer
	{
		bool Dispatch(ServerSession s, Message m)
		{
			Account a = s.Account;
			int per = seed.G("piecesPerCreature");
			switch (m.Type)
			{
				case "ChangePlayerName":
				{
					string name = (m.GetString(0) ?? "").Trim();
					if (name.Length < 1 || name.Length > seed.G("nameMaxLength")) { Fail(s, "ChangePlayerNameResult", Errors.NameWrongLength, null); break; }
					a.username = name;
					Send(s, "ChangePlayerNameResult", ResultSuccess, name);
					break;
				}
				case "SetPlayerFaction":
				{
					int f = m.GetInt(0);
					if (f <= Factions.None || f >= Factions.Names.Length) { Fail(s, "PlayerFactionResult", Errors.General, null); break; }
					a.faction = f;
					if (!a.tutorialComplete)
					{
						// A reset account gets the chosen faction's starting leader and deck, as a new account does.
						a.leaderCardID = StartingLeader(f);
						StartingDeck(a);
						a.tutorialComplete = true;
					}
					Send(s, "PlayerFactionResult", ResultSuccess, PlayerJson(a));
					break;
				}
				case "SendPlayerCountryCode":
				{
					string iso = m.GetString(0);
					if (seed.Row("CountryInfo", iso) == null) { Fail(s, "SendPlayerCountryCodeResult", Errors.General, null); break; }
					a.countryCode = iso;
					Send(s, "SendPlayerCountryCodeResult", ResultSuccess, iso);
					break;
				}
				case "ChangeLeaderCardID":
				{
					int id = m.GetInt(0);
					if (seed.Card(id) == null) { Send(s, "ChangeLeaderCardIDResult", ResultFail); break; }
					a.leaderCardID = id;
					a.useFBProfileImage = m.GetBoolean(1);
					Send(s, "ChangeLeaderCardIDResult", ResultSuccess);
					break;
				}
				case "ConnectFacebookAccount":
				{
					string fb = m.GetString(0);
					if (string.IsNullOrEmpty(fb) || state.accounts.Any(o => o != a && (o.facebookId == fb || (o.connect == "facebook" && o.token == fb))))
					{
						Fail(s, "ConnectFacebookAccountResult", Errors.General, "This Facebook account is linked to another player");
						break;
					}
					a.facebookId = fb;
					Send(s, "ConnectFacebookAccountResult", ResultSuccess);
					break;
				}
				case "Feedback":
					state.feedback.Add(a.key + " <" + m.GetString(0) + ">: " + m.GetString(1));
					Send(s, "FeedbackResult");
					break;
				case "UpdateFormation":
					UpdateFormation(s, a, m.GetString(0));
					break;
				case "PurchaseEnergy":
				{
					bool quest = m.GetBoolean(0), pvp = m.GetBoolean(1), four = m.Count > 2 && m.GetBoolean(2);
					int cost = four ? seed.G("fourEnergyRubyCost") : a.extraEnergyRefills > 0 ? 0 : seed.G("energyRubyCost");
					if (!quest && !pvp) { Fail(s, "PurchaseEnergyResult", Errors.General, null); break; }
					if (a.gems < cost) { Fail(s, "PurchaseEnergyResult", Errors.NotEnoughGems, null); break; }
					a.gems -= cost;
					if (four) a.extraEnergyRefills += 3;
					else if (cost == 0) a.extraEnergyRefills--;
					if (quest) a.questEnergy = Math.Max(a.questEnergy, seed.MaxEnergy(a.level));
					if (pvp) a.pvpEnergy = Math.Max(a.pvpEnergy, seed.G("maxPVPEnergy"));
					Send(s, "PurchaseEnergyResult", ResultSuccess, PlayerJson(a));
					break;
				}
				case "EnhanceCard":
				{
					int idx = m.GetInt(0), type = m.GetInt(1), final = m.GetInt(2);
					if (type != CardTypes.Character || idx < 0 || idx >= a.characterDeck.Count) { Fail(s, "EnhanceCardResult", Errors.General, "Card not found"); break; }
					CharacterEntry c = a.characterDeck[idx];
					int maxLevel = Js.Int(seed.Card(c.id), "rarity") * 10 + 10;
					if (final <= c.level || final > maxLevel) { Fail(s, "EnhanceCardResult", Errors.General, "Level must be between " + (c.level + 1) + " and " + maxLevel); break; }
					int cost = EnhanceCost(c.level, final);
					if (a.coins < cost) { Fail(s, "EnhanceCardResult", Errors.General, "Not enough coins"); break; }
					a.coins -= cost;
					c.level = final;
					Send(s, "EnhanceCardResult", ResultSuccess, PlayerJson(a));
					break;
				}
				case "EvolveCard":
					Evolve(s, a, m.GetInt(0), m.GetInt(1));
					break;
				case "SellCards":
					Sell(s, a, m.GetString(0));
					break;
				case "OpenCardPack":
				{
					JsonObject pack = seed.Pack(m.GetInt(0));
					int error = PayForPack(a, pack);
					if (error >= 0) { Fail(s, "OpenCardPackResult", error, null); break; }
					List<int> ids = DrawPack(a, pack);
					a.cardPacksOpened.Add(Js.Int(pack, "id"));
					Send(s, "OpenCardPackResult", ResultSuccess, Js.Ints(ids).ToJsonString(), PlayerJson(a));
					break;
				}
				case "IAPPurchase":
				{
					JsonObject product = seed.T("StoreProducts").FirstOrDefault(p => Js.Str(p, "productid") == m.GetString(0));
					// Pays only for an order that billing approved for this product and that is not paid yet.
					string order = Regex.Match(m.GetString(1) ?? "", "\"orderId\":\"([^\"]+)\"").Groups[1].Value, sku;
					if (product == null || !Runtime.ApprovedOrders.TryGetValue(order, out sku) || sku != m.GetString(0))
					{ Send(s, "IAPPurchaseResult", ResultFail, "Unknown product or no approved order"); break; }
					Runtime.ApprovedOrders.Remove(order);
					if (Js.Int(product, "type") == Currency.Soft) a.coins += Js.Int(product, "value");
					else a.gems += Js.Int(product, "value");
					a.lifetimeSpend += (int)Math.Round(Js.Double(product["dollars"]) * 100);
					a.lifetimePurchaseNumber++;
					Send(s, "IAPPurchaseResult", ResultSuccess, PlayerJson(a), m.GetString(0));
					break;
				}
				case "OpenDailyReward":
					OpenDailyReward(s, a);
					break;
				case "WakeCreature":
				{
					CreatureEntry c = a.creatureDeck.FirstOrDefault(x => x.id == m.GetInt(0));
					if (c == null) { Fail(s, "WakeCreatureResult", Errors.DoesNotOwnCard, null); break; }
					if (c.durability >= c.level) { Fail(s, "WakeCreatureResult", Errors.CreatureDurabilityAlreadyFull, null); break; }
					int minutes = (int)(seed.GF("creatureDurabilityMinutesToRefill") * Js.Int(seed.Creature(c.id), "deckcost"));
					int elapsed = c.sleep.HasValue ? (int)(Now - c.sleep.Value).TotalMinutes : 0;
					int cost = Math.Max(0, minutes - elapsed) * seed.G("creatureWakeCostPerMinute");
					if (a.gems < cost) { Fail(s, "WakeCreatureResult", Errors.NotEnoughGems, null); break; }
					a.gems -= cost;
					c.durability = c.level;
					c.sleep = null;
					Send(s, "WakeCreatureResult", ResultSuccess, c.id, PlayerJson(a));
					break;
				}
				case "AdViewReward":
					if (a.adViewsToday >= seed.G("adViewDailyLimit")) { Fail(s, "AdViewRewardResult", Errors.TooManyAdViews, null); break; }
					a.adViewsToday++;
					a.gems += 1;
					Send(s, "AdViewRewardResult", ResultSuccess, PlayerJson(a));
					break;
				case "AchievementGet":
				{
					// ClearPathN (N-1 = the creature, i.e. the land) pays once all the land's quests are won; its flag is achievementRewards[N-1+5].
					int id = m.GetInt(0), slot = id + 5;
					List<int> land = seed.T("Quests").Where(q => Js.Int(q, "creature") == id).Select(q => Js.Int(q, "id")).ToList();
					if (slot >= a.achievementRewards.Count || a.achievementRewards[slot] != 0 || land.Count == 0 || land.Max() > a.highestQuestCompleted)
					{
						Fail(s, "AchievementGetResult", Errors.General, null);
						break;
					}
					int prize = 25 * (id + 1);
					a.achievementRewards[slot] = 1;
					a.gems += prize;
					Send(s, "AchievementGetResult", ResultSuccess, PlayerJson(a), id, prize, Rewards.Gems);
					break;
				}
				case "NewsMessagesRequest":
				{
					// Android build: messages for all platforms (0) and Android (2).
					List<JsonObject> news = seed.T("NewsMessages").Where(n => Js.Int(n, "viewability") == 0 || Js.Int(n, "viewability") == 2).ToList();
					List<object> values = new List<object> { ResultSuccess, news.Count };
					foreach (JsonObject n in news)
					{
						values.AddRange(new object[] { Js.Str(n, "date"), Js.Str(n, "title"), Js.Str(n, "body"), n["givesReward"].GetValue<bool>(), Js.Int(n, "viewability"), Js.Int(n, "icon") });
					}
					Send(s, "NewsMessagesRequestResult", values.ToArray());
					break;
				}
				case "FindPVPOpponents":
				{
					int piece = m.GetInt(0);
					JsonArray list = new JsonArray(Opponents(a, o => piece < 0 || o.creaturePieces.Contains(piece), 10).Select(o => (JsonNode)OpponentJson(o, -1)).ToArray());
					Send(s, "FindPVPOpponentsResult", ResultSuccess, list.ToJsonString());
					break;
				}
				case "FindPVPOpponentsForCreature":
				{
					int creature = m.GetInt(0);
					s.PvpCreatureId = creature;
					JsonArray list = new JsonArray(Opponents(a, o => o.creaturePieces.Any(p => p / per == creature), 10).Select(o => (JsonNode)OpponentJson(o, creature)).ToArray());
					Send(s, "FindPVPOpponentsForCreatureResult", ResultSuccess, list.ToJsonString());
					break;
				}
				case "FindLeaderboardOpponents":
				{
					JsonArray list = new JsonArray(state.accounts.Where(o => !o.banned).OrderByDescending(o => o.level).ThenByDescending(o => o.xp).Take(100)
						.Select(o => (JsonNode)new JsonObject { ["username"] = o.username, ["level"] = o.level }).ToArray());
					Send(s, "FindLeaderboardOpponentsResult", ResultSuccess, list.ToJsonString());
					break;
				}
				case "RequestPVPDetails":
				{
					Account o = FindAccount(m.GetString(0));
					bool forKey = m.GetBoolean(1);
					if (o == null || o == a) { Fail(s, "PVPDetailsResult", Errors.PVPOpponentNotFound, "Opponent not found"); break; }
					if (a.pvpEnergy < seed.G(forKey ? "pvpBattleEnergyCost" : "pvpEventBattleEnergyCost")) { Fail(s, "PVPDetailsResult", Errors.NotEnoughEnergy, "NECost"); break; }
					s.PvpOpponentKey = o.key;
					s.PvpForCreatureKey = forKey;
					Send(s, "PVPDetailsResult", ResultSuccess, OpponentJson(o, forKey ? s.PvpCreatureId : -1).ToJsonString());
					break;
				}
				case "RequestQuestDetails":
					QuestDetails(s, a, m.GetInt(0));
					break;
				case "StartBattle":
					StartBattle(s, a, m.GetInt(0), m.GetInt(1));
					break;
				case "ContinueBattle":
					ContinueBattle(s, a);
					break;
				default:
					return DebugRequest(s, a, m);
			}
			return true;
		}

		static int EnhanceCost(int from, int to)
		{
			// GameManager.ComputeEnhanceCost: 75 a level below 10, 150 below 20, 225 below 30, 350 below 40, 700 below 50, 1400 below 60.
			int[] bands = { 75, 150, 225, 350, 700, 1400 };
			int cost = 0;
			for (int i = from; i < to && i < 60; i++) cost += bands[i / 10];
			return cost;
		}

		/// <summary>GameManager.ComputeSellPrice for a card of that rarity, deck cost, evolution and level.</summary>
		static int SellPrice(int rarity, int deckCost, int evolution, int level)
		{
			float[] evolutionMultiplier = { 1f, 1.5f, 1.75f, 2f };
			float price = ((rarity - 1) * 150 + deckCost * 15) * evolutionMultiplier[Math.Clamp(evolution - 1, 0, 3)] + EnhanceCost(1, level) / 2;
			return (int)Math.Round(price);
		}

		void UpdateFormation(ServerSession s, Account a, string json)
		{
			JsonArray slots = (JsonNode.Parse(json) as JsonObject)?["formationCards"] as JsonArray;
			if (slots == null || slots.Count > Battle.Rows * Battle.Columns) { Fail(s, "UpdateFormationResult", Errors.General, "No formationCards list"); return; }
			List<FormationSlot> formation = new List<FormationSlot>();
			for (int i = 0; i < Battle.Rows * Battle.Columns; i++)
			{
				JsonObject o = i < slots.Count ? slots[i] as JsonObject : null;
				FormationSlot f = new FormationSlot();
				if (o != null && o["cardtype"] != null && o["index"] != null)
				{
					f.cardtype = Js.Int(o, "cardtype");
					f.index = Js.Int(o, "index");
					int size = f.cardtype == CardTypes.Character ? a.characterDeck.Count : f.cardtype == CardTypes.Creature ? a.creatureDeck.Count : f.cardtype == CardTypes.StackCard ? a.stackDeck.Count : 0;
					if (f.index < 0 || f.index >= size) { Fail(s, "UpdateFormationResult", Errors.General, "Slot " + i + ": no such card in the deck"); return; }
					if (f.cardtype == CardTypes.StackCard)
					{
						f.quantity = Js.Int(o, "quantity");
						if (f.quantity < 1 || f.quantity > a.stackDeck[f.index].quantity) { Fail(s, "UpdateFormationResult", Errors.General, "Slot " + i + ": not that many stack cards"); return; }
					}
				}
				formation.Add(f);
			}
			a.formation = formation;
			Send(s, "UpdateFormationResult", ResultSuccess);
		}

		void Evolve(ServerSession s, Account a, int i1, int i2)
		{
			if (i1 == i2 || i1 < 0 || i2 < 0 || i1 >= a.characterDeck.Count || i2 >= a.characterDeck.Count || a.characterDeck[i1].id != a.characterDeck[i2].id)
			{
				Fail(s, "EvolveCardResult", Errors.General, "Two copies of the same card are needed");
				return;
			}
			CharacterEntry c1 = a.characterDeck[i1], c2 = a.characterDeck[i2];
			if (Math.Max(c1.evolution, c2.evolution) >= seed.G("maxCardEvolution")) { Fail(s, "EvolveCardResult", Errors.General, "The card is fully evolved"); return; }
			// GameManager.ProcessEvolution: each parent adds round(7% of its leveled stat plus its bonus); the child is level 1, evolution max+1.
			JsonObject card = seed.Card(c1.id);
			int rarity = Js.Int(card, "rarity"), atk = Js.Int(card, "attack"), def = Js.Int(card, "defense");
			double mult = seed.GF("evolutionStatMultiplier");
			Func<CharacterEntry, int> atkPart = c => (int)Math.Round((Unit.StatByLevel(atk, Js.Int(card, "maxattack"), c.level, rarity) + c.attackBonus) * mult);
			Func<CharacterEntry, int> defPart = c => (int)Math.Round((Unit.StatByLevel(def, Js.Int(card, "maxdefense"), c.level, rarity) + c.defenseBonus) * mult);
			CharacterEntry evolved = new CharacterEntry
			{
				id = c1.id, level = 1, evolution = Math.Max(c1.evolution, c2.evolution) + 1,
				attackBonus = atkPart(c1) + atkPart(c2), defenseBonus = defPart(c1) + defPart(c2),
			};
			a.characterDeck[i1] = evolved;
			a.RemoveFromDeck(CardTypes.Character, new[] { i2 });
			Send(s, "EvolveCardResult", ResultSuccess, a.characterDeck.IndexOf(evolved), evolved.id, PlayerJson(a));
		}

		void Sell(ServerSession s, Account a, string json)
		{
			JsonArray list = (JsonNode.Parse(json) as JsonObject)?["sellCards"] as JsonArray;
			if (list == null) { Fail(s, "SellCardsResult", Errors.General, "No sellCards list"); return; }
			List<int> characters = new List<int>();
			Dictionary<int, int> stacks = new Dictionary<int, int>();
			int price = 0;
			foreach (JsonObject o in list.OfType<JsonObject>().Where(o => o["cardtype"] != null))
			{
				int type = Js.Int(o, "cardtype"), index = Js.Int(o, "index", -1), id = Js.Int(o, "id", -1);
				if (type == CardTypes.Character && index >= 0 && index < a.characterDeck.Count && a.characterDeck[index].id == id && !characters.Contains(index))
				{
					CharacterEntry c = a.characterDeck[index];
					JsonObject card = seed.Card(c.id);
					price += SellPrice(Js.Int(card, "rarity"), Js.Int(card, "deckcost"), c.evolution, c.level);
					characters.Add(index);
				}
				else if (type == CardTypes.StackCard && index >= 0 && index < a.stackDeck.Count && a.stackDeck[index].id == id
					&& Js.Int(o, "quantity") > 0 && Js.Int(o, "quantity") <= a.stackDeck[index].quantity && !stacks.ContainsKey(index))
				{
					JsonObject card = seed.Stack(id);
					stacks[index] = Js.Int(o, "quantity");
					price += SellPrice(Js.Int(card, "rarity"), Js.Int(card, "deckcost"), 1, 1) * stacks[index];
				}
				else
				{
					Fail(s, "SellCardsResult", Errors.General, "Card " + id + " at " + index + " can't be sold");
					return;
				}
			}
			if (characters.Count == 0 && stacks.Count == 0) { Fail(s, "SellCardsResult", Errors.General, "Nothing to sell"); return; }
			foreach (KeyValuePair<int, int> st in stacks)
			{
				a.stackDeck[st.Key].quantity -= st.Value;
				foreach (FormationSlot f in a.formation.Where(f => f.cardtype == CardTypes.StackCard && f.index == st.Key))
				{
					f.quantity = Math.Min(f.quantity, a.stackDeck[st.Key].quantity);
				}
			}
			a.RemoveFromDeck(CardTypes.StackCard, stacks.Keys.Where(i => a.stackDeck[i].quantity <= 0).ToList());
			a.RemoveFromDeck(CardTypes.Character, characters);
			a.coins += price;
			Send(s, "SellCardsResult", ResultSuccess, PlayerJson(a));
		}

		/// <summary>Takes a ticket of the pack's kind if there is one, else its price. Returns the error code, or -1 when paid.</summary>
		int PayForPack(Account a, JsonObject pack)
		{
			DateTime now = Now;
			if (pack == null || now < Js.Date(Js.Str(pack, "startdate")) || now > Js.Date(Js.Str(pack, "enddate")))
			{
				return Errors.UnableToLoadCardPack;
			}
			int limit = Js.Int(pack, "buylimit");
			if (limit > 0 && a.cardPacksOpened.Count(p => p == Js.Int(pack, "id")) >= limit) return Errors.CardPackBuyLimitReached;
			int ticket = Js.Int(pack, "ticket", -1), cost = Js.Int(pack, "cost");
			if (ticket >= 0 && ticket < a.tickets.Count && a.tickets[ticket] > 0)
			{
				a.tickets[ticket]--;
				return -1;
			}
			if (Js.Int(pack, "isenabled") == 0) return Errors.UnableToLoadCardPack;
			if (ticket >= 0 && cost == 0) return Errors.General;
			if (Js.Int(pack, "currency") == Currency.Hard)
			{
				if (a.gems < cost) return Errors.NotEnoughGems;
				a.gems -= cost;
			}
			else
			{
				if (a.coins < cost) return Errors.NotEnoughCoins;
				a.coins -= cost;
			}
			return -1;
		}

		void OpenDailyReward(ServerSession s, Account a)
		{
			int offset = seed.G("dailyRewardTimeZoneOffset");
			List<JsonObject> rewards = seed.T("DailyRewardsNew");
			if (a.dailyRewardCountInSet >= rewards.Count || OffsetDay(a.dailyRewardLastOpened, 0) == OffsetDay(Now, offset))
			{
				Send(s, "OpenDailyRewardResult", ResultFail);
				return;
			}
			JsonObject r = rewards[a.dailyRewardCountInSet];
			int type = Js.Int(r, "rewardtype"), id = Js.Int(r, "rewardid"), amount = Js.Int(r, "amount");
			a.dailyRewardCountInSet++;
			a.dailyRewardCount++;
			a.dailyRewardLastOpened = Now.AddHours(offset);
			int completed = -1;
			switch (type)
			{
				case Rewards.CardPack:
					List<int> cards = new List<int>();
					for (int i = 0; i < Math.Max(1, amount); i++) cards.AddRange(DrawPack(a, seed.Pack(id)));
					Send(s, "OpenDailyRewardResult", ResultSuccess);
					Send(s, "OpenCardPackResult", ResultSuccess, Js.Ints(cards).ToJsonString(), PlayerJson(a));
					return;
				case Rewards.Coins: a.coins += amount; break;
				case Rewards.Gems: a.gems += amount; break;
				case Rewards.XP: GiveXP(a, amount); break;
				case Rewards.Ticket: a.tickets[id] += amount; break;
				case Rewards.NewStackCard: GiveStack(a, id, amount); break;
				case Rewards.NewCharacterCard: a.characterDeck.Add(new CharacterEntry { id = id }); break;
				case Rewards.NewCreaturePiece: completed = GivePiece(a, id); break;
			}
			Send(s, "OpenDailyRewardResult", ResultSuccess, PlayerJson(a), type, amount, id);
			CreatureCompleted(s, a, completed);
		}
	}
}
