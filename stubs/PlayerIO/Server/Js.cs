// Part of the game server stand-in: JSON helpers for the seed, the stored accounts and the JSON
// strings of the wire protocol (integers stay integers, dates are ISO 8601, invariant culture).
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PlayerIOClient.Server
{
	internal static class Js
	{
		internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

		internal static string Key(JsonObject row)
		{
			JsonNode k = row["key"] ?? row["id"];
			if (k == null) return null;
			JsonValue v = (JsonValue)k;
			return v.TryGetValue(out string s) ? s : Int(k).ToString(CultureInfo.InvariantCulture);
		}

		internal static int Int(JsonNode n)
		{
			JsonValue v = (JsonValue)n;
			if (v.TryGetValue(out int i)) return i;
			if (v.TryGetValue(out string s)) return int.Parse(s, CultureInfo.InvariantCulture);
			return (int)Math.Round(Double(n));
		}

		internal static double Double(JsonNode n)
		{
			JsonValue v = (JsonValue)n;
			if (v.TryGetValue(out double d)) return d;
			if (v.TryGetValue(out string s)) return double.Parse(s, CultureInfo.InvariantCulture);
			return v.GetValue<JsonElement>().GetDouble();
		}

		internal static int Int(JsonObject o, string key, int def = 0)
		{
			return o != null && o[key] != null ? Int(o[key]) : def;
		}

		internal static string Str(JsonObject o, string key)
		{
			return o != null && o[key] != null ? o[key].GetValue<string>() : null;
		}

		internal static DateTime Date(string s)
		{
			return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		/// <summary>ISO 8601 without a zone: the client's DateTime.Parse keeps the value as it is (UTC here).</summary>
		internal static string DateStr(DateTime d)
		{
			return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
		}

		internal static JsonArray Ints(System.Collections.Generic.IEnumerable<int> values)
		{
			JsonArray a = new JsonArray();
			foreach (int v in values) a.Add(v);
			return a;
		}
	}
}
