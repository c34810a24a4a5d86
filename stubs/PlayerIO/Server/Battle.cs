// Part of the game server stand-in: a battle between two formations (3 rows x 5 columns, row 0 in
// front), played out on the server round by round into the step list that the client's
// BattleManager.ProcessServerBattleSteps replays. The rule is simple: start-of-battle abilities
// fire by their trigger chance; then each exchange every living card (player side first) hits the
// nearest enemy within its reach for max(1, attack - defense/2), a card at 0 health dies (Kill),
// and cards step forward into empty cells of their column. The side left standing wins; a battle
// that reaches the exchange limit is lost by the player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlayerIOClient.Server
{
	internal sealed class Unit
	{
		public int side, row, col, cardtype, id, level = 1, quantity = 1, rarity = 1, range = 1, ability = -1;
		public int attack, defense, health;
		public bool Alive { get { return health > 0; } }

		/// <summary>A card's battle stats, computed as the client computes them (GameManager.ComputeStatByLevel and friends).</summary>
		internal static Unit Make(Seed seed, int side, int row, int col, int cardtype, int id, int level, int evolution, int attackBonus, int defenseBonus, int quantity)
		{
			JsonObject c = seed.Master(cardtype, id);
			if (c == null) return null;
			Unit u = new Unit { side = side, row = row, col = col, cardtype = cardtype, id = id, level = Math.Max(1, level), quantity = Math.Max(1, quantity) };
			u.range = Js.Int(c, "range", 1);
			u.ability = Js.Int(c, "ability", -1);
			u.rarity = Js.Int(c, "rarity", 1);
			int atk = Js.Int(c, "attack"), def = Js.Int(c, "defense"), hp = Js.Int(c, "health");
			if (cardtype == CardTypes.Character)
			{
				u.attack = StatByLevel(atk, Js.Int(c, "maxattack", atk), u.level, u.rarity) + attackBonus;
				u.defense = StatByLevel(def, Js.Int(c, "maxdefense", def), u.level, u.rarity) + defenseBonus;
				u.health = hp + Math.Max(0, evolution - 1) * seed.G("evolutionHealthGain");
			}
			else if (cardtype == CardTypes.Creature)
			{
				u.attack = CreatureStat(atk, u.level);
				u.defense = CreatureStat(def, u.level);
				u.health = CreatureStat(hp, u.level);
			}
			else
			{
				u.attack = atk;
				u.defense = def;
				u.health = seed.G("stackCardHealthPerCard") * u.quantity;
			}
			return u;
		}

		internal static int StatByLevel(int baseStat, int maxStat, int level, int rarity)
		{
			return (int)(baseStat + ((maxStat - baseStat) / (float)(rarity * 10 + 10 - 1) * (level - 1)));
		}

		internal static int CreatureStat(int baseStat, int level)
		{
			return (int)Math.Round(baseStat * (1 + (0.10 * (level - 1))));
		}
	}

	internal sealed class Battle
	{
		internal const int Rows = 3, Columns = 5, MaxExchanges = 40;

		readonly Seed seed;
		readonly Random rng;
		internal readonly int Type;
		internal readonly int QuestId;
		internal readonly List<Unit> Units = new List<Unit>();
		internal readonly List<Unit> KilledByPlayer = new List<Unit>();
		internal List<JsonObject> Steps = new List<JsonObject>();
		internal bool Over;
		internal int Winner = 1;
		internal int Exchanges;
		bool abilitiesDone;

		/// <summary>Called right after each Kill step (killer, victim), so rewards can follow the kill.</summary>
		internal Action<Unit, Unit> OnKill;

		internal Battle(Seed seed, Random rng, int type, int questId)
		{
			this.seed = seed;
			this.rng = rng;
			Type = type;
			QuestId = questId;
		}

		internal IEnumerable<Unit> Living(int side) { return Units.Where(u => u.side == side && u.Alive); }

		internal void Step(int side, int action, int row = 0, int col = 0, int healthChange = 0, int targetRow = 0, int targetCol = 0,
			int ability = 0, int rewardType = 0, int rewardAmount = 0, int rewardId = 0)
		{
			Steps.Add(new JsonObject
			{
				["player"] = side, ["action"] = action, ["row"] = row, ["column"] = col, ["healthchange"] = healthChange,
				["targetrow"] = targetRow, ["targetcolumn"] = targetCol, ["ability"] = ability,
				["rewardtype"] = rewardType, ["rewardamount"] = rewardAmount, ["rewardid"] = rewardId,
			});
		}

		/// <summary>Plays up to maxExchanges exchanges (stopping early after a kill when asked) into Steps; Close() ends the list.</summary>
		internal void Play(int maxExchanges, bool stopAfterKill)
		{
			if (!abilitiesDone)
			{
				abilitiesDone = true;
				StartAbilities();
			}
			int played = 0;
			while (!Over)
			{
				int killsBefore = Units.Count(u => !u.Alive);
				Exchange();
				played++;
				Exchanges++;
				if (!Living(1).Any()) { Over = true; Winner = 0; }
				else if (!Living(0).Any() || Exchanges >= MaxExchanges) { Over = true; Winner = 1; }
				else if (played >= maxExchanges || (stopAfterKill && Units.Count(u => !u.Alive) > killsBefore)) break;
			}
		}

		/// <summary>Ends this part of the battle: EndBattle (player = winner) once it is over, EndRound otherwise.</summary>
		internal string Close()
		{
			if (Over) Step(Winner, Actions.EndBattle);
			else Step(0, Actions.EndRound);
			JsonArray a = new JsonArray(Steps.Select(s => (JsonNode)s).ToArray());
			Steps = new List<JsonObject>();
			return a.ToJsonString();
		}

		void StartAbilities()
		{
			bool fired = false;
			double cap = seed.GF("abilityEffectCap");
			// As the client adds them up (BattleManager.ComputeAttack/DefenseStatChange): each effect is
			// a multiplier whose offset from 1 adds to the card's total, plain ones on attack and
			// defence, magic ones on attack, protection ones on defence; the totals are capped.
			Dictionary<Unit, double[]> offsets = new Dictionary<Unit, double[]>();
			foreach (Unit u in Units.Where(x => x.Alive && x.ability >= 0).OrderBy(x => x.side).ThenBy(x => x.row).ThenBy(x => x.col).ToList())
			{
				JsonObject ab = seed.Ability(u.ability);
				int type = Js.Int(ab, "abilitytype", -1);
				if (type < Abilities.StartBuff || type > Abilities.StartHexProtection || rng.Next(100) >= Js.Int(ab, "triggerchance"))
				{
					continue;
				}
				bool buff = type <= Abilities.StartBuffProtection;
				List<Unit> pool = Living(buff ? u.side : 1 - u.side).ToList();
				if (pool.Count == 0) continue;
				Unit t = pool[rng.Next(pool.Count)];
				double pct = Js.Double(ab["effectpercentage"]) - 1.0;
				if (!offsets.ContainsKey(t)) offsets[t] = new double[2];
				if (type != Abilities.StartBuffProtection && type != Abilities.StartHexProtection) offsets[t][0] += pct;
				if (type != Abilities.StartBuffMagic && type != Abilities.StartHexMagic) offsets[t][1] += pct;
				Step(u.side, Actions.FireAbility, u.row, u.col, 0, 0, 0, u.ability);
				Step(u.side, Actions.ReceiveAbility, u.row, u.col, 0, t.row, t.col, u.ability);
				fired = true;
			}
			foreach (KeyValuePair<Unit, double[]> o in offsets)
			{
				o.Key.attack = Math.Max(1, (int)Math.Round(o.Key.attack * (1.0 + Math.Clamp(o.Value[0], -cap, cap))));
				o.Key.defense = Math.Max(0, (int)Math.Round(o.Key.defense * (1.0 + Math.Clamp(o.Value[1], -cap, cap))));
			}
			if (fired) Step(0, Actions.EndOfAbilities);
		}

		static int Reach(int range)
		{
			return range == Ranges.Short ? 1 : range == Ranges.Medium ? 3 : 4;
		}

		Unit Target(Unit a)
		{
			return Living(1 - a.side).Where(t => a.row + t.row + 1 <= Reach(a.range))
				.OrderBy(t => a.row + t.row).ThenBy(t => Math.Abs(t.col - a.col)).ThenBy(t => t.col).FirstOrDefault();
		}

		void Exchange()
		{
			for (int side = 0; side < 2; side++)
			{
				foreach (Unit a in Living(side).OrderBy(x => x.row).ThenBy(x => x.col).ToList())
				{
					if (!a.Alive) continue;
					Unit t = Target(a);
					if (t == null) continue;
					int damage = Math.Max(1, a.attack - t.defense / 2);
					t.health = Math.Max(0, t.health - damage);
					Step(side, Actions.Attack, a.row, a.col, -damage, t.row, t.col);
					if (!t.Alive)
					{
						Step(side, Actions.Kill, a.row, a.col, 0, t.row, t.col);
						if (side == 0) KilledByPlayer.Add(t);
						if (OnKill != null) OnKill(a, t);
					}
				}
			}
			Step(0, Actions.EndOfAttacks);
			for (int side = 0; side < 2; side++)
			{
				for (int col = 0; col < Columns; col++)
				{
					int front = 0;
					foreach (Unit u in Living(side).Where(x => x.col == col).OrderBy(x => x.row).ToList())
					{
						if (u.row != front)
						{
							Step(side, Actions.Move, u.row, u.col, 0, front, col);
							u.row = front;
						}
						front++;
					}
				}
			}
			Step(0, Actions.EndOfMoves);
		}
	}
}
