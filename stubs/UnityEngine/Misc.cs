// Part of the stand-in for the Unity engine: assets (Sprite, Texture, Material, TextAsset, AudioClip), Resources,
// the built-in components (renderers, Camera, Canvas, Animator, ParticleSystem, AudioSource),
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
		public virtual int width { get; set; } = 1;
		public virtual int height { get; set; } = 1;
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D() { }
	}

	public sealed class Sprite : Object
	{
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// Only the texture's name is kept. The pivot is ignored and no texture is stored,
			// whereas a Unity Sprite keeps both its pivot and its texture.
			return new Sprite { rect = rect, name = texture != null ? texture.name : "" };
		}
		internal static Sprite Blank(string name) { return new Sprite { rect = new Rect(0f, 0f, 1f, 1f), name = name }; }
	}

	public class Material : Object
	{
		public Material() { }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		/// <summary>
		/// SetFloat stores nothing, and SetTexture keeps a value only for the _MainTex name. Unity
		/// keeps every shader property set this way.
		/// </summary>
		public void SetFloat(string name, float value) { }
		public void SetTexture(string name, Texture value) { if (name == "_MainTex") mainTexture = value; }
	}

	public class TextAsset : Object
	{
		public TextAsset() : this("") { }
		public TextAsset(string text) { this.text = text ?? ""; }
		public string text { get; private set; }
		public override string ToString() { return text; }
	}

	public sealed class AudioClip : Object { }

	public sealed class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		// A blank placeholder named after the path's last part; the same object for the same path and type.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			// Unity gives null for a path with no asset. Here every path yields an object, reused
			// for the same type and path until it is destroyed or unloaded.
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
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var kv in cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).ToArray()) cache.Remove(kv.Key);
		}
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; } = new Material();
	}
	public class MeshRenderer : Renderer { }
	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	public sealed class Camera : Behaviour
	{
		/// <summary>
		/// The aspect is taken once from the screen size when the camera is created. A Unity camera
		/// follows its viewport's aspect until one is assigned.
		/// </summary>
		public float aspect { get; set; } = Screen.width / (float)Screen.height;
		public static Camera main
		{
			get { return Runtime.SceneObjects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
		}
	}

	public sealed class Canvas : Behaviour { }

	public sealed class CanvasRenderer : Component
	{
		public void SetAlpha(float alpha) { }
	}

	public class Animator : Behaviour
	{
		public void Play(string stateName) { }
	}

	public class ParticleSystem : Component
	{
		public void Play(bool withChildren) { }
		public void Stop(bool withChildren) { }
	}

	public sealed class AudioSource : Behaviour
	{
		public void Play() { }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	// Inspector attributes
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	// Social: a sign-in stand-in whose local user never signs in.
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public void Authenticate(Action<bool> callback)
			{
				Debug.Log("Social: Authenticate requested (sign-in stand-in: not signed in)");
				callback?.Invoke(false);
			}
		}
		static readonly LocalUser user = new LocalUser();
		static readonly Dictionary<string, double> progress = new Dictionary<string, double>();
		public static ILocalUser localUser { get { return user; } }
		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			Debug.Log("Social: LoadAchievements");
			// This gives one empty achievement per id reported so far, with neither id nor
			// progress, both of which Unity's achievements carry.
			callback?.Invoke(progress.Select(kv => (IAchievement)new Achievement()).ToArray());
		}
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("Social: ReportProgress " + achievementID + " " + progress);
			Social.progress[achievementID] = progress;
			callback?.Invoke(true);
		}
		class Achievement : IAchievement { }
	}

	// Android Java bridge: the calls are logged and answer default values (no Java here).
	public class AndroidJavaObject
	{
		protected readonly string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		public void CallStatic(string methodName, params object[] args) { Debug.Log("AndroidJavaClass " + className + "." + methodName + " (no Java runtime)"); }
		public FieldType GetStatic<FieldType>(string fieldName) { Debug.Log("AndroidJavaClass " + className + "." + fieldName + " (no Java runtime)"); return default(FieldType); }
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
	}
	public interface IAchievement { }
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
		/// <summary>
		/// This always returns true and stores nothing. Unity returns false for a name that is not
		/// an exposed mixer parameter.
		/// </summary>
		public bool SetFloat(string name, float value) { return true; }
	}
	public class AudioMixerSnapshot : Object
	{
		public void TransitionTo(float timeToReach) { }
	}
}
