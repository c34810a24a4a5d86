// Part of the game server stand-in: quest details and the battles (quest battles round by round,
// PvP event and creature-key battles in one go), with their energy, XP, coins, rewards, quest
// progress and event points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlayerIOClient.Server
{
	internal sealed partial class GameServer
	{
		/// <summary>The quest's formation: what is left of it after a lost fight on the current quest, else its MetaPVE rows.</summary>
		List<QuestSlot> QuestSlots(Account a, int questId)
		{
			if (questId == a.currentQuest && a.currentQuestFormation.Count == Battle.Rows * Battle.Columns)
			{
				return a.currentQuestFormation;
			}
			List<QuestSlot> slots = Enumerable.Range(0, Battle.Rows * Battle.Columns).Select(i => new QuestSlot()).ToList();
			foreach (JsonObject r in seed.T("MetaPVE").Where(r => Js.Int(r, "formationid") == questId))
			{
				slots[Js.Int(r, "row") * Battle.Columns + Js.Int(r, "col")] = new QuestSlot
				{
					id = Js.Int(r, "cardid"), cardtype = Js.Int(r, "cardtype"), level = Js.Int(r, "cardlevel"), quantity = Js.Int(r, "cardquantity"),
				};
			}
			return slots;
		}

		void QuestDetails(ServerSession s, Account a, int questId)
		{
			if (seed.Quest(questId) == null) { Fail(s, "QuestDetailsResult", Errors.UnableToLoadQuestOpponentFormation, null); return; }
			if (questId > a.currentQuest) { Fail(s, "QuestDetailsResult", Errors.LockedQuest, null); return; }
			List<QuestSlot> slots = QuestSlots(a, questId);
			if (slots.All(q => q.cardtype == CardTypes.None)) { Fail(s, "QuestDetailsResult", Errors.UnableToLoadQuestOpponentFormation, null); return; }
			JsonArray list = new JsonArray(slots.Select(q => (JsonNode)new JsonObject
			{
				["id"] = q.id, ["cardtype"] = q.cardtype, ["level"] = q.level, ["quantity"] = q.quantity,
			}).ToArray());
			Send(s, "QuestDetailsResult", ResultSuccess, list.ToJsonString(), questId);
		}

		/// <summary>The player's formation as battle units; creatures without durability stay home, the others use one up.</summary>
		List<Unit> PlayerUnits(Account a, bool useDurability)
		{
			List<Unit> units = new List<Unit>();
			for (int i = 0; i < a.formation.Count; i++)
			{
				FormationSlot f = a.formation[i];
				Unit u = null;
				if (f.cardtype == CardTypes.Character)
				{
					CharacterEntry c = a.characterDeck[f.index];
					u = Unit.Make(seed, 0, i / Battle.Columns, i % Battle.Columns, f.cardtype, c.id, c.level, c.evolution, c.attackBonus, c.defenseBonus, 1);
				}
				else if (f.cardtype == CardTypes.Creature)
				{
					CreatureEntry c = a.creatureDeck[f.index];
					if (c.durability <= 0) continue;
					if (useDurability && --c.durability == 0) c.sleep = Now;
					u = Unit.Make(seed, 0, i / Battle.Columns, i % Battle.Columns, f.cardtype, c.id, c.level, 1, 0, 0, 1);
				}
				else if (f.cardtype == CardTypes.StackCard)
				{
					u = Unit.Make(seed, 0, i / Battle.Columns, i % Battle.Columns, f.cardtype, a.stackDeck[f.index].id, 1, 1, 0, 0, f.quantity);
				}
				if (u != null) units.Add(u);
			}
			return units;
		}

		void StartBattle(ServerSession s, Account a, int type, int questId)
		{
			s.Battle = null;
			if (PlayerUnits(a, false).Count == 0) { Fail(s, "StartBattleResult", Errors.EmptyFormation, null); return; }
			if (type == BattleTypes.QuestBattle)
			{
				JsonObject quest = seed.Quest(questId);
				if (quest == null || questId > a.currentQuest) { Fail(s, "StartBattleResult", Errors.LockedQuest, null); return; }
				if (a.questEnergy < Js.Int(quest, "energy")) { Fail(s, "StartBattleResult", Errors.NotEnoughEnergy, null); return; }
				Battle b = new Battle(seed, rng, type, questId);
				b.Units.AddRange(PlayerUnits(a, true));
				List<QuestSlot> slots = QuestSlots(a, questId);
				for (int i = 0; i < slots.Count; i++)
				{
					Unit u = Unit.Make(seed, 1, i / Battle.Columns, i % Battle.Columns, slots[i].cardtype, slots[i].id, slots[i].level, 1, 0, 0, slots[i].quantity);
					if (u == null) continue;
					b.Units.Add(u);
				}
				s.Battle = b;
				QuestRound(s, a);
				return;
			}
			Account o = FindAccount(s.PvpOpponentKey ?? "");
			if (o == null || o == a) { Fail(s, "StartBattleResult", Errors.PVPOpponentNotFound, null); return; }
			int cost = seed.G(type == BattleTypes.PVPCreatureBattle ? "pvpBattleEnergyCost" : "pvpEventBattleEnergyCost");
			if (a.pvpEnergy < cost) { Fail(s, "StartBattleResult", Errors.NotEnoughEnergy, null); return; }
			a.pvpEnergy -= cost;
			Battle pvp = new Battle(seed, rng, type, -1);
			pvp.Units.AddRange(PlayerUnits(a, true));
			pvp.Units.AddRange(PlayerUnits(o, false).Select(u => { u.side = 1; return u; }));
			PvpBattle(s, a, o, pvp, questId);
		}

		void ContinueBattle(ServerSession s, Account a)
		{
			Battle b = s.Battle;
			if (b == null || b.Type != BattleTypes.QuestBattle || b.Over || a.questEnergy < Js.Int(seed.Quest(b.QuestId), "energy"))
			{
				Send(s, "ContinueBattleResult", ResultFail);
				return;
			}
			QuestRound(s, a);
		}

		/// <summary>One round of a quest battle: each kill costs the quest's energy and pays XP and coins.</summary>
		void QuestRound(ServerSession s, Account a)
		{
			Battle b = s.Battle;
			JsonObject quest = seed.Quest(b.QuestId);
			int cost = Js.Int(quest, "energy");
			bool current = b.QuestId == a.currentQuest;
			b.OnKill = (killer, victim) =>
			{
				if (killer.side != 0) return;
				a.questEnergy = Math.Max(0, a.questEnergy - cost);
				GiveXP(a, cost);
				int coins = cost * rng.Next(seed.G("questRewardCoinsMultiplierMin"), seed.G("questRewardCoinsMultiplierMax") + 1);
				a.coins += coins;
				if (current) a.currentAreaCardsKilled++;
				b.Step(0, Actions.Reward, killer.row, killer.col, 0, 0, 0, 0, Rewards.Coins, coins, -1);
			};
			b.Play(3, true);
			bool reloadPieces = false;
			int completed = -1;
			if (b.Over && b.Winner == 0)
			{
				if (current)
				{
					a.highestQuestCompleted = Math.Max(a.highestQuestCompleted, b.QuestId);
					a.currentQuest = Math.Min(b.QuestId + 1, seed.QuestCount - 1);
					a.currentAreaCardsKilled = 0;
					a.currentQuestFormation.Clear();
				}
				int bonus = 10 * cost * Js.Int(quest, "areacardtotal", 1);
				a.coins += bonus;
				b.Step(0, Actions.Reward, 0, 0, 0, 0, 0, 0, Rewards.Coins, bonus, 0);
				if (rng.Next(100) < seed.G("questRewardStackCardChance"))
				{
					GiveStack(a, Js.Int(quest, "stackcard"), 1);
					b.Step(0, Actions.Reward, 0, 0, 0, 0, 0, 0, Rewards.NewStackCard, 1, Js.Int(quest, "stackcard"));
				}
				int creature = Js.Int(quest, "creature", -1);
				if (creature >= 0 && seed.Creature(creature) != null && rng.Next(100) < seed.G("questRewardCreaturePieceChance"))
				{
					int piece = creature * seed.G("piecesPerCreature") + rng.Next(seed.G("piecesPerCreature"));
					completed = GivePiece(a, piece);
					reloadPieces = true;
					b.Step(0, Actions.Reward, 0, 0, 0, 0, 0, 0, Rewards.NewCreaturePiece, 1, piece);
				}
			}
			else if (current)
			{
				// Keep what is left of the quest's formation, where it stands, for the next fight; its cards
				// come back at full health, as the client builds them from QuestDetails (no health in it).
				a.currentQuestFormation = Enumerable.Range(0, Battle.Rows * Battle.Columns).Select(i => new QuestSlot()).ToList();
				foreach (Unit u in b.Living(1))
				{
					a.currentQuestFormation[u.row * Battle.Columns + u.col] = new QuestSlot { id = u.id, cardtype = u.cardtype, level = u.level, quantity = u.quantity };
				}
			}
			if (b.Over) s.Battle = null;
			string steps = b.Close();
			Send(s, "BattleResult", ResultSuccess, steps, PlayerJson(a), "", reloadPieces, 0, 0, 0, 0, 0, 0, 0, 0);
			CreatureCompleted(s, a, completed);
		}

		/// <summary>A PvP battle, played to the end: event points, or a creature piece taken from the opponent on a key battle win.</summary>
		/// <param name="wanted">The piece that a key duel is fought for (sent in the quest id's place).</param>
		void PvpBattle(ServerSession s, Account a, Account o, Battle b, int wanted)
		{
			b.Play(Battle.MaxExchanges, false);
			bool won = b.Over && b.Winner == 0;
			JsonArray basePoints = (JsonArray)seed.Globals["basePointsPerRarity"];
			int[] byRarity = new int[5];
			int stackPoints = 0, creaturePoints = 0;
			foreach (Unit v in b.KilledByPlayer)
			{
				if (v.cardtype == CardTypes.Character) byRarity[Math.Clamp(v.rarity, 1, 5) - 1] += Js.Int(basePoints[Math.Clamp(v.rarity, 1, basePoints.Count) - 1]);
				else if (v.cardtype == CardTypes.StackCard) stackPoints += seed.G("basePointsPerStackCard") * v.quantity;
				else creaturePoints += 100 * v.level;
			}
			int survivorPoints = won ? 10 * b.Living(0).Count() : 0;
			bool reloadPieces = false;
			int completed = -1;
			if (b.Type == BattleTypes.PVPEventBattle)
			{
				AddEventPoints(a, byRarity.Sum() + stackPoints + creaturePoints + survivorPoints);
			}
			if (won)
			{
				GiveXP(a, 2 * seed.G(b.Type == BattleTypes.PVPCreatureBattle ? "pvpBattleEnergyCost" : "pvpEventBattleEnergyCost"));
				a.coins += 20 * o.level;
				int per = seed.G("piecesPerCreature");
				List<int> pieces = o.creaturePieces.Where(p => s.PvpCreatureId < 0 || p / per == s.PvpCreatureId).ToList();
				if (b.Type == BattleTypes.PVPCreatureBattle && pieces.Count > 0)
				{
					int piece = pieces.Contains(wanted) ? wanted : pieces[rng.Next(pieces.Count)];
					o.creaturePieces.Remove(piece);
					// No reload asked: the client adds the won piece itself when the battle ends (BattleManager).
					completed = GivePiece(a, piece);
					List<ServerSession> victims = sessions.Where(x => x.Account == o && x != s && x.Connection.Connected).ToList();
					foreach (ServerSession other in victims)
					{
						Send(other, "KeyStolen", piece, a.username, a.key);
					}
					if (victims.Count == 0) o.pendingStolenKeys.Add(new StolenKey { piece = piece, thief = a.username, thiefKey = a.key });
				}
			}
			string steps = b.Close();
			Send(s, "BattleResult", ResultSuccess, steps, PlayerJson(a), "", reloadPieces,
				byRarity[0], byRarity[1], byRarity[2], byRarity[3], byRarity[4], stackPoints, creaturePoints, survivorPoints);
			CreatureCompleted(s, a, completed);
		}
	}
}
