// Part of the stand-in for the Unity engine: the player loop (frames, lifecycle messages, coroutines,
// Invoke, destroys, level loads, Instantiate's copy) and its host-facing API (UnityEngine.StandIn.Runtime).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine.StandIn
{
	public static class Runtime
	{
		internal class InvokeEntry { public MonoBehaviour owner; public string method; public float at, repeat; public int frame; }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static readonly List<AsyncOperation> pendingAsync = new List<AsyncOperation>();
		static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
		static readonly Dictionary<int, KeyValuePair<string, Action>> levels = new Dictionary<int, KeyValuePair<string, Action>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
		static int pendingLevel = -1;
		static bool inStep, inEndOfFrame;
		static HashSet<KeyCode> keysPending = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		internal static float time, deltaTime, unscaledTime, levelLoadTime, timeScale = 1f;
		internal static int frameCount, loadedLevel = -1;
		internal static string loadedLevelName = "";
		internal static Application.LogCallback logCallback;
		internal static System.Random random = new System.Random();

		static string dataPath;
		public static string DataPath
		{
			get
			{
				if (dataPath == null)
				{
					var env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					dataPath = string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : env;
				}
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			set { dataPath = value; }
		}
		public static float FrameStep { get; set; } = 1f / 30f;
		public static bool QuitRequested { get; internal set; }
		public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		// The orders that the billing stand-in approved (order id to product id), until the server stand-in pays one.
		public static readonly Dictionary<string, string> ApprovedOrders = new Dictionary<string, string>();

		public static void RegisterLevel(int index, string name, Action build) { levels[index] = new KeyValuePair<string, Action>(name, build); }
		public static void LoadLevel(int index) { LoadLevelNow(index); }
		public static void PressKey(KeyCode key) { keysPending.Add(key); }
		public static void Seed(int seed) { random = new System.Random(seed); }
		public static GameObject NewPrefab(string name) { return new GameObject(name, true); }

		public static IEnumerable<GameObject> SceneObjects
		{
			get
			{
				var list = new List<GameObject>();
				foreach (var g in objects.ToArray())
					if (g.tr.parentT == null && !g.asset && !g.building && !g.destroyed) AddTree(g, list);
				return list;
			}
		}
		static void AddTree(GameObject g, List<GameObject> list)
		{
			list.Add(g);
			foreach (var c in g.tr.children) AddTree(c.go, list);
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var g in objects.ToArray())
				if (g.tr.parentT == null && !g.destroyed) AddLive(g, list);
			return list;
		}
		static void AddLive(GameObject g, List<MonoBehaviour> list)
		{
			if (!g.selfActive || g.asset || g.building) return;
			foreach (var c in g.comps) if (c is MonoBehaviour mb) list.Add(mb);
			foreach (var ch in g.tr.children) AddLive(ch.go, list);
		}

		public static void Step()
		{
			inStep = true;
			frameCount++;
			// Each frame advances time by the fixed FrameStep scaled by timeScale, not by the
			// measured frame time as in Unity. Time here does not depend on how long the host
			// takes per Step.
			deltaTime = FrameStep * timeScale;
			time += deltaTime;
			unscaledTime += FrameStep;
			keysDown = keysPending;
			keysPending = new HashSet<KeyCode>();
			try
			{
				RunStarts();
				var live = new List<KeyValuePair<MonoBehaviour, Action<MonoBehaviour>[]>>();
				foreach (var mb in LiveBehaviours())
				{
					var t = mb.GetType();
					if (!hooks.TryGetValue(t, out var hs)) hooks[t] = hs = hookNames.Select(n => Hook(t, n)).ToArray();
					if (hs[0] != null || hs[1] != null || hs[2] != null) live.Add(new KeyValuePair<MonoBehaviour, Action<MonoBehaviour>[]>(mb, hs));
				}
				// FixedUpdate runs exactly once per frame, just before Update. Unity runs it zero
				// or more times per frame on its own fixed timestep.
				RunHook(live, 0);
				RunHook(live, 1);
				RunInvokes();
				RunCoroutines(false);
				RunHook(live, 2);
				inEndOfFrame = true;
				RunCoroutines(true);
				// Timed destroys are applied here, after the end-of-frame coroutines have run.
				// Unity applies them before rendering, so before WaitForEndOfFrame resumes.
				foreach (var d in pendingDestroy.ToArray())
					if (d.Value <= time) { pendingDestroy.Remove(d); DestroyNow(d.Key); }
				foreach (var op in pendingAsync.ToArray())
				{
					if (frameCount <= op.frameRequested) continue;
					pendingAsync.Remove(op);
					LoadLevelNow(op.level);
					op.isDone = true;
				}
				if (pendingLevel >= 0) { int l = pendingLevel; pendingLevel = -1; LoadLevelNow(l); }
			}
			finally
			{
				keysDown.Clear();
				inEndOfFrame = false;
				inStep = false;
			}
		}

		public static void RunFor(float seconds)
		{
			float end = unscaledTime + seconds - FrameStep * 0.5f;
			do Step(); while (unscaledTime < end && !QuitRequested);
		}

		// Start for the components enabled since the last frame (and for those that they enable in their Start).
		static void RunStarts()
		{
			while (pendingStarts.Count > 0)
			{
				var list = pendingStarts.ToArray();
				pendingStarts.Clear();
				foreach (var mb in list)
				{
					if (mb.started || !mb.enabledFlag || mb.destroyed || !mb.go.Live) continue;
					mb.started = true;
					Call(mb, "Start");
				}
			}
		}

		static readonly string[] hookNames = { "FixedUpdate", "Update", "LateUpdate" };
		static readonly Dictionary<Type, Action<MonoBehaviour>[]> hooks = new Dictionary<Type, Action<MonoBehaviour>[]>();
		// FixedUpdate/Update/LateUpdate run every frame, so they are called through compiled delegates.
		static Action<MonoBehaviour> Hook(Type t, string name)
		{
			var m = FindMethod(t, name, 0);
			if (m == null) return null;
			// An Update, FixedUpdate or LateUpdate that returns a value is called through Call, so
			// one returning an IEnumerator starts a new coroutine every frame. Unity reports such
			// a method as a script error instead of running it.
			if (m.ReturnType != typeof(void)) return mb => Call(mb, name);
			var p = Expression.Parameter(typeof(MonoBehaviour));
			return Expression.Lambda<Action<MonoBehaviour>>(Expression.Call(Expression.Convert(p, m.DeclaringType), m), p).Compile();
		}
		static void RunHook(List<KeyValuePair<MonoBehaviour, Action<MonoBehaviour>[]>> live, int hook)
		{
			foreach (var kv in live)
			{
				var mb = kv.Key;
				if (kv.Value[hook] == null || !mb.started || !mb.enabledFlag || mb.destroyed || !mb.go.Live) continue;
				try { kv.Value[hook](mb); } catch (Exception ex) { Debug.LogException(ex); }
			}
		}

		public static void SetPaused(bool paused)
		{
			foreach (var mb in LiveBehaviours()) Call(mb, "OnApplicationPause", paused);
			foreach (var mb in LiveBehaviours()) Call(mb, "OnApplicationFocus", !paused);
		}

		public static void Quit()
		{
			foreach (var mb in LiveBehaviours()) Call(mb, "OnApplicationQuit");
		}

		public static void Reset()
		{
			foreach (var g in objects.ToArray()) { g.asset = false; g.persistent = false; }
			foreach (var g in SceneObjects.Where(g => g.tr.parentT == null).ToArray()) DestroyNow(g);
			foreach (var g in objects.ToArray()) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
			objects.Clear(); coroutines.Clear(); pendingStarts.Clear(); invokes.Clear(); pendingDestroy.Clear(); pendingAsync.Clear(); levels.Clear();
			pendingLevel = -1; loadedLevel = -1; loadedLevelName = "";
			time = deltaTime = unscaledTime = levelLoadTime = 0f; timeScale = 1f; frameCount = 0;
			keysPending.Clear(); keysDown.Clear();
			QuitRequested = false; Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			logCallback = null; Application.ClearLogHandlers();
			PlayerPrefs.Unload();
			Resources.cache.Clear();
			random = new System.Random();
		}

		// ---- lifecycle ----

		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (methodCache.TryGetValue(key, out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
			methodCache[key] = m;
			return m;
		}

		internal static void Call(MonoBehaviour mb, string name, params object[] args)
		{
			var m = FindMethod(mb.GetType(), name, args.Length);
			if (m != null) Run(mb, m, args);
		}

		static void Run(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				var r = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null);
				if (r is IEnumerator e && !mb.destroyed) StartCoroutine(mb, e);
			}
			catch (Exception ex) { Debug.LogException(ex); }
		}

		internal static void Awaken(MonoBehaviour mb)
		{
			if (!mb.go.Live || mb.destroyed) return;
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (mb.enabledFlag && !mb.enabledSent && !mb.destroyed && mb.go.Live)
			{
				mb.enabledSent = true;
				if (!mb.started) pendingStarts.Add(mb);
				Call(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (!mb.enabledSent) return;
			mb.enabledSent = false;
			Call(mb, "OnDisable");
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || mb.go == null || !mb.go.Live) return;
			if (mb.enabledFlag) Awaken(mb); else Disable(mb);
		}

		static void Subtree(GameObject g, List<GameObject> list)
		{
			list.Add(g);
			foreach (var c in g.tr.children.ToArray()) Subtree(c.go, list);
		}

		// Applies a change to a hierarchy (active flag, parent) and sends Awake/OnEnable or OnDisable to the objects whose live state changed.
		internal static void ChangeHierarchy(GameObject root, Action change)
		{
			var list = new List<GameObject>();
			Subtree(root, list);
			var was = list.Select(g => g.Live).ToArray();
			change();
			for (int i = 0; i < list.Count; i++)
			{
				var g = list[i];
				bool now = g.Live;
				if (now == was[i]) continue;
				foreach (var mb in g.comps.OfType<MonoBehaviour>().ToArray())
				{
					if (now) Awaken(mb);
					else
					{
						Disable(mb);
						StopCoroutines(c => ReferenceEquals(c.owner, mb));
					}
				}
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject g)
			{
				if (g.IsAsset) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
				var list = new List<GameObject>();
				Subtree(g, list);
				foreach (var x in list) if (x.Live) foreach (var mb in x.comps.OfType<MonoBehaviour>().ToArray()) Disable(mb);
				foreach (var x in list) foreach (var mb in x.comps.OfType<MonoBehaviour>().ToArray()) if (mb.awoken && !mb.destroyed) { mb.awoken = false; Call(mb, "OnDestroy"); }
				g.tr.parentT?.children.Remove(g.tr);
				g.tr.parentT = null;
				foreach (var x in list)
				{
					x.destroyed = true;
					foreach (var c in x.comps) c.destroyed = true;
				}
				objects.RemoveAll(x => x.destroyed);
				StopCoroutines(c => c.owner.destroyed);
				invokes.RemoveAll(i => i.owner.destroyed);
			}
			else if (o is Component c)
			{
				if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
				if (c.go != null && c.go.IsAsset) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
				if (c is MonoBehaviour mb)
				{
					if (mb.go.Live) Disable(mb);
					if (mb.awoken) { mb.awoken = false; Call(mb, "OnDestroy"); }
				}
				c.go?.comps.Remove(c);
				c.destroyed = true;
				StopCoroutines(x => ReferenceEquals(x.owner, c));
				invokes.RemoveAll(i => ReferenceEquals(i.owner, c));
			}
			else o.destroyed = true;
		}

		// Active scene objects (and their components) of a type, parents before children.
		internal static IEnumerable<Object> FindAll(Type type)
		{
			var stack = new Stack<GameObject>();
			for (int i = objects.Count - 1; i >= 0; i--)
			{
				var r = objects[i];
				if (r.tr.parentT == null && !r.asset && !r.building && !r.destroyed) stack.Push(r);
			}
			while (stack.Count > 0)
			{
				var g = stack.Pop();
				if (!g.selfActive || g.destroyed) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (var c in g.comps.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
				for (int i = g.tr.children.Count - 1; i >= 0; i--) stack.Push(g.tr.children[i].go);
			}
		}

		// ---- levels ----

		internal static void RequestLevel(int index) { pendingLevel = index; }
		internal static AsyncOperation RequestLevelAsync(int index)
		{
			var op = new AsyncOperation { level = index, frameRequested = frameCount };
			pendingAsync.Add(op);
			return op;
		}

		static void LoadLevelNow(int index)
		{
			if (!levels.TryGetValue(index, out var level)) { Debug.LogError("Level '" + index + "' couldn't be loaded because it has not been added to the build settings."); return; }
			foreach (var g in SceneObjects.Where(g => g.tr.parentT == null && !g.persistent).ToArray()) DestroyNow(g);
			loadedLevel = index;
			loadedLevelName = level.Key;
			levelLoadTime = time;
			try { level.Value(); } catch (Exception e) { Debug.LogException(e); }
			foreach (var mb in LiveBehaviours()) if (!mb.destroyed) Call(mb, "OnLevelWasLoaded", index);
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("Coroutine continue failure: routine is null"); return null; }
			if (owner.go == null || !owner.go.Live)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, root = routine };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(Predicate<Coroutine> match)
		{
			foreach (var c in coroutines) if (match(c)) c.done = true;
			coroutines.RemoveAll(c => c.done);
		}

		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.done = true; break; }
				if (co.done) break;
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { co.done = true; break; }
					continue;
				}
				object y = top.Current;
				co.resumeFrame = frameCount + 1;
				switch (y)
				{
					case WaitForSeconds w: co.waitKind = 1; co.until = time + w.seconds; return;
					case WaitForEndOfFrame _: co.waitKind = 2; co.resumeFrame = inStep && !inEndOfFrame ? frameCount : frameCount + 1; return;
					case Coroutine c: co.waitKind = 3; co.waitCo = c; return;
					case AsyncOperation a: co.waitKind = 4; co.waitOp = a; return;
					case IEnumerator e: co.stack.Push(e); continue;
					default: co.waitKind = 0; return;
				}
			}
			coroutines.Remove(co);
			// A coroutine that waits for this one goes on in the same frame.
			foreach (var w in coroutines.ToArray()) if (w.waitKind == 3 && ReferenceEquals(w.waitCo, co) && !w.done) { w.waitKind = 0; Advance(w); }
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) { coroutines.Remove(co); continue; }
				if (co.owner.destroyed) { co.done = true; coroutines.Remove(co); continue; }
				bool ready;
				if (endOfFrame) ready = co.waitKind == 2 && frameCount >= co.resumeFrame;
				else switch (co.waitKind)
					{
						case 0: ready = frameCount >= co.resumeFrame; break;
						case 1: ready = frameCount >= co.resumeFrame && time >= co.until; break;
						case 3: ready = co.waitCo.done; break;
						case 4: ready = co.waitOp.isDone; break;
						default: ready = false; break;
					}
				if (ready) Advance(co);
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float t, float repeat)
		{
			invokes.Add(new InvokeEntry { owner = owner, method = method, at = time + t, repeat = repeat, frame = inStep ? frameCount : frameCount - 1 });
		}

		static void RunInvokes()
		{
			foreach (var inv in invokes.OrderBy(i => i.at).ToArray())
			{
				if (!invokes.Contains(inv)) continue;
				if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
				if (time < inv.at || frameCount <= inv.frame) continue;
				if (inv.repeat > 0f) inv.at += inv.repeat; else invokes.Remove(inv);
				var m = FindMethod(inv.owner.GetType(), inv.method, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
				else Run(inv.owner, m, new object[0]);
			}
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot, bool worldStays)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				var copy = (Object)CopyPlain(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0, true);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = CloneTree(src, map);
			root.name = src.name + "(Clone)";
			foreach (var kv in map.ToArray())
				if (kv.Key is Component oc) CopyFields(oc, (Component)kv.Value, map);
			if (parent != null) root.tr.SetParent(parent, worldStays);
			if (pos.HasValue) root.tr.position = pos.Value;
			if (rot.HasValue) root.tr.rotation = rot.Value;
			ChangeHierarchy(root, () => root.building = false);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var g = new GameObject(src.name, false) { building = true, tag = src.tag, layer = src.layer, selfActive = src.selfActive };
			map[src] = g;
			map[src.tr] = g.tr;
			foreach (var c in src.comps)
			{
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.go = g;
				g.comps.Add(nc);
				map[c] = nc;
			}
			foreach (var ch in src.tr.children)
			{
				var cg = CloneTree(ch.go, map);
				cg.building = false;
				cg.tr.parentT = g.tr;
				g.tr.children.Add(cg.tr);
			}
			return g;
		}

		static readonly Assembly engine = typeof(Runtime).Assembly;

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (f.IsNotSerialized || f.IsInitOnly) continue;
					if (t.Assembly == engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
				}
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (var f in SerializedFields(from.GetType()))
				if (Serializable(f.FieldType)) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType || t.Assembly == typeof(object).Assembly) return false;
			return t.IsValueType && t.Assembly == engine || t.IsSerializable;
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			// A null field stays null in the copy. Unity's serializer gives an empty array or
			// list, or a new instance of a [Serializable] class, in its place.
			if (v == null) return null;
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (v is Array a)
			{
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return na;
			}
			if (v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var x in l) nl.Add(CopyValue(x, map, depth));
				return nl;
			}
			if (depth > 7) return t.IsValueType ? v : null;
			return CopyPlain(v, map, depth + 1, false);
		}

		// Memberwise copy of a [Serializable] class or struct (or of a plain asset for Instantiate of a non-GameObject Object).
		static object CopyPlain(object v, Dictionary<object, object> map, int depth, bool asset)
		{
			var t = v.GetType();
			if (t.IsValueType && (t.Assembly == engine || t.Assembly == typeof(object).Assembly)) return v;
			object copy = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
			foreach (var f in SerializedFields(t))
				if (asset || Serializable(f.FieldType)) f.SetValue(copy, asset ? f.GetValue(v) : CopyValue(f.GetValue(v), map, depth));
			return copy;
		}
	}
}
