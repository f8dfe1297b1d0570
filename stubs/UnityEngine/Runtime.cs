// Stand-in for Unity's runtime services: Debug, Application, PlayerPrefs, Screen, Cursor, Input, Resources, Gizmos.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }

    public class UnityException : Exception
    {
        public UnityException(string message)
            : base(message)
        {
        }
    }

    // To standard error and Application.logMessageReceived.
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        private static void Write(LogType type, string text, string stackTrace)
        {
            var prefix = type == LogType.Log ? "" : type + ": ";
            Console.Error.WriteLine(prefix + text + (stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            try
            {
                Application.RaiseLog(text, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception in logMessageReceived handler: " + e);
            }
        }
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>
        /// Only raises quitting and returns, so the process keeps running, whereas Unity's player
        /// shuts down.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    // A JSON file: $PLAYERPREFS_FILE, else PlayerPrefs.FilePath; written on every Set and on Save.
    public class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
        }

        private static Store _store;
        private static string _loadedFrom;

        public static string FilePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "Program", "playerprefs.json");

        private static string CurrentPath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is { Length: > 0 } env ? env : FilePath;

        private static Store Values
        {
            get
            {
                if (_store == null || _loadedFrom != CurrentPath)
                {
                    _loadedFrom = CurrentPath;
                    try
                    {
                        _store = File.Exists(_loadedFrom) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_loadedFrom)) : null;
                    }
                    catch (Exception e) when (e is IOException || e is JsonException)
                    {
                        Debug.LogWarning($"PlayerPrefs: could not read {_loadedFrom}: {e.Message}");
                    }

                    _store ??= new Store();
                }

                return _store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.floats.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            Values.floats.Remove(key);
            Values.ints[key] = value;
            // Writes the file on every set, while Unity keeps changes in memory until Save or
            // quitting.
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Values.ints.Remove(key);
            Values.floats[key] = value;
            Save();
        }

        public static void Save()
        {
            var path = CurrentPath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }

        // Forgets what was read, so the file is read again (Engine.Reset).
        internal static void Reset() => _store = null;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed,
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    // The display offers a fixed list; SetResolution changes what width, height, mode and currentResolution report.
    public sealed class Screen
    {
        private static readonly Resolution[] Available =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        static Screen()
        {
            Reset();
        }

        public static Resolution[] resolutions => (Resolution[])Available.Clone();
        public static Resolution currentResolution { get; private set; }
        public static int width => currentResolution.width;
        public static int height => currentResolution.height;
        public static FullScreenMode fullScreenMode { get; set; }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0)
        {
            var refresh = preferredRefreshRate > 0 ? preferredRefreshRate : currentResolution.refreshRate;
            // Takes effect at once, so width and height change immediately. Unity switches only
            // when the current frame ends.
            currentResolution = new Resolution { width = width, height = height, refreshRate = refresh };
            fullScreenMode = fullscreenMode;
        }

        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow, 60);
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware,
    }

    public class Cursor
    {
        /// <summary>
        /// Does nothing, so the cursor image never changes, unlike Unity.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    // Keys and scroll the host gives apply during the next frame.
    public class Input
    {
        private static HashSet<string> _pendingKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static HashSet<string> _frameKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static float _pendingScroll;
        private static float _frameScroll;

        public static Vector3 mousePosition { get; set; }

        public static void PressKey(string name) => _pendingKeys.Add(name);
        public static void Scroll(float delta) => _pendingScroll += delta;
        /// <summary>
        /// Accepts any name, with case ignored, whereas Unity throws for a key name it does not
        /// know.
        /// </summary>
        public static bool GetKeyDown(string name) => _frameKeys.Contains(name);
        /// <summary>
        /// Any other axis name gives 0 here, whereas Unity throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? _frameScroll : 0f;

        internal static void BeginFrame()
        {
            (_frameKeys, _pendingKeys) = (_pendingKeys, _frameKeys);
            _pendingKeys.Clear();
            (_frameScroll, _pendingScroll) = (_pendingScroll, 0f);
        }

        internal static void Reset()
        {
            _pendingKeys.Clear();
            _frameKeys.Clear();
            _pendingScroll = _frameScroll = 0;
            mousePosition = Vector3.zero;
        }
    }

    // A ScriptableObject comes from <app dir>/Resources/<path>.json; there is no art, so textures and sprites are null.
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> Cache = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) || systemTypeInstance.IsAbstract || !File.Exists(file))
            {
                return null;
            }

            if (!Cache.TryGetValue((path, systemTypeInstance), out var asset) || asset == null)
            {
                asset = ScriptableObject.CreateInstance(systemTypeInstance);
                asset.name = Path.GetFileName(path);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
                Cache[(path, systemTypeInstance)] = asset;
            }

            return asset;
        }

        internal static void Reset() => Cache.Clear();
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Draws nothing, unlike Unity, which draws gizmos in the Scene view.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
