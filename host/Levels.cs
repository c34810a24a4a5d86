// The host's stand-in for the game's three Unity scenes: each level is built in code from a table
// of the components it holds; their inspector fields get placeholders (Placeholders.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.StandIn;

static class Levels
{
	// The managers that persist across levels.
	static readonly string[] Boot = { "GameManager", "NetworkController", "AudioManager", "AnalyticsManager", "IAPManager",
		"AchievementManager", "SocialManager", "EveryPlayManager", "AdvertisingManager" };
	// Plugin singletons that the code finds in the scene (SA_Singleton, FindObjectOfType).
	static readonly string[] Plugins = { "GoogleCloudMessageService", "GooglePlayConnection", "GooglePlayManager", "GooglePlusAPI",
		"AndroidInAppPurchaseManager", "AndroidNotificationManager", "AndroidGoogleAnalytics", "DDNA", "PlayMakerGlobals", "PoolBoss" };
	// Level 2 is the main level plus the tutorial's own managers.
	static readonly string[] TutorialOnly = { "CutsceneManager", "EnterNameUIManager", "TutorialManager" };
	// Scene components that are not singletons.
	static readonly string[] SceneExtras = { "ExceptionHandler", "StoreSubScreen" };

	// The intro cutscene: one dialogue per step, in the order the steps build on each other.
	static readonly CutsceneAnimation[] Introduction = {
		CutsceneAnimation.Introduction_ShowStar, CutsceneAnimation.Introduction_ZoomInStar, CutsceneAnimation.Introduction_ShowHorus,
		CutsceneAnimation.Introduction_HorusHandSequence, CutsceneAnimation.Introduction_FadeOutHorus, CutsceneAnimation.Introduction_ShowEnterName,
		CutsceneAnimation.Introduction_ShowLeaderCharacter, CutsceneAnimation.Introduction_ShowLeaderCard, CutsceneAnimation.Introduction_ShowPlayerProfile };

	// Each screen's help markers (helpBoxItems): the I2 term of each, placed over the screen.
	static readonly Dictionary<string, string[]> HelpBoxes = new Dictionary<string, string[]>
	{
		{ "HomeScreenUIManager", new[] { "mHelpHome", "mTipBuyCards" } },
		{ "CollectionsScreenUIManager", new[] { "mHelpCollection" } },
		{ "DeckBuilderUIManager", new[] { "mHelpDeckBuilder", "mTipPutMoreCards" } },
		{ "EventScreenUIManager", new[] { "mHelpEvent" } },
		{ "PVPCreatureScreenUIManager", new[] { "mHelpPVPCreature", "mHelpPVPKey" } },
		{ "SellScreenUIManager", new[] { "mHelpSell" } },
		{ "StoreScreenUIManager", new[] { "mHelpStore" } },
	};

	// InputField events that the scene wires to a method of the field's owner: "Owner.field" -> method.
	static readonly Dictionary<string, string> EndEdit = new Dictionary<string, string>
	{
		{ "CustomizeProfileScreenUIManager.nameInputField", "PlayerNameEditEnd" },
	};

	public static void Register()
	{
		Runtime.RegisterLevel(0, "Boot", BuildBoot);
		Runtime.RegisterLevel(1, "MainGame", () => BuildMain(false));
		Runtime.RegisterLevel(2, "Tutorial", () => BuildMain(true));
	}

	static IEnumerable<Type> Derived(Type generic)
	{
		return Placeholders.GameAssembly.GetTypes().Where(t => !t.IsAbstract && t.BaseType != null && t.BaseType.IsGenericType
			&& t.BaseType.GetGenericTypeDefinition() == generic);
	}

	static IEnumerable<Type> Named(IEnumerable<string> names)
	{
		return names.Select(Placeholders.FindType).Where(t => t != null && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract);
	}

	// Level 0 holds StartupManager and the plugin singletons. The persistent managers come with the
	// first load of a main level (their Start needs its screens) and stay from then on.
	static void BuildBoot()
	{
		List<GameObject> made = Make(Named(Plugins));
		foreach (GameObject go in made) UnityEngine.Object.DontDestroyOnLoad(go);
		made.AddRange(Make(Named(new[] { "StartupManager" })));
		Activate(made);
	}

	static List<GameObject> Persistent()
	{
		if (UnityEngine.Object.FindObjectOfType<GameManager>() != null) return new List<GameObject>();
		List<GameObject> made = Make(Named(Boot).Concat(Derived(typeof(SingletonPersistent<>))).Distinct());
		foreach (GameObject go in made) UnityEngine.Object.DontDestroyOnLoad(go);
		return made;
	}

	static void BuildMain(bool tutorial)
	{
		List<GameObject> made = Persistent();
		GameObject canvas = new GameObject("Canvas");
		canvas.tag = "MainUI";
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<CanvasScaler>();
		canvas.AddComponent<GraphicRaycaster>();
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		GameObject particles = new GameObject("HomeScreenParticles");
		particles.tag = "3DHomeScreenParticles";
		particles.AddComponent<ParticleSystem>();
		IEnumerable<Type> types = Derived(typeof(Singleton<>)).Concat(Named(SceneExtras))
			.Where(t => tutorial || !TutorialOnly.Contains(t.Name));
		// UIManager first: other screens read it in their Awake.
		made.AddRange(Make(types.Concat(tutorial ? Named(TutorialOnly) : new Type[0]).Distinct().OrderBy(t => t != typeof(UIManager))));
		Activate(made);
	}

	/// <summary>Creates each component on its own inactive object and fills its inspector fields,
	/// so that Awake (at activation) sees a filled scene.</summary>
	static List<GameObject> Make(IEnumerable<Type> types)
	{
		List<GameObject> made = new List<GameObject>();
		foreach (Type t in types)
		{
			GameObject go = new GameObject(t.Name);
			go.SetActive(false);
			Component c = Placeholders.Add(go, t);
			Settings(c);
			if (t.Assembly == Placeholders.GameAssembly) Placeholders.Fill(c, go.transform, 0, false);
			Wire(c);
			made.Add(go);
		}
		return made;
	}

	static void Activate(List<GameObject> made)
	{
		foreach (GameObject go in made) go.SetActive(true);
	}

	/// <summary>The scene's settings that are not blank: GameManager's build and server settings,
	/// its names file and card art, the screens' help markers, and the intro cutscene.</summary>
	static void Settings(Component c)
	{
		GameManager gm = c as GameManager;
		if (gm != null)
		{
			gm.gameVersion = "1.0.0";
			gm.currentServer = ServerType.Staging;
			gm.useDevelopmentServer = true;
			gm.developmentServerIP = "127.0.0.1";
			gm.isBeta = false;
			gm.namesTextFile = Names();
			CardArt(gm);
		}
		string[] help;
		if (HelpBoxes.TryGetValue(c.GetType().Name, out help))
		{
			c.GetType().GetField("helpBoxItems").SetValue(c, help.Select(k => new HelpBoxItemComponents { objectToParentTo = c.gameObject, helpBoxTextKey = k }).ToArray());
		}
		CollectionsScreenUIManager collections = c as CollectionsScreenUIManager;
		if (collections != null)
		{
			// One page per family (Pigs also hold Muerto, Specials Yokai), each with its info tab
			// in the description scroll; each scroll pages with the snap on its own object.
			collections.familyOrder = new List<FamilyType> { FamilyType.Aristocrats, FamilyType.Roadies, FamilyType.DustBunnies, FamilyType.Pigs, FamilyType.Specials };
			collections.collectionsScrollRect = SnappedScroll(c, "collectionsScrollRect", out collections.collectionsScrollRectSnap);
			collections.descriptionsScrollRect = SnappedScroll(c, "descriptionsScrollRect", out collections.descriptionScrollRectSnap);
			collections.descriptionsScrollRect.content.gameObject.AddComponent<GridLayoutGroup>();
			foreach (FamilyType family in collections.familyOrder)
			{
				CollectionFamilyInfoTab tab = Placeholders.Child(family + "InfoTab", collections.descriptionsScrollRect.content).AddComponent<CollectionFamilyInfoTab>();
				tab.familyType = family;
				tab.cardCountText = Placeholders.Child(family + " cardCountText", tab.transform).AddComponent<Text>();
			}
		}
		GuidedDeckBuilderUIManager guide = c as GuidedDeckBuilderUIManager;
		if (guide != null)
		{
			// Two guide pages per step; the basics turn with Next, the other steps as cards are picked.
			guide.guideSteps = Enum.GetValues(typeof(GuidedDeckBuilderStep)).Cast<GuidedDeckBuilderStep>().Where(s => s != GuidedDeckBuilderStep.None)
				.Select(s => new GuideStep { deckBuilderStep = s, clickToProceed = s == GuidedDeckBuilderStep.Basic,
					pages = Enumerable.Range(1, 2).Select(i => Placeholders.Child(s + "Page" + i, c.transform)).ToArray() }).ToArray();
		}
		CutsceneManager cm = c as CutsceneManager;
		if (cm != null)
		{
			DialogueData[] dialogues = new DialogueData[Introduction.Length];
			for (int i = 0; i < dialogues.Length; i++)
			{
				dialogues[i] = new DialogueData { textDialogue = Runtime.NewPrefab("Dialogue" + (i + 1)), anim = Introduction[i] };
			}
			cm.cutscenes = new[] { new CutsceneData { cutsceneId = Cutscene.FTUE_Introduction, dialogues = dialogues } };
		}
	}

	/// <summary>The card art that the scene holds: one small sprite per card of the game's data
	/// (the server seed), named as GameManager matches them (fileName + "_140" and so on).</summary>
	static void CardArt(GameManager gm)
	{
		string seed = SeedText();
		if (seed == null) { Debug.LogWarning("host: the server seed is missing, so the scene holds no card art"); return; }
		JsonElement root = JsonDocument.Parse(seed).RootElement;
		Func<string, IEnumerable<string>> files = table => root.TryGetProperty(table, out JsonElement rows)
			? rows.EnumerateArray().Where(r => r.TryGetProperty("filename", out _)).Select(r => r.GetProperty("filename").GetString()) : new string[0];
		gm.smallCardImages = Sprites(files("Cards").Select(f => f + "_140"));
		gm.smallCollectionCardImages = Sprites(files("Cards").Select(f => f + "_Shadow_140"));
		gm.smallStackCardImages = Sprites(files("StackCards").Select(f => f + "_140"));
		gm.smallCreatureImages = Sprites(files("MetaCreatures").SelectMany(f => Enumerable.Range(1, 5).Select(l => f + "_140_" + l)));
		gm.creatureKeyImages = Sprites(files("MetaCreatures").Select(f => f + "_key"));
	}

	static ScrollRect SnappedScroll(Component owner, string name, out ScrollRectSnapToTargetJust snap)
	{
		GameObject go = Placeholders.Child(name, owner.transform);
		ScrollRect scroll = (ScrollRect)Placeholders.Add(go, typeof(ScrollRect));
		snap = go.AddComponent<ScrollRectSnapToTargetJust>();
		return scroll;
	}

	static Sprite[] Sprites(IEnumerable<string> names)
	{
		return names.Select(n => (Sprite)Placeholders.Asset(typeof(Sprite), n)).ToArray();
	}

	static string SeedText()
	{
		using (Stream stream = typeof(PlayerIOClient.PlayerIO).Assembly.GetManifestResourceStream("seed.json"))
		{
			return stream == null ? null : new StreamReader(stream).ReadToEnd();
		}
	}

	static TextAsset Names()
	{
		string path = Path.Combine(AppContext.BaseDirectory, "names.txt");
		TextAsset names = new TextAsset(File.ReadAllText(path));
		names.name = "names";
		return names;
	}

	/// <summary>Connects InputField end-of-edit events to the owner's method, as the scene does.</summary>
	static void Wire(Component c)
	{
		foreach (KeyValuePair<string, string> w in EndEdit)
		{
			string[] p = w.Key.Split('.');
			if (c.GetType().Name != p[0]) continue;
			InputField field = c.GetType().GetField(p[1]).GetValue(c) as InputField;
			System.Reflection.MethodInfo m = c.GetType().GetMethod(w.Value);
			Component owner = c;
			field.onEndEdit.AddListener(s => m.Invoke(owner, new object[] { s }));
		}
	}
}
