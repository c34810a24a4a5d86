// Stand-in for Player.IO's BigDB database client: reads the tables that the in-process server
// holds (its seed.json tables plus the tables it computes from the accounts). Results arrive on a
// later frame, like every other callback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using PlayerIOClient.Server;

namespace PlayerIOClient
{
	public class BigDB
	{
		// Index name -> the property it orders and filters by.
		static readonly Dictionary<string, string> indexes = new Dictionary<string, string>
		{
			{ "byID", "id" }, { "byLevel", "level" }, { "byProductID", "productid" }, { "byCountryName", "countryName" },
			{ "byUserKey", "userKey" }, { "byFormation", "formationid" }, { "byToken", "token" },
		};

		public void Load(string table, string key, Callback<DatabaseObject> successCallback, Callback<PlayerIOError> errorCallback = null)
		{
			LoadKeys(table, new[] { key }, rows => { if (successCallback != null) successCallback(rows[0]); }, errorCallback);
		}

		public void LoadKeys(string table, string[] keys, Callback<DatabaseObject[]> successCallback, Callback<PlayerIOError> errorCallback = null)
		{
			List<JsonObject> rows = GameServer.Current.Table(table);
			if (rows == null)
			{
				Fail(errorCallback, "UnknownTable", "No table named " + table);
				return;
			}
			DatabaseObject[] result = new DatabaseObject[keys.Length];
			for (int i = 0; i < keys.Length; i++)
			{
				JsonObject row = rows.FirstOrDefault(r => Js.Key(r) == keys[i]);
				result[i] = row == null ? null : new DatabaseObject(table, row);
			}
			NetworkDispatcher.Post(() => { if (successCallback != null) successCallback(result); });
		}

		public void LoadSingle(string table, string index, object[] indexValue, Callback<DatabaseObject> successCallback, Callback<PlayerIOError> errorCallback)
		{
			LoadRange(table, index, indexValue, null, null, 1, rows => { if (successCallback != null) successCallback(rows.Length > 0 ? rows[0] : null); }, errorCallback);
		}

		public void LoadRange(string table, string index, object[] indexPath, object start, object stop, int limit,
			Callback<DatabaseObject[]> successCallback, Callback<PlayerIOError> errorCallback)
		{
			List<JsonObject> rows = GameServer.Current.Table(table);
			string property;
			// Real BigDB indexes are defined per table, but this stub looks up one fixed list of
			// index names, any of which is accepted on every table.
			if (rows == null || !indexes.TryGetValue(index ?? "", out property))
			{
				Fail(errorCallback, "UnknownIndex", "No index " + index + " on table " + table);
				return;
			}
			IEnumerable<JsonObject> found = rows.Where(r => r[property] != null);
			// With an index path, only its first value is matched and start and stop are ignored.
			// Real BigDB matches every value of the path, then applies start and stop to the next
			// property of the index.
			if (indexPath != null && indexPath.Length > 0)
			{
				found = found.Where(r => Compare(r[property], indexPath[0]) == 0);
			}
			else
			{
				if (start != null) found = found.Where(r => Compare(r[property], start) >= 0);
				if (stop != null) found = found.Where(r => Compare(r[property], stop) <= 0);
			}
			DatabaseObject[] result = found.OrderBy(r => r[property], Comparer<JsonNode>.Create((a, b) => Compare(a, Value(b))))
				.Take(limit > 0 ? limit : int.MaxValue).Select(r => new DatabaseObject(table, r)).ToArray();
			NetworkDispatcher.Post(() => { if (successCallback != null) successCallback(result); });
		}

		static void Fail(Callback<PlayerIOError> errorCallback, string code, string message)
		{
			NetworkDispatcher.Post(() => { if (errorCallback != null) errorCallback(new PlayerIOError(code, message)); });
		}

		static object Value(JsonNode n)
		{
			JsonValue v = n as JsonValue;
			if (v == null) return n == null ? null : n.ToJsonString();
			if (v.TryGetValue(out string s)) return s;
			return Js.Double(n);
		}

		static int Compare(JsonNode node, object value)
		{
			object a = Value(node);
			if (a is double && (value is int || value is long || value is double || value is float))
			{
				return ((double)a).CompareTo(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}
			return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}

	public class DatabaseObject
	{
		readonly JsonObject data;

		public string Table { get; private set; }
		public string Key { get; private set; }

		internal DatabaseObject(string table, JsonObject data)
		{
			Table = table;
			Key = Js.Key(data);
			this.data = data;
		}

		public bool Contains(string property) { return data[property] != null; }

		JsonNode Need(string property)
		{
			JsonNode n = data[property];
			if (n == null) throw new KeyNotFoundException("Property " + property + " not found on " + Table + "/" + Key);
			return n;
		}

		public string GetString(string property) { return Need(property).GetValue<string>(); }
		public string GetString(string property, string defaultValue) { return Contains(property) ? GetString(property) : defaultValue; }
		public int GetInt(string property) { return Js.Int(Need(property)); }
		public int GetInt(string property, int defaultValue) { return Contains(property) ? GetInt(property) : defaultValue; }
		public float GetFloat(string property) { return (float)Js.Double(Need(property)); }
		public double GetDouble(string property) { return Js.Double(Need(property)); }
		public bool GetBool(string property) { return Need(property).GetValue<bool>(); }
		public DateTime GetDateTime(string property) { return Js.Date(Need(property).GetValue<string>()); }
		public DatabaseArray GetArray(string property) { return new DatabaseArray((JsonArray)Need(property)); }
		public DatabaseObject GetObject(string property) { return new DatabaseObject(Table, (JsonObject)Need(property)); }

		public override string ToString() { return Table + "/" + Key + " " + data.ToJsonString(); }
	}

	public class DatabaseArray
	{
		readonly JsonArray data;

		internal DatabaseArray(JsonArray data)
		{
			this.data = data;
		}

		public int Count { get { return data.Count; } }
		public bool Contains(int index) { return index >= 0 && index < data.Count && data[index] != null; }
		public string GetString(int index) { return data[index].GetValue<string>(); }
		public int GetInt(int index) { return Js.Int(data[index]); }
		public float GetFloat(int index) { return (float)Js.Double(data[index]); }
		public bool GetBool(int index) { return data[index].GetValue<bool>(); }
		public DatabaseObject GetObject(int index) { return new DatabaseObject("", (JsonObject)data[index]); }
	}
}
