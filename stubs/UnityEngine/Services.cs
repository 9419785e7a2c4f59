// Stand-in for the Unity engine's services: Time, Debug, Application, PlayerPrefs, Resources, Screen and QualitySettings.
// State only: what is set can be read back; PlayerPrefs are kept in a file of the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        private static float _deltaTime;
        private static float _levelLoadTime;

        internal static bool InFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => InFixedStep ? fixedDeltaTime : _deltaTime;
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unlike Unity, no smoothing is done: this is the same value as deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float time { get; private set; }
        /// <summary>
        /// In Unity fixedTime advances in fixedDeltaTime steps; here it is simply equal to time.
        /// </summary>
        public static float fixedTime => time;
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Counts only the dt values passed to BeginFrame, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;
        public static float timeSinceLevelLoad => time - _levelLoadTime;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // Unity caps deltaTime at maximumDeltaTime, but here dt * timeScale is used unclamped,
            // and maximumDeltaTime is never read.
            _deltaTime = dt * timeScale;
            time += _deltaTime;
        }

        internal static void OnSceneLoaded() => _levelLoadTime = time;

        internal static void Reset()
        {
            timeScale = 1f;
            _deltaTime = 0f;
            unscaledDeltaTime = 0f;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        /// <summary>Errors and exceptions logged since start (tests read it).</summary>
        internal static readonly List<string> Errors = new List<string>();

        public static bool isDebugBuild { get; internal set; }

        /// <summary>When false, plain logs are kept off the console (errors still show).</summary>
        internal static bool Verbose { get; set; } = true;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        public static void Assert(bool condition, object message = null)
        {
            if (!condition) Write(LogType.Assert, message ?? "Assertion failed");
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f)
        {
        }

        public static void Break()
        {
        }

        private static void Write(LogType type, object message)
        {
            string text = type == LogType.Log ? $"{message}" : $"[{type}] {message}";
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) Errors.Add(text);
            else if (!Verbose) return;
            Console.WriteLine(text);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38
    }

    public static class Application
    {
        private static string _dataPath;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused { get; internal set; } = true;
        public static bool isConsolePlatform => false;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// These are fixed values here, while Unity reads the version and product name from the
        /// project's player settings.
        /// </summary>
        public static string version => "1.0.0";
        public static string productName => "Game";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        /// <summary>Opened URLs (no browser here).</summary>
        internal static readonly List<string> OpenedUrls = new List<string>();
        internal static bool QuitRequested { get; private set; }

        /// <summary>The data folder: GAME_DATA_DIR, or ./data beside the working folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_dataPath == null) DataPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
                return _dataPath;
            }
        }

        internal static string DataPath
        {
            get => persistentDataPath;
            set
            {
                _dataPath = value;
                Directory.CreateDirectory(value);
                PlayerPrefs.Reload();
            }
        }

        /// <summary>
        /// Unity's dataPath is the game's own data folder, separate from persistentDataPath; here
        /// both give the same folder.
        /// </summary>
        public static string dataPath => persistentDataPath;

        public static bool IsPlaying(Object obj) => true;

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log($"OpenURL {url}");
        }

        public static event Action quitting;

        public static void Quit()
        {
            QuitRequested = true;
            Runtime.Broadcast("OnApplicationQuit", null);
            quitting?.Invoke();
        }

        /// <summary>
        /// The exit code is ignored here, while Unity's player uses it as the process exit code.
        /// </summary>
        public static void Quit(int exitCode) => Quit();
    }

    public enum SystemLanguage
    {
        English = 10,
        Unknown = 42
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null) Reload();
                return _values;
            }
        }

        internal static void Reload()
        {
            _values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) _values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Set(key, null);
        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        /// <summary>
        /// Values are stored as untyped text, so SetString("k", "5") followed by GetInt("k") gives
        /// 5 here, where Unity would give the default because the stored type differs.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value ?? "");

        private static void Set(string key, string value)
        {
            if (value == null) Values.Remove(key);
            else Values[key] = value;
            // Each set or delete rewrites the file at once, while Unity writes only on Save or
            // when the application quits.
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "\t" + kv.Value.Replace("\n", "\\n")));
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        /// <summary>The host registers each loadable asset under its Resources path.</summary>
        internal static void Register(string path, Object asset) => _assets[path] = asset;

        public static Object Load(string path) => _assets.TryGetValue(path, out Object o) ? o : null;

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object Load(string path, Type type) => Load(path) is Object o && type.IsInstanceOfType(o) ? o : null;

        public static T[] LoadAll<T>(string path) where T : Object => _assets.Where(kv => kv.Key.StartsWith(path)).Select(kv => kv.Value).OfType<T>().ToArray();

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here, and the operation is already complete when it is returned;
            // Unity unloads unused assets asynchronously.
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            // The size changes at once here, while Unity applies a resolution switch only after
            // the current frame.
            width = w;
            height = h;
            fullScreenMode = mode;
        }

        public static void SetResolution(int w, int h, bool fullscreen) => SetResolution(w, h, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
