// Part of the stand-in for the Unity engine: Object, Component, Behaviour, MonoBehaviour, GameObject,
// Transform and RectTransform (objects, hierarchy, components, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		[NonSerialized] internal int id = ++nextId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }
		public override int GetHashCode() { return id; }
		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && destroyed); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Runtime.pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject ?? (target as Component)?.gameObject;
			if (IsNull(g)) return;
			if (g.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			g.persistent = true;
		}

		public static Object Instantiate(Object original) { return Runtime.Clone(original, null, null, null, false); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Runtime.Clone(original, null, position, rotation, false); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		public static T[] FindObjectsOfType<T>() where T : Object { return Runtime.FindAll(typeof(T)).Cast<T>().ToArray(); }
		public static Object FindObjectOfType(Type type) { return Runtime.FindAll(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)Runtime.FindAll(typeof(T)).FirstOrDefault(); }
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go?.transform; } }
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;
		public bool enabled
		{
			get { return enabledFlag; }
			set { if (enabledFlag == value) return; enabledFlag = value; Runtime.EnabledChanged(this); }
		}
		public bool isActiveAndEnabled { get { return enabledFlag && go != null && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, enabledSent;

		public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var m = Runtime.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Runtime.FindMethod(GetType(), methodName, 1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Runtime.StartCoroutine(this, routine);
		}
		public void StopCoroutine(IEnumerator routine) { Runtime.StopCoroutines(c => c.owner == this && ReferenceEquals(c.root, routine)); }
		public void StopCoroutine(Coroutine routine) { Runtime.StopCoroutines(c => c.owner == this && ReferenceEquals(c, routine)); }

		public void Invoke(string methodName, float time) { Runtime.AddInvoke(this, methodName, time, -1f); }
		public void CancelInvoke() { Runtime.invokes.RemoveAll(i => ReferenceEquals(i.owner, this)); }
		public void CancelInvoke(string methodName) { Runtime.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == methodName); }
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> comps = new List<Component>();
		[NonSerialized] internal RectTransform tr;
		[NonSerialized] internal bool selfActive = true, asset, persistent, building;
		/// <summary>
		/// Any string is accepted here. Unity throws when the tag is not defined in the project's
		/// tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// There is no range check here. Unity rejects a layer outside 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool isAsset)
		{
			this.name = name;
			asset = isAsset;
			// Every object gets a RectTransform, so an is-check or cast to RectTransform succeeds
			// on any GameObject here. In Unity, only UI objects carry one.
			tr = new RectTransform { go = this };
			comps.Add(tr);
			Runtime.objects.Add(this);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy { get { for (Transform t = tr; t != null; t = t.parentT) if (!t.go.selfActive) return false; return !destroyed; } }
		// Live: in the scene (not an asset, not being built by Instantiate) and active in the hierarchy.
		internal bool Live
		{
			get
			{
				if (destroyed) return false;
				for (Transform t = tr; t != null; t = t.parentT) { var g = t.go; if (!g.selfActive || g.asset || g.building) return false; }
				return true;
			}
		}
		internal bool IsAsset { get { for (Transform t = tr; t != null; t = t.parentT) if (t.go.asset) return true; return false; } }

		public void SetActive(bool value)
		{
			if (selfActive == value) return;
			Runtime.ChangeHierarchy(this, () => selfActive = value);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return tr;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			comps.Add(c);
			if (c is MonoBehaviour mb && Live) Runtime.Awaken(mb);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in comps) if (c is T t) return t;
			return default(T);
		}
		public Component GetComponent(Type type)
		{
			foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() { return comps.OfType<T>().ToArray(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !g.selfActive) return;
			foreach (var c in g.comps) if (c is T t) list.Add(t);
			foreach (var ch in g.tr.children) Collect(ch.go, includeInactive, list);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				bool rootOnly = name.StartsWith("/");
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (var g in Runtime.SceneObjects)
				{
					if (!g.activeInHierarchy || g.name != parts[0] || (rootOnly && g.tr.parentT != null)) continue;
					var t = g.tr.Find(parts[1]);
					if (t != null && t.go.activeInHierarchy) return t.go;
				}
				return null;
			}
			return Runtime.SceneObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindGameObjectWithTag(string tag) { return Runtime.SceneObjects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Runtime.SceneObjects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }
	}

	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 lp;
		internal Quaternion lr = Quaternion.identity;
		internal Vector3 ls = Vector3.one;

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 position
		{
			get { return parentT == null ? lp : parentT.TransformPoint(lp); }
			set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentT == null ? lr : parentT.rotation * lr; }
			set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }

		static float SafeDiv(float a, float b) { return b == 0f ? 0f : a / b; }
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(SafeDiv(v.x, s.x), SafeDiv(v.y, s.y), SafeDiv(v.z, s.z));
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == null) p = null;
			if (ReferenceEquals(p, parentT)) return;
			for (var t = p; t != null; t = t.parentT) if (ReferenceEquals(t, this)) { Debug.LogError("Can't parent a Transform to itself or its child."); return; }
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			Runtime.ChangeHierarchy(go, () =>
			{
				parentT?.children.Remove(this);
				parentT = p;
				p?.children.Add(this);
				if (worldPositionStays)
				{
					position = wp;
					rotation = wr;
					var ps = p == null ? Vector3.one : p.lossyScale;
					ls = new Vector3(SafeDiv(ws.x, ps.x), SafeDiv(ws.y, ps.y), SafeDiv(ws.z, ps.z));
				}
			});
		}
		public int childCount { get { return children.Count; } }
		/// <summary>
		/// An out-of-range index throws the list's ArgumentOutOfRangeException, where Unity throws
		/// a UnityException.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (var part in name.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.go.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place here. In Unity, this call also reorders the scene's
			// root objects.
			if (parentT == null) return;
			var list = parentT.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	public sealed class RectTransform : Transform
	{
		internal Vector2 anchorMinV = new Vector2(0.5f, 0.5f), anchorMaxV = new Vector2(0.5f, 0.5f), pivotV = new Vector2(0.5f, 0.5f), sizeDeltaV = new Vector2(100f, 100f);

		Vector2 ParentSize { get { return parentT is RectTransform p ? p.rect.size : Vector2.zero; } }
		// The anchor reference point in the parent's local space (Unity's rule: parent rect min + parent size * anchors lerped by pivot).
		Vector2 AnchorRef
		{
			get
			{
				if (!(parentT is RectTransform p)) return Vector2.zero;
				Rect pr = p.rect;
				var a = new Vector2(Mathf.Lerp(anchorMinV.x, anchorMaxV.x, pivotV.x), Mathf.Lerp(anchorMinV.y, anchorMaxV.y, pivotV.y));
				return pr.min + Vector2.Scale(pr.size, a);
			}
		}
		public Rect rect
		{
			get
			{
				Vector2 size = sizeDeltaV + Vector2.Scale(ParentSize, anchorMaxV - anchorMinV);
				return new Rect(-pivotV.x * size.x, -pivotV.y * size.y, size.x, size.y);
			}
		}
		public Vector2 anchoredPosition
		{
			get { return (Vector2)lp - AnchorRef; }
			set { var r = AnchorRef; lp = new Vector3(value.x + r.x, value.y + r.y, lp.z); }
		}
		public Vector2 sizeDelta { get { return sizeDeltaV; } set { var a = anchoredPosition; sizeDeltaV = value; anchoredPosition = a; } }
		public Vector2 pivot { get { return pivotV; } set { var a = anchoredPosition; pivotV = value; anchoredPosition = a; } }
		public Vector2 anchorMin { get { return anchorMinV; } set { var a = anchoredPosition; anchorMinV = value; anchoredPosition = a; } }
		public Vector2 anchorMax { get { return anchorMaxV; } set { var a = anchoredPosition; anchorMaxV = value; anchoredPosition = a; } }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int waitKind; // 0 next frame, 1 seconds, 2 end of frame, 3 coroutine, 4 async operation
		internal int resumeFrame;
		internal float until;
		internal Coroutine waitCo;
		internal AsyncOperation waitOp;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal int level, frameRequested;
		public bool isDone { get; internal set; }
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Neither Awake nor OnEnable runs on the new instance, though Unity sends both when it
		/// creates a ScriptableObject.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
	}
}
