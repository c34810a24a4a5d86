// What the player sees: the active screens of the scene, their texts, and the items of lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.StandIn;

static class View
{
	static readonly Regex PanelName = new Regex("(Panel|Layer|Screen)$");

	public static bool IsPanelName(string field)
	{
		return PanelName.IsMatch(field);
	}

	static bool IsGame(Component c)
	{
		return c is MonoBehaviour && c.GetType().Assembly == Placeholders.GameAssembly;
	}

	public static bool IsSingleton(Type t)
	{
		for (; t != null; t = t.BaseType)
		{
			if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Singleton<>) || t.GetGenericTypeDefinition() == typeof(SingletonPersistent<>))) return true;
		}
		return false;
	}

	// A list entry: a game component on an object made by Instantiate.
	static bool IsItem(Component c)
	{
		return IsGame(c) && !IsSingleton(c.GetType()) && c.gameObject.name.EndsWith("(Clone)");
	}

	// Shown: active, and on an open screen when it sits under a screen manager.
	static bool Shown(Component c)
	{
		if (!c.gameObject.activeInHierarchy) return false;
		for (Transform t = c.transform; t != null; t = t.parent)
		{
			Component screen = t.GetComponents<Component>().FirstOrDefault(x => IsGame(x) && IsSingleton(x.GetType()));
			if (screen != null) return !Panels(screen).Any() || Panels(screen).Any(p => p.Value.activeInHierarchy);
		}
		return true;
	}

	static IEnumerable<Component> Components()
	{
		return Runtime.SceneObjects.SelectMany(go => go.GetComponents<Component>()).Where(c => c != null);
	}

	/// <summary>The active components of that type name, those shown first, in scene order: the #n
	/// of commands, as show numbers list items.</summary>
	public static List<Component> Active(string typeName)
	{
		return Components().Where(c => c.GetType().Name.Equals(typeName, StringComparison.OrdinalIgnoreCase)
			&& c.gameObject.activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c).enabled)).OrderBy(c => !Shown(c)).ToList();
	}

	static IEnumerable<KeyValuePair<string, GameObject>> Panels(Component c)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			GameObject go = f.FieldType == typeof(GameObject) && IsPanelName(f.Name) ? f.GetValue(c) as GameObject : null;
			if (go != null) yield return new KeyValuePair<string, GameObject>(f.Name, go);
		}
	}

	public static List<string> Show(string typeName)
	{
		List<string> lines = new List<string>();
		if (typeName != null)
		{
			List<Component> found = Active(typeName);
			if (found.Count == 0) lines.Add("error: no active component " + typeName + " in the scene");
			for (int i = 0; i < found.Count; i++)
			{
				string panels = string.Join(", ", Panels(found[i]).Select(p => p.Key + (p.Value.activeInHierarchy ? "" : " (hidden)")));
				lines.Add(found[i].GetType().Name + (found.Count > 1 ? "#" + (i + 1) : "") + (panels.Length > 0 ? " [" + panels + "]" : ""));
				Texts(found[i].transform, "  ", lines, false);
			}
			return lines;
		}
		lines.Add("level " + Application.loadedLevel);
		foreach (Component c in Components().Where(c => IsGame(c) && c.gameObject.activeInHierarchy && IsSingleton(c.GetType())))
		{
			List<string> open = Panels(c).Where(p => p.Value.activeInHierarchy).Select(p => p.Key).ToList();
			if (open.Count == 0) continue;
			lines.Add(c.GetType().Name + " [" + string.Join(", ", open) + "]");
			Texts(c.transform, "  ", lines, true);
		}
		foreach (IGrouping<Type, Component> list in Components().Where(c => IsItem(c) && Shown(c)).GroupBy(c => c.GetType()))
		{
			int n = 0;
			foreach (Component item in list)
			{
				List<string> texts = new List<string>();
				Texts(item.transform, "", texts, false);
				lines.Add(list.Key.Name + "#" + (++n) + (texts.Count > 0 ? ": " + string.Join(" | ", texts) : ""));
			}
		}
		return lines;
	}

	/// <summary>Every active, non-empty Text and InputField under t, by object name; list items are
	/// left to their own lines when skipItems.</summary>
	static void Texts(Transform t, string indent, List<string> lines, bool skipItems)
	{
		if (!t.gameObject.activeInHierarchy) return;
		if (skipItems && t.GetComponents<Component>().Any(IsItem)) return;
		InputField input = t.GetComponent<InputField>();
		Text text = t.GetComponent<Text>();
		if (input != null && input.enabled) lines.Add(indent + t.name + ": [" + input.text + "]");
		else if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) lines.Add(indent + t.name + ": " + text.text);
		for (int i = 0; i < t.childCount; i++) Texts(t.GetChild(i), indent, lines, skipItems);
	}
}
