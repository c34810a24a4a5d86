// Part of the stand-in for the Unity engine: Time, Application, Debug, PlayerPrefs, Input, Screen,
// SystemInfo and their enums (simulated time, in-memory prefs kept in a JSON file, console logging).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Time
	{
		public static float deltaTime { get { return Runtime.deltaTime; } }
		public static float time { get { return Runtime.time; } }
		public static float timeSinceLevelLoad { get { return Runtime.time - Runtime.levelLoadTime; } }
		public static float realtimeSinceStartup { get { return Runtime.unscaledTime; } }
		public static int frameCount { get { return Runtime.frameCount; } }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void ClearLogHandlers() { logMessageReceived = null; }
		[ThreadStatic] static bool inCallback;

		public static void RegisterLogCallback(LogCallback handler) { Runtime.logCallback = handler; }
		internal static void Dispatch(string condition, string stackTrace, LogType type)
		{
			if (inCallback) return;
			inCallback = true;
			try
			{
				Runtime.logCallback?.Invoke(condition, stackTrace, type);
				logMessageReceived?.Invoke(condition, stackTrace, type);
			}
			catch (Exception e) { Console.Out.WriteLine(e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace); }
			finally { inCallback = false; }
		}

		public static void LoadLevel(int index) { Runtime.RequestLevel(index); }
		public static AsyncOperation LoadLevelAsync(int index) { return Runtime.RequestLevelAsync(index); }
		public static int loadedLevel { get { return Runtime.loadedLevel; } }
		public static string loadedLevelName { get { return Runtime.loadedLevelName; } }
		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
		public static void Quit() { Runtime.QuitRequested = true; }
		public static NetworkReachability internetReachability { get { return Runtime.Reachability; } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Always English, unlike Unity, which reports the device's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static string persistentDataPath { get { return Runtime.DataPath; } }
		public static int targetFrameRate { get; set; } = -1;
	}

	public sealed class Debug
	{
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
		static void Write(string line, string condition, LogType type)
		{
			Console.Out.WriteLine(line);
			Application.Dispatch(condition, "", type);
		}
		public static void Log(object message) { var s = Text(message); Write(s, s, LogType.Log); }
		public static void LogWarning(object message) { var s = Text(message); Write("Warning: " + s, s, LogType.Warning); }
		public static void LogError(object message) { var s = Text(message); Write("Error: " + s, s, LogType.Error); }
		public static void LogException(Exception exception)
		{
			string condition = exception.GetType().FullName + ": " + exception.Message;
			// The engine's own reflection frames are left out, as Unity's traces show only the scripts' frames.
			string trace = string.Join("\n", (exception.StackTrace ?? "").Split('\n')
				.Where(l => !l.Contains(" System.Reflection.") && !l.Contains("UnityEngine.StandIn.Runtime.Run(")).Select(l => l.TrimEnd('\r')));
			Console.Out.WriteLine(condition + "\n" + trace);
			Application.Dispatch(condition, trace, LogType.Exception);
		}
	}

	public sealed class PlayerPrefs
	{
		class Store { public Dictionary<string, int> ints { get; set; } = new(); public Dictionary<string, float> floats { get; set; } = new(); public Dictionary<string, string> strings { get; set; } = new(); }
		static Store store;
		static string FilePath { get { return Path.Combine(Runtime.DataPath, "PlayerPrefs.json"); } }
		internal static void Unload() { store = null; }
		static Store S
		{
			get
			{
				if (store == null)
				{
					try { store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; }
					catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
					store = store ?? new Store();
				}
				return store;
			}
		}
		static void Remove(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(S, new JsonSerializerOptions { WriteIndented = true })); }
		public static int GetInt(string key, int defaultValue = 0) { return S.ints.TryGetValue(key, out var v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return S.strings.TryGetValue(key, out var v) ? v : defaultValue; }
		/// <summary>
		/// Each set writes the file at once, unlike Unity, which writes prefs only on Save or on
		/// quit.
		/// </summary>
		public static void SetInt(string key, int value) { Remove(key); S.ints[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); S.strings[key] = value ?? ""; Save(); }
		public static bool HasKey(string key) { return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Remove(key); Save(); }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}

	public sealed class Gyroscope
	{
		public bool enabled { get; set; }
	}

	public sealed class Input
	{
		static readonly Gyroscope gyroscope = new Gyroscope();
		public static bool GetKeyDown(KeyCode key) { return Runtime.keysDown.Contains(key); }
		/// <summary>
		/// Always false, unlike Unity, which reports the real mouse or touch state.
		/// </summary>
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static Gyroscope gyro { get { return gyroscope; } }
	}

	public sealed class Screen
	{
		/// <summary>
		/// A fixed 1080 by 1920 here, unlike Unity, which reports the device's screen.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static string deviceName { get { return "stand-in"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return "Android OS 6.0 / API-23 (stand-in)"; } }
		// A stable id kept in the data folder.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Runtime.DataPath, "device-id.txt");
				if (File.Exists(path)) { var id = File.ReadAllText(path).Trim(); if (id.Length > 0) return id; }
				string nid = Guid.NewGuid().ToString("N");
				File.WriteAllText(path, nid);
				return nid;
			}
		}
	}
}
