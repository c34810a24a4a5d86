// The host's stand-in for what a Unity scene holds: every inspector reference of a component gets a
// blank placeholder (a child object carrying the component, a blank asset, or a prefab asset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.StandIn;

static class Placeholders
{
	/// <summary>
	/// Fill returns without filling once depth passes 4; each nested object or serializable class
	/// adds one level, which stops reference cycles.
	/// </summary>
	const int MaxDepth = 4;
	/// <summary>
	/// Element count for arrays and lists of Unity objects or value types that Sizes does not name.
	/// </summary>
	const int DefaultCount = 16;
	/// <summary>
	/// DeclaredOnly because Fill walks the base types itself, so each field is visited once.
	/// </summary>
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	public static readonly Assembly GameAssembly = typeof(GameManager).Assembly;

	// Fields holding prefabs whose name says nothing of it: by owner type, or by field name.
	static readonly HashSet<string> PrefabOwners = new HashSet<string> { "EffectManager", "CardSpecificPrefab", "DialogueData", "TextFxLocalizer" };

	// Components that the code takes from an object held in a field (GetComponent after the
	// field, or on an Instantiate'd prefab), by field name.
	static readonly Dictionary<string, string[]> Extra = new Dictionary<string, string[]>
	{
		{ "collectionsGridCellPrefab", new[] { "GridLayoutGroup" } },
		{ "collectionsSlotPrefab", new[] { "CollectionCardSlotItem", "Button" } },
		{ "creatureHeartPrefab", new[] { "Image" } },
		{ "dotPrefab", new[] { "Image" } },
		{ "starPrefab", new[] { "Image" } },
		{ "rarityStarPrefab", new[] { "Image" } },
		{ "formationSlotItemPrefab", new[] { "DeckBuilderFormationSlotItem" } },
		{ "deckCardItemPrefab", new[] { "DeckBuilderDeckCardItem", "Button" } },
		{ "enhanceItemPrefab", new[] { "EnhanceCardSlotItem", "Button" } },
		{ "sellCardItemPrefab", new[] { "UpgradeCardSlotItem", "Button" } },
		{ "leaderboardEntryPrefab", new[] { "LeaderboardEntryItem" } },
		{ "eventPlayerItemPrefab", new[] { "PVPPlayerEntryItem" } },
		{ "playersLoadedPrefab", new[] { "PVPPlayerEntryItem" } },
		{ "eventRewardItemPrefab", new[] { "EventRewardListItem" } },
		{ "journeyLocatorPrefab", new[] { "JourneyLocatorController" } },
		{ "newsMessageInfoBarPrefab", new[] { "MessageEntryItem" } },
		{ "candyShopItemPrefab", new[] { "ShopItemEntry" } },
		{ "candyFeatureItemPrefab", new[] { "ShopItemEntry" } },
		{ "fishheadShopItemPrefab", new[] { "ShopItemEntry" } },
		{ "fishheadFeatureItemPrefab", new[] { "ShopItemEntry" } },
		{ "cardsShopItemPrefab", new[] { "ShopCardItemEntry" } },
		{ "cardFeatureItemPrefab", new[] { "ShopCardItemEntry" } },
		{ "helpBoxPrefab", new[] { "HelpBoxItem", "Button" } },
		{ "dailyRewardItemPrefab", new[] { "DailyRewardItem" } },
		{ "cardPackOpeningPrefabs", new[] { "Animator" } },
		{ "stackingCardEffect", new[] { "SpriteRenderer" } },
		{ "battleBackButton", new[] { "Button" } },
		{ "cardDetailCreatureInfoBox", new[] { "Image" } },
		{ "myCreatureInfoBox", new[] { "Image" } },
		{ "deckCardLayoutGroup", new[] { "GridLayoutGroup" } },
		{ "newStarredBackgroundPurple", new[] { "MeshRenderer" } },
		{ "connectingPaths", new[] { "Slider" } },
		{ "creatureScroll", new[] { "ScrollRectSnap" } },
		{ "opponentKeyImages", new[] { "Image" } },
		{ "opponentKeyTexts", new[] { "Image" } },
		{ "particleEmitters", new[] { "ParticleSystem" } },
	};

	// Named children that the code looks up under an object held in a field.
	static readonly Dictionary<string, string[]> ExtraChildren = new Dictionary<string, string[]>
	{
		{ "enhanceItemPrefab", new[] { "CardImage:Image" } },
	};

	// Objects (or each one of a list) that the scene keeps inside one of its owner's panels:
	// "Owner.field" -> panel field; "Owner.prefix*" takes every other field that starts so.
	static readonly Dictionary<string, string> Inside = new Dictionary<string, string>
	{
		{ "EventScreenUIManager.leaderboardEntryGrid", "leaderboardPanel" },
		{ "PVPCreatureScreenUIManager.keyStealersText", "keyStolenBanner" },
		{ "PVPCreatureScreenUIManager.keyStolenTimeBar", "keyStolenBanner" },
		{ "PVPCreatureScreenUIManager.creatureMaps", "journeyPanel" },
		{ "DeckBuilderDeckCardItem.myWakeningTimeText", "myWakeningBar" },
		{ "DeckBuilderDeckCardItem.myCreatureWakeCostText", "myWakeningBar" },
		{ "HomeScreenUIManager.cardPackTicketNotificationText", "cardPackTicketNotification" },
		{ "HomeScreenUIManager.journeyNotificationText", "journeyNotification" },
		{ "FullScreenUpgradeableUIManager.enhancePanel", "fullScreenPanel" },
		{ "DeckBuilderUIManager.cardDetail*", "cardDetailPanel" },
		{ "HelpFAQUIManager.faqTitleText", "faqPanel" },
		{ "HelpFAQUIManager.faqEntryTexts", "faqPanel" },
	};

	// Objects that the scene (or its prefab) keeps hidden until the code shows them: "Owner.field".
	static readonly HashSet<string> Hidden = new HashSet<string> { "DeckBuilderDeckCardItem.myWakeningBar" };

	// Arrays and lists sized by the data rather than the default: "Owner.field" or "field".
	static readonly Dictionary<string, Func<int>> Sizes = new Dictionary<string, Func<int>>
	{
		{ "GameManager.factionIconSprites", () => EnumCount(typeof(FactionType)) },
		{ "GameManager.rangeIconSprites", () => EnumCount(typeof(RangeType)) },
		{ "GameManager.creatureShapeSprites", () => 3 },
		{ "GameManager.creatureHeartLevelSprites", () => 6 },
		{ "GameManager.romanNumeralSprites", () => 6 },
		{ "GameManager.smallCardImages", () => 0 },
		{ "GameManager.smallStackCardImages", () => 0 },
		{ "GameManager.smallCreatureImages", () => 0 },
		{ "GameManager.smallCollectionCardImages", () => 0 },
		{ "UIManager.currencySprites", () => EnumCount(typeof(InGameCurrency)) },
		{ "UIManager.currencyBackgroundColors", () => EnumCount(typeof(InGameCurrency)) },
		{ "UIManager.ticketColors", () => 6 },
		{ "UIManager.ticketProgressBarColors", () => 6 },
		{ "UIManager.ticketTextColors", () => 6 },
		{ "UIManager.ticketTextShadowColors", () => 6 },
		{ "UIManager.questRewardDropCloudColors", () => 6 },
		{ "EventRewardListItem.ticketSprites", () => 6 },
		{ "BattleUIManager.starPoints", () => 5 },
		{ "BattleUIManager.keyDropImages", () => 3 },
		{ "DeckBuilderUIManager.fishHeadWonLayer", () => EnumCount(typeof(GuidedDeckBuilderStep)) },
		{ "DeckBuilderUIManager.cardDetailRarityStars", () => 5 },
		{ "UpgradeCardListItem.resultRarityStars", () => 5 },
		{ "PVPCreatureKeysGroup.myKeys", () => 5 },
		{ "JourneyCreatureMap.connectingPaths", () => 8 },
		{ "JourneyCreatureMap.mapDots", () => 9 },
		{ "PVPCreatureScreenUIManager.creatureMaps", () => 3 },
		{ "HomeScreenBackgroundManager.mandalaRings", () => 3 },
		{ "HomeScreenBackgroundManager.mandalaRingTurnSpeed", () => 3 },
		{ "HUDUIManager.pvpBars", () => 10 },
		{ "HomeScreenBackgroundManager.particleEmitters", () => 2 },
		{ "PVPPlayerEntryItem.opponentKeyImages", () => 5 },
		{ "PVPPlayerEntryItem.opponentKeyTexts", () => 5 },
		{ "stars", () => 0 },
		{ "targetPlayersList", () => 0 },
	};

	// Faction-indexed effect arrays of EffectManager (and the audio arrays beside them).
	static int FactionCount() { return EnumCount(typeof(FactionType)); }

	public static int EnumCount(Type e)
	{
		// Highest underlying value plus one, not the number of names. Values 0, 1 and 5 give 6, so
		// arrays indexed by the enum value fit. An enum with no values makes Max throw.
		return Enum.GetValues(e).Cast<object>().Select(Convert.ToInt32).Max() + 1;
	}

	public static Type FindType(string name)
	{
		// The game assembly is searched by full name first; the others are scanned by simple name,
		// and the first non-generic match wins. Returns null if nothing matches.
		Type t = GameAssembly.GetType(name);
		if (t != null) return t;
		foreach (Assembly a in new[] { typeof(GameObject).Assembly, typeof(Text).Assembly }.Concat(GameAssembly.GetReferencedAssemblies().Select(SafeLoad)))
		{
			if (a == null) continue;
			t = a.GetTypes().FirstOrDefault(x => x.Name == name && !x.IsGenericType);
			if (t != null) return t;
		}
		return null;
	}

	static Assembly SafeLoad(AssemblyName n)
	{
		// Assemblies that fail to load become null and are skipped by FindType.
		try { return Assembly.Load(n); } catch { return null; }
	}

	static bool Serialized(FieldInfo f)
	{
		// Follows Unity's serialization rules: the field is public or has SerializeField, and is
		// neither static, readonly, NonSerialized nor HideInInspector.
		if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
		if (f.IsDefined(typeof(HideInInspector), true)) return false;
		return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
	}

	/// <summary>Fills every unset inspector field of a game component or serializable object.</summary>
	public static void Fill(object target, Transform owner, int depth, bool asPrefab)
	{
		if (depth > MaxDepth) return;
		// Walks up from the runtime type while the base types stay in the game assembly, and stops
		// at the first engine or system base.
		for (Type t = target.GetType(); t != null && t.Assembly == GameAssembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(Fields))
			{
				// Only null fields are filled, so values set earlier (by Levels.Settings, for
				// example) are kept. Value-type fields are never null and are never touched.
				if (!Serialized(f) || f.GetValue(target) != null) continue;
				// For example, deckCardItemPrefab contains "prefab", and every field declared on
				// EffectManager counts as a prefab too.
				bool prefab = asPrefab || PrefabOwners.Contains(t.Name) || f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
				object v = Make(f.FieldType, f.Name, t.Name, owner, depth, prefab);
				if (v != null) f.SetValue(target, v);
				string key = t.Name + "." + f.Name;
				// Matches the exact "Owner.field" key, or a "prefix*" rule. For
				// DeckBuilderUIManager.cardDetail*, cardDetailRarityStars matches, but
				// cardDetailPanel itself is excluded so the panel is not put inside itself.
				string panel = Inside.Where(e => e.Key == key || e.Key.EndsWith("*") && key.StartsWith(e.Key.TrimEnd('*')) && e.Value != f.Name).Select(e => e.Value).FirstOrDefault();
				// A list moves each element into the panel; a single value moves alone.
				foreach (object o in panel == null ? new object[0] : v as IList ?? new[] { v })
				{
					// The panel is read from the target's panel field, and worldPositionStays
					// false keeps the local layout.
					if (o is GameObject || o is Component) (o is GameObject ? ((GameObject)o).transform : ((Component)o).transform).SetParent(((GameObject)t.GetField(panel).GetValue(target)).transform, false);
				}
				// Deactivated only after it is built and placed.
				if (Hidden.Contains(key)) ((GameObject)v).SetActive(false);
			}
		}
	}

	static int Count(string owner, string field, Type elem)
	{
		Func<int> size;
		// Lookup order: "Owner.field", then the bare field name, then the faction rule, then the
		// default. GameManager.smallCardImages gives 0; an unlisted Sprite[] gives 16.
		if (Sizes.TryGetValue(owner + "." + field, out size) || Sizes.TryGetValue(field, out size)) return size();
		if (owner == "EffectManager" || field.StartsWith("faction")) return FactionCount();
		// Serializable data entries are the scene's content: none unless the table says so.
		return typeof(UnityEngine.Object).IsAssignableFrom(elem) || elem.IsValueType ? DefaultCount : 0;
	}

	static object Make(Type t, string name, string owner, Transform parent, int depth, bool prefab)
	{
		// Strings become empty, not null.
		if (t == typeof(string)) return string.Empty;
		// A linear curve from (0,0) to (1,1).
		if (t == typeof(AnimationCurve)) return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return MakeObject(t, name, parent, depth, prefab);
		// Only one-dimensional arrays; other ranks fall through to null.
		if (t.IsArray && t.GetArrayRank() == 1)
		{
			Type e = t.GetElementType();
			int n = Count(owner, name, e);
			Array a = Array.CreateInstance(e, n);
			// Elements are named after the field plus their index, for example "starPrefab0".
			// Value-type elements take their default value.
			for (int i = 0; i < n; i++) a.SetValue(e.IsValueType ? Activator.CreateInstance(e) : Make(e, name + i, owner, parent, depth, prefab), i);
			return a;
		}
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
		{
			Type e = t.GetGenericArguments()[0];
			IList list = (IList)Activator.CreateInstance(t);
			int n = Count(owner, name, e);
			for (int i = 0; i < n; i++) list.Add(e.IsValueType ? Activator.CreateInstance(e) : Make(e, name + i, owner, parent, depth, prefab));
			return list;
		}
		// Classes with a parameterless constructor that are [Serializable] or are UnityEvents.
		// Those from the game assembly are filled one level deeper.
		if (t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null
			&& (t.IsDefined(typeof(SerializableAttribute), false) || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(t)))
		{
			object o = Activator.CreateInstance(t);
			if (t.Assembly == GameAssembly) Fill(o, parent, depth + 1, prefab);
			return o;
		}
		// Anything else, such as interfaces or dictionaries, stays null, and Fill leaves the field
		// unset.
		return null;
	}

	static object MakeObject(Type t, string name, Transform parent, int depth, bool prefab)
	{
		bool holder = t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
		// Objects that are neither GameObjects nor components come from Asset.
		if (!holder) return Asset(t, name);
		// A scene has one of each manager: its own object, never a copy under another's field.
		if (View.IsSingleton(t)) return null;
		// Prefab fields get Runtime.NewPrefab; others get a child of the owner.
		GameObject go = prefab ? Runtime.NewPrefab(name) : Child(name, parent);
		// A scene keeps its screens hidden until their manager shows them.
		if (!prefab && t == typeof(GameObject) && View.IsPanelName(name)) go.SetActive(false);
		Component c = t == typeof(GameObject) ? null : Add(go, t);
		// Strips the index suffix, so "dotPrefab3" finds the dotPrefab entry.
		string key = name.TrimEnd("0123456789".ToCharArray());
		string[] extra;
		if (Extra.TryGetValue(key, out extra))
		{
			// An unknown name gives a null type, and Add then skips it.
			foreach (string n in extra) Add(go, FindType(n));
		}
		if (ExtraChildren.TryGetValue(key, out extra))
		{
			foreach (string s in extra)
			{
				string[] p = s.Split(':');
				// "CardImage:Image" adds a child named CardImage that carries an Image.
				Add(Child(p[0], go.transform), FindType(p[1]));
			}
		}
		// Every game component on the new object, including the extra ones, is filled with its
		// object as owner. Its own fields are never treated as prefabs.
		foreach (MonoBehaviour m in go.GetComponents<MonoBehaviour>())
		{
			if (m.GetType().Assembly == GameAssembly) Fill(m, go.transform, depth + 1, false);
		}
		if (t == typeof(GameObject)) return go;
		if (t == typeof(Transform)) return go.transform;
		// This can be null when Add found no concrete type.
		return c;
	}

	public static GameObject Child(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		// With no parent, the object stays at the root.
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>Adds a component the way the editor would: required components first, and a UI
	/// component with the parts it is made of.</summary>
	public static Component Add(GameObject go, Type t)
	{
		if (t == null) return null;
		if (t == typeof(Transform)) return go.transform;
		if (t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))
		{
			// Abstract or base types map to a concrete one: Renderer to MeshRenderer, a Graphic to
			// Image, a Selectable to Button. Anything else gives null.
			t = t == typeof(Renderer) ? typeof(MeshRenderer) : typeof(Graphic).IsAssignableFrom(t) ? typeof(Image) : typeof(Selectable).IsAssignableFrom(t) ? typeof(Button) : null;
			if (t == null) return null;
		}
		Component have = go.GetComponent(t);
		// An existing component is returned, so a Button and a Mask share one Image.
		if (have != null) return have;
		// A Mask gets its Image before it is added.
		if (t == typeof(Mask)) Add(go, typeof(Image));
		Component c = go.AddComponent(t);
		// A Button's targetGraphic is an Image on the same object.
		if (c is Button) ((Button)c).targetGraphic = (Graphic)Add(go, typeof(Image));
		if (c is ScrollRect)
		{
			// A ScrollRect gets a child named Content as its content.
			GameObject content = Child("Content", go.transform);
			((ScrollRect)c).content = (RectTransform)content.transform;
		}
		return c;
	}

	/// <summary>A blank asset of that type (sprite, texture, clip, material, text...).</summary>
	public static UnityEngine.Object Asset(Type t, string name)
	{
		// Loads by name through Resources.Load; if found, the asset takes that name. Returns null
		// when nothing loads.
		UnityEngine.Object o = Resources.Load(name, t);
		if (o != null) o.name = name;
		return o;
	}
}
