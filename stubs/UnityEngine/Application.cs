// Stand-in for the Unity engine (UnityEngine): Application, Time, Screen, SystemInfo, PlayerPrefs, Debug and their enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { English = 10 }

	public static class Application
	{
		static string s_dataPath, s_persistentDataPath;
		internal static void Reset() { s_dataPath = null; s_persistentDataPath = null; }

		// The device's data path (EngineHost.DeviceDataPath), else the Assets folder; Resources are read from Assets either way.
		public static string dataPath => EngineHost.DeviceDataPath ?? assetsPath;

		// <repo>/Assets: from GAME_ASSETS_DIR, else the first folder up from the program holding Assets/Resources.
		internal static string assetsPath
		{
			get
			{
				if (s_dataPath != null) return s_dataPath;
				string env = Environment.GetEnvironmentVariable("GAME_ASSETS_DIR");
				if (!string.IsNullOrEmpty(env)) return s_dataPath = Path.GetFullPath(env).TrimEnd('/');
				foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
						if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources"))) return s_dataPath = Path.Combine(d.FullName, "Assets");
				return s_dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
			}
		}
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath != null) return s_persistentDataPath;
				string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				string p = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
				Directory.CreateDirectory(p);
				return s_persistentDataPath = Path.GetFullPath(p).TrimEnd('/');
			}
		}
		/// <summary>
		/// Fixed to LinuxPlayer and English whatever the machine, while Unity reports the platform
		/// it runs on and the system's language.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static NetworkReachability internetReachability => EngineHost.DeviceReachability;
		/// <summary>
		/// Both are only stored here; Unity applies targetFrameRate to frame pacing and
		/// runInBackground to running while the player is unfocused.
		/// </summary>
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		// No browser or mailer here: the URL is printed ("url: ...").
		public static void OpenURL(string url) => Console.Out.WriteLine("url: " + url);
		public static void Quit() => EngineHost.Quit = true;
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) => EngineHost.LoadSceneAsync(levelName, LoadSceneMode.Additive);
	}

	public static class Time
	{
		static float s_time, s_delta, s_unscaledTime, s_unscaledDelta, s_timeScale = 1f;
		static int s_frame;
		internal static void Reset() { s_time = s_delta = s_unscaledTime = s_unscaledDelta = 0f; s_timeScale = 1f; s_frame = 0; captureFramerate = 0; }
		internal static void Advance(double realDelta)
		{
			float dt = captureFramerate > 0 ? 1f / captureFramerate : (float)realDelta;
			s_frame++;
			s_unscaledDelta = dt;
			s_unscaledTime += dt;
			s_delta = Math.Min(dt, MAXIMUM_DELTA_TIME) * s_timeScale;
			s_time += s_delta;
		}
		public static float time => s_time;
		public static float deltaTime => s_delta;
		public static float unscaledTime => s_unscaledTime;
		public static float unscaledDeltaTime => s_unscaledDelta;
		public static float realtimeSinceStartup => (float)EngineHost.RealTime;
		public static int frameCount => s_frame;
		const float MAXIMUM_DELTA_TIME = 0.3333333f;	// as Unity's Time.maximumDeltaTime
		// When set, each frame advances time by 1/captureFramerate seconds whatever the real time (as in Unity).
		public static int captureFramerate { get; set; }
		public static float timeScale
		{
			get { return s_timeScale; }
			// Only negative values are refused here; Unity refuses values above 100 too, with this
			// same error.
			set { if (value < 0f) Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); else s_timeScale = value; }
		}
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		/// <summary>
		/// A fixed 720 by 1280 screen at 320 dpi, and SetResolution only records its values; Unity
		/// reports and changes the real display.
		/// </summary>
		public static int width { get; private set; } = 720;
		public static int height { get; private set; } = 1280;
		internal static void Reset() { width = 720; height = 1280; fullScreen = true; sleepTimeout = SleepTimeout.SystemSetting; }
		public static float dpi => 320f;
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public static class SystemInfo
	{
		public static string deviceModel => "Linux PC";
		public static string operatingSystem => Environment.OSVersion.VersionString;
	}

	public static class TouchScreenKeyboard
	{
		/// <summary>
		/// Always false, even where Unity reports a touch keyboard, as on phones.
		/// </summary>
		public static bool isSupported => false;
		public static bool visible => false;
	}

	/// <summary>
	/// Returns true without deleting anything; Unity clears its cache of downloaded asset bundles.
	/// </summary>
	public static class Caching { public static bool CleanCache() => true; }

	// Kept in <persistentDataPath>/PlayerPrefs.txt, one "kind<TAB>key<TAB>value" line each (escaped), written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, KeyValuePair<char, string>> s_prefs;
		internal static void Reset() { s_prefs = null; }
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		static Dictionary<string, KeyValuePair<char, string>> Prefs
		{
			get
			{
				if (s_prefs != null) return s_prefs;
				s_prefs = new Dictionary<string, KeyValuePair<char, string>>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split('\t');
						if (p.Length == 3 && p[0].Length == 1) s_prefs[Uri.UnescapeDataString(p[1])] = new KeyValuePair<char, string>(p[0][0], Uri.UnescapeDataString(p[2]));
					}
				return s_prefs;
			}
		}
		/// <summary>
		/// Unity keeps changes in memory until PlayerPrefs.Save or quit, so no separate save step
		/// is needed here.
		/// </summary>
		static void Set(string key, char kind, string value) { Prefs[key] = new KeyValuePair<char, string>(kind, value); Save(); }
		static string Get(string key, char kind) => Prefs.TryGetValue(key, out KeyValuePair<char, string> v) && v.Key == kind ? v.Value : null;
		public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
		public static void SetString(string key, string value) => Set(key, 's', value ?? "");
		public static int GetInt(string key, int defaultValue = 0) { string v = Get(key, 'i'); return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, KeyValuePair<char, string>> p in Prefs)
				lines.Add(p.Value.Key + "\t" + Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value.Value));
			File.WriteAllLines(FilePath, lines);
		}
	}

	// Log lines: stdout for logs and warnings ("warning: "), stderr for errors ("error: ") and exceptions ("exception: ").
	public static class Debug
	{
		static readonly object s_lock = new object();
		static string Text(object m) => m == null ? "Null" : m.ToString();
		static void Out(string line) { lock (s_lock) Console.Out.WriteLine(line); }
		static void Err(string line) { EngineHost.CountError(); lock (s_lock) Console.Error.WriteLine(line); }
		public static void Log(object message) => Out(Text(message));
		public static void LogWarning(object message) => Out("warning: " + Text(message));
		public static void LogWarningFormat(string format, params object[] args) => Out("warning: " + string.Format(format, args));
		public static void LogError(object message) => Err("error: " + Text(message));
		public static void LogException(Exception exception) => Err("exception: " + exception);
	}
}
