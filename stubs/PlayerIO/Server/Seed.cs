// Part of the game server stand-in: the database seed (seed.json, embedded), i.e. the BigDB tables
// of the game's data, and typed reads of the rows the server's rules use.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlayerIOClient.Server
{
	internal sealed class Seed
	{
		internal readonly Dictionary<string, List<JsonObject>> Tables = new Dictionary<string, List<JsonObject>>();
		internal readonly JsonObject Globals;

		internal Seed()
		{
			using (Stream s = typeof(Seed).Assembly.GetManifestResourceStream("seed.json"))
			using (StreamReader r = new StreamReader(s))
			{
				JsonObject root = (JsonObject)JsonNode.Parse(r.ReadToEnd());
				foreach (KeyValuePair<string, JsonNode> t in root)
				{
					Tables[t.Key] = ((JsonArray)t.Value).Select(n => (JsonObject)n).ToList();
				}
			}
			Globals = Row("GlobalVariables", "0");
		}

		internal List<JsonObject> T(string table) { return Tables[table]; }

		internal JsonObject Row(string table, string key) { return T(table).FirstOrDefault(r => Js.Key(r) == key); }
		internal JsonObject Row(string table, int id) { return T(table).FirstOrDefault(r => Js.Int(r, "id", -1) == id); }

		internal int G(string name) { return Js.Int(Globals, name); }
		internal double GF(string name) { return Js.Double(Globals[name]); }

		internal JsonObject Card(int id) { return Row("Cards", id); }
		internal JsonObject Stack(int id) { return Row("StackCards", id); }
		internal JsonObject Creature(int id) { return Row("MetaCreatures", id); }
		internal JsonObject Quest(int id) { return Row("Quests", id); }
		internal JsonObject Pack(int id) { return Row("CardPacks", id); }
		internal JsonObject Ability(int id) { return Row("MetaAbilities", id); }
		internal int QuestCount { get { return T("Quests").Count; } }
		internal int MaxLevel { get { return T("PlayerLevelStats").Count; } }
		internal JsonObject Level(int level) { return T("PlayerLevelStats").FirstOrDefault(r => Js.Int(r, "level") == level); }
		internal int MaxEnergy(int level) { return Js.Int(Level(level), "baseenergy"); }

		internal JsonObject Master(int cardType, int id)
		{
			switch (cardType)
			{
				case CardTypes.Character: return Card(id);
				case CardTypes.Creature: return Creature(id);
				case CardTypes.StackCard: return Stack(id);
				default: return null;
			}
		}
	}
}
