// Part of the stand-in for the Unity engine: assets (Sprite, Texture, Material, TextAsset, AudioClip), Resources,
// the built-in components that keep state (renderers, Camera, Canvas, Animator, ParticleSystem, AudioSource),
// Audio mixers, Social, crash reporting, Android Java bridge and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Texture : Object
	{
		int m_Width = 1, m_Height = 1;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D() { }
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
		public void Apply() { }
	}

	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }
		public Vector2 pivot { get { return m_Pivot; } }
		public Rect textureRect { get { return m_Rect; } }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, name = texture != null ? texture.name : "" };
		}
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
		internal static Sprite Blank(string name) { return new Sprite { m_Texture = new Texture2D { name = name }, m_Rect = new Rect(0f, 0f, 1f, 1f), m_Pivot = new Vector2(0.5f, 0.5f), name = name }; }
	}

	public class Material : Object
	{
		Color m_Color = Color.white;
		Texture m_MainTexture;
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		public Material() { }
		public Material(Material source) { name = source.name; m_Color = source.m_Color; m_MainTexture = source.m_MainTexture; m_Floats = new(source.m_Floats); m_Textures = new(source.m_Textures); m_Colors = new(source.m_Colors); }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public Texture mainTexture { get { return m_MainTexture; } set { m_MainTexture = value; } }
		public void SetFloat(string name, float value) { m_Floats[name] = value; }
		public float GetFloat(string name) { return m_Floats.TryGetValue(name, out var v) ? v : 0f; }
		public void SetTexture(string name, Texture value) { if (name == "_MainTex") m_MainTexture = value; else m_Textures[name] = value; }
		public Texture GetTexture(string name) { return name == "_MainTex" ? m_MainTexture : m_Textures.TryGetValue(name, out var v) ? v : null; }
		public void SetColor(string name, Color value) { if (name == "_Color") m_Color = value; else m_Colors[name] = value; }
		public Color GetColor(string name) { return name == "_Color" ? m_Color : m_Colors.TryGetValue(name, out var v) ? v : default(Color); }
		public bool HasProperty(string name) { return true; }
	}

	public class TextAsset : Object
	{
		string m_Text;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Text = text ?? ""; }
		public string text { get { return m_Text; } }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(m_Text); } }
		public override string ToString() { return m_Text; }
	}

	public sealed class AudioClip : Object
	{
		public float length { get { return 1f; } }
	}

	public sealed class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		// A blank placeholder named after the path's last part; the same object for the same path and type.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			if (cache.TryGetValue(key, out var o) && o) return o;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			Type t = systemTypeInstance;
			// Untyped, the path's main asset is taken to be an image (a Texture2D), the kind that the game loads so.
			if (t == typeof(GameObject)) o = Runtime.NewPrefab(name);
			else if (typeof(Component).IsAssignableFrom(t)) o = Runtime.NewPrefab(name).AddComponent(t);
			else if (t == typeof(Sprite)) o = Sprite.Blank(name);
			else if (t == typeof(Object) || t == typeof(Texture) || t == typeof(Texture2D)) o = new Texture2D { name = name };
			else o = (Object)Activator.CreateInstance(t, true);
			o.name = name;
			cache[key] = o;
			return o;
		}
		public static T[] LoadAll<T>(string path) where T : Object { return new[] { Load<T>(path) }; }
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var kv in cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).ToArray()) cache.Remove(kv.Key);
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
	}

	public class Renderer : Component
	{
		Material m_Material = new Material();
		bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material material { get { return m_Material; } set { m_Material = value; } }
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
		public int sortingOrder { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public sealed class SpriteRenderer : Renderer
	{
		Sprite m_Sprite;
		Color m_Color = Color.white;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}
	public sealed class TextMesh : Component
	{
		string m_Text = "";
		Color m_Color = Color.white;
		public string text { get { return m_Text; } set { m_Text = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public sealed class Camera : Behaviour
	{
		float m_Aspect = Screen.width / (float)Screen.height;
		public float aspect { get { return m_Aspect; } set { m_Aspect = value; } }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public static Camera main
		{
			get { return Runtime.SceneObjects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
		}
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
	}

	public sealed class CanvasRenderer : Component
	{
		float m_Alpha = 1f;
		public void SetAlpha(float alpha) { m_Alpha = alpha; }
		public float GetAlpha() { return m_Alpha; }
	}

	public class Animator : Behaviour
	{
		string m_State = "";
		Dictionary<string, object> m_Params = new Dictionary<string, object>();
		public string currentState { get { return m_State; } }
		public float speed { get; set; } = 1f;
		public void Play(string stateName) { m_State = stateName; }
		public void Play(string stateName, int layer) { m_State = stateName; }
		public void Play(string stateName, int layer, float normalizedTime) { m_State = stateName; }
		public void SetTrigger(string name) { m_Params[name] = true; }
		public void ResetTrigger(string name) { m_Params.Remove(name); }
		public void SetBool(string name, bool value) { m_Params[name] = value; }
		public bool GetBool(string name) { return m_Params.TryGetValue(name, out var v) && v is bool b && b; }
		public void SetInteger(string name, int value) { m_Params[name] = value; }
		public void SetFloat(string name, float value) { m_Params[name] = value; }
	}

	public class ParticleSystem : Component
	{
		bool m_Playing;
		public bool isPlaying { get { return m_Playing; } }
		public bool isStopped { get { return !m_Playing; } }
		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			m_Playing = true;
			if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) p.m_Playing = true;
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			m_Playing = false;
			if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) p.m_Playing = false;
		}
		public void Pause() { m_Playing = false; }
		public void Clear() { }
	}

	public sealed class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		float m_Volume = 1f, m_Pitch = 1f;
		bool m_Mute, m_Loop, m_Playing;
		[NonSerialized] AudioClip m_LastOneShot;
		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying { get { return m_Playing && m_Clip != null; } }
		public AudioClip lastOneShot { get { return m_LastOneShot; } }
		public float time { get; set; }
		public void Play() { m_Playing = true; time = 0f; }
		public void Play(ulong delay) { Play(); }
		public void Stop() { m_Playing = false; }
		public void Pause() { m_Playing = false; }
		public void UnPause() { m_Playing = true; }
		public void PlayOneShot(AudioClip clip) { m_LastOneShot = clip; }
		public void PlayOneShot(AudioClip clip, float volumeScale) { m_LastOneShot = clip; }
	}

	public sealed class Gradient { }

	// Inspector attributes
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : PropertyAttribute { public readonly float height; public SpaceAttribute() { height = 8f; } public SpaceAttribute(float height) { this.height = height; } }
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

	// Social: a sign-in stand-in whose local user never signs in.
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }
			public string userName { get { return ""; } }
			public string id { get { return "0"; } }
			public bool underage { get { return false; } }
			public void Authenticate(Action<bool> callback)
			{
				Debug.Log("Social: Authenticate requested (sign-in stand-in: not signed in)");
				authenticated = false;
				callback?.Invoke(false);
			}
		}
		static readonly LocalUser user = new LocalUser();
		static readonly Dictionary<string, double> progress = new Dictionary<string, double>();
		public static ILocalUser localUser { get { return user; } }
		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			Debug.Log("Social: LoadAchievements");
			callback?.Invoke(progress.Select(kv => (IAchievement)new Achievement(kv.Key, kv.Value)).ToArray());
		}
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("Social: ReportProgress " + achievementID + " " + progress);
			Social.progress[achievementID] = progress;
			callback?.Invoke(true);
		}
		public static void ShowAchievementsUI() { Debug.Log("Social: ShowAchievementsUI"); }
		class Achievement : IAchievement
		{
			public Achievement(string id, double p) { this.id = id; percentCompleted = p; }
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
			public bool hidden { get { return false; } }
			public DateTime lastReportedDate { get { return DateTime.Now; } }
			public void ReportProgress(Action<bool> callback) { Social.ReportProgress(id, percentCompleted, callback); }
		}
	}

	// Android Java bridge: the calls are logged and answer default values (no Java here).
	public class AndroidJavaObject : IDisposable
	{
		protected readonly string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		public void Call(string methodName, params object[] args) { Debug.Log("AndroidJavaObject " + className + "." + methodName + " (no Java runtime)"); }
		public T Call<T>(string methodName, params object[] args) { Call(methodName, args); return default(T); }
		public void CallStatic(string methodName, params object[] args) { Debug.Log("AndroidJavaClass " + className + "." + methodName + " (no Java runtime)"); }
		public T CallStatic<T>(string methodName, params object[] args) { CallStatic(methodName, args); return default(T); }
		public FieldType GetStatic<FieldType>(string fieldName) { Debug.Log("AndroidJavaClass " + className + "." + fieldName + " (no Java runtime)"); return default(FieldType); }
		public FieldType Get<FieldType>(string fieldName) { return GetStatic<FieldType>(fieldName); }
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
		string userName { get; }
		string id { get; }
		bool underage { get; }
	}
	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		bool hidden { get; }
		DateTime lastReportedDate { get; }
	}
}

namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static void Init(string appID, string appVersion = "", string userID = "")
		{
			Debug.Log("CrashReporting.Init " + appID + " " + appVersion + " (crash reporting stand-in: nothing is sent)");
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public AudioMixerSnapshot currentSnapshot { get; internal set; }
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
		public bool ClearFloat(string name) { return values.Remove(name); }
		public AudioMixerSnapshot FindSnapshot(string name) { return new AudioMixerSnapshot { name = name, audioMixer = this }; }
	}
	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer { get; internal set; }
		public static AudioMixerSnapshot lastTransitioned { get; private set; }
		public void TransitionTo(float timeToReach)
		{
			lastTransitioned = this;
			if (audioMixer != null) audioMixer.currentSnapshot = this;
		}
	}
	public class AudioMixerGroup : Object { }
}
