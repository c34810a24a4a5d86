// Stand-in for the I2 Localization Unity plugin (namespace I2.Loc): term lookup over the terms file
// that ships with the game (Localization.csv, embedded in this assembly; columns Key and one per
// language, headed "Name [code]"), the current language kept in PlayerPrefs as the plugin does, and
// the Localize component with its callback that may rewrite Localize.MainTranslation.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public static class ScriptLocalization
	{
		// The term's text in the current language, else in English, else the term itself.
		public static string Get(string term)
		{
			return LocalizationManager.GetTermTranslation(term);
		}
	}

	public static class LocalizationManager
	{
		const string PrefKey = "I2 Language";
		static List<string> languages;
		static List<string> codes;
		static Dictionary<string, string[]> terms;

		public static string CurrentLanguage
		{
			get { return Match(PlayerPrefs.GetString(PrefKey, "")) ?? languages[0]; }
			set
			{
				if (!HasLanguage(value) || Match(value) == CurrentLanguage)
					return;
				PlayerPrefs.SetString(PrefKey, Match(value));
				foreach (Localize localize in Object.FindObjectsOfType<Localize>())
					localize.OnLocalize();
			}
		}

		public static string CurrentLanguageCode
		{
			get { string language = CurrentLanguage; return codes[languages.IndexOf(language)]; }
		}

		// Matches the full name, or the name without a region such as "English (US)".
		public static bool HasLanguage(string language)
		{
			return Match(language) != null;
		}

		internal static string GetTermTranslation(string term)
		{
			Load();
			string[] row;
			if (term == null || !terms.TryGetValue(term, out row))
				return term;
			string text = row[languages.IndexOf(CurrentLanguage)];
			return !string.IsNullOrEmpty(text) ? text : !string.IsNullOrEmpty(row[0]) ? row[0] : term;
		}

		static string Match(string language)
		{
			Load();
			if (string.IsNullOrEmpty(language))
				return null;
			if (languages.Contains(language))
				return language;
			int region = language.IndexOf(" (");
			return region > 0 && languages.Contains(language.Substring(0, region)) ? language.Substring(0, region) : null;
		}

		static void Load()
		{
			if (terms != null)
				return;
			languages = new List<string>();
			codes = new List<string>();
			terms = new Dictionary<string, string[]>();
			using (Stream stream = typeof(LocalizationManager).Assembly.GetManifestResourceStream("Localization.csv"))
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				List<string> header = ParseLine(reader.ReadLine());
				for (int i = 1; i < header.Count; i++)
				{
					string name = header[i];
					int bracket = name.IndexOf(" [");
					languages.Add(bracket > 0 ? name.Substring(0, bracket) : name);
					codes.Add(bracket > 0 ? name.Substring(bracket + 2).TrimEnd(']') : "");
				}
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Trim().Length == 0)
						continue;
					List<string> cells = ParseLine(line);
					string[] row = new string[languages.Count];
					for (int i = 0; i < row.Length; i++)
						row[i] = i + 1 < cells.Count ? cells[i + 1].Replace("\\n", "\n") : "";
					terms[cells[0]] = row;
				}
			}
		}

		// One CSV line: comma separated, cells may be quoted with "" for a quote inside.
		static List<string> ParseLine(string line)
		{
			List<string> cells = new List<string>();
			StringBuilder cell = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (quoted)
				{
					if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { cell.Append('"'); i++; }
					else if (c == '"') quoted = false;
					else cell.Append(c);
				}
				else if (c == '"') quoted = true;
				else if (c == ',') { cells.Add(cell.ToString()); cell.Length = 0; }
				else cell.Append(c);
			}
			cells.Add(cell.ToString());
			return cells;
		}
	}

	// Puts its term's translation into the Text on its GameObject when enabled and when the language
	// changes. The callback (a method on a scene component) may rewrite MainTranslation first.
	public class Localize : MonoBehaviour
	{
		public static string MainTranslation;

		public string Term;
		public MonoBehaviour CallbackTarget;
		public string CallbackMethod;

		void OnEnable()
		{
			OnLocalize();
		}

		public void OnLocalize()
		{
			MainTranslation = ScriptLocalization.Get(Term);
			if (CallbackTarget != null && !string.IsNullOrEmpty(CallbackMethod))
			{
				MethodInfo method = CallbackTarget.GetType().GetMethod(CallbackMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
				if (method != null)
					method.Invoke(CallbackTarget, null);
			}
			Text text = GetComponent<Text>();
			if (text != null && MainTranslation != null)
				text.text = MainTranslation;
		}
	}
}
