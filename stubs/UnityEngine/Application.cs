// Part of the engine stand-in: Application, Time, Debug, Input, Screen, SystemInfo and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static string s_Level = "";
		static readonly List<string> s_Levels = new List<string>();
		static LogCallback s_LogCallback;

		public static string loadedLevelName { get { return s_Level; } }
		/// <summary>
		/// This is the position in the order that level names were first loaded here, not the
		/// build-settings index Unity gives; before any load it is -1.
		/// </summary>
		public static int loadedLevel { get { return s_Levels.IndexOf(s_Level); } }
		internal static void SetLevel(string name) { if (!s_Levels.Contains(name)) s_Levels.Add(name); s_Level = name; }
		public static void LoadLevel(string name) { Engine.RequestLoad(name); }
		public static AsyncOperation LoadLevelAsync(string name) { AsyncOperation op = Engine.RequestLoad(name); op.m_Frames = 30; return op; }

		public static string persistentDataPath
		{
			get
			{
				// Unlike Unity's per-platform folder, this is GAME_DATA_DIR or a data folder under
				// the working directory, and it is created on each read.
				string dir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		public static bool isPlaying { get { return EngineHost.IsPlaying; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = -1;
		public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }
		internal static void Log(string condition, string stackTrace, LogType type) { s_LogCallback?.Invoke(condition, stackTrace, type); }
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
		public static void Quit()
		{
			Engine.SendAll("OnApplicationQuit", null);
			EngineHost.HasQuit = true;
		}
	}

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
	/// <summary>
	/// These run from 0 to 3 in this order, unlike Unity, where Assert sits between Error and
	/// Warning and Log is 3.
	/// </summary>
	public enum LogType { Error, Warning, Log, Exception }

	public static class Time
	{
		/// <summary>
		/// Every frame advances exactly one sixtieth of a second, scaled by timeScale for time,
		/// whatever real time passed, whereas Unity measures each real frame.
		/// </summary>
		const float Step = 1f / 60f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		internal static void NextFrame()
		{
			frameCount++;
			unscaledDeltaTime = Step;
			unscaledTime += Step;
			deltaTime = Step * timeScale;
			time += deltaTime;
		}
		internal static void Reset() { time = deltaTime = unscaledDeltaTime = unscaledTime = 0; frameCount = 0; timeScale = 1; }
	}

	public static class Debug
	{
		static void Write(string prefix, object message, LogType type, string stack)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(prefix + text);
			Application.Log(text, stack, type);
		}
		public static void Log(object message) { Write("", message, LogType.Log, ""); }
		public static void LogWarning(object message) { Write("Warning: ", message, LogType.Warning, ""); }
		public static void LogError(object message) { Write("Error: ", message, LogType.Error, ""); }
		public static void LogException(Exception exception)
		{
			string at = exception.StackTrace?.Split('\n').FirstOrDefault()?.Trim() ?? "";
			Write("Error: ", exception.GetType().Name + ": " + exception.Message + " " + at, LogType.Exception, exception.StackTrace ?? "");
		}
	}

	public enum KeyCode
	{
		Return = 13, Escape = 27, Space = 32
	}

	public static class Input
	{
		internal static HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		internal static void NextFrame() { s_Down = s_Pending; s_Pending = new HashSet<KeyCode>(); }
		internal static void Reset() { s_Pending.Clear(); s_Down.Clear(); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
	}

	public static class Screen
	{
		public static int width { get { return 800; } }
		public static int height { get { return 480; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "device_id");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
		public static string operatingSystem { get { return "Linux"; } }
		public static string deviceModel { get { return "Stand-in"; } }
		public static int systemMemorySize { get { return 2048; } }
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, string[]> s_Values;
		static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, string[]> Values
		{
			get
			{
				if (s_Values == null)
					s_Values = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string[]>();
				return s_Values;
			}
		}
		/// <summary>
		/// Each change writes the file at once, where Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		static void Set(string key, string type, string value) { Values[key] = new[] { type, value }; Save(); }
		static string Get(string key, string type) { return Values.TryGetValue(key, out string[] v) && v[0] == type ? v[1] : null; }
		public static void SetInt(string key, int value) { Set(key, "i", value.ToString()); }
		public static void SetFloat(string key, float value) { Set(key, "f", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s", value); }
		public static int GetInt(string key, int defaultValue = 0) { string v = Get(key, "i"); return v == null ? defaultValue : int.Parse(v); }
		public static float GetFloat(string key, float defaultValue = 0) { string v = Get(key, "f"); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, "s") ?? defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() { System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values)); }
	}
}
