// Stand-in for Unity's runtime services: Debug, Application, PlayerPrefs, Screen, Cursor, Input, Resources, Gizmos.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

    public static class Debug
    {
        private static readonly object Lock = new object();

        public static void Log(object message) => Write(LogType.Log, message, "");
        public static void LogWarning(object message) => Write(LogType.Warning, message, "");
        public static void LogError(object message) => Write(LogType.Error, message, "");
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        private static void Write(LogType type, object message, string stackTrace)
        {
            var text = message?.ToString() ?? "Null";
            lock (Lock)
            {
                var prefix = type switch
                {
                    LogType.Warning => "Warning: ",
                    LogType.Error => "Error: ",
                    LogType.Exception => "Exception: ",
                    _ => "",
                };
                Console.Error.WriteLine(prefix + text + (type == LogType.Exception ? "\n" + stackTrace : ""));
            }

            Application.RaiseLog(text, stackTrace, type);
        }
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception in logMessageReceived handler: " + e);
            }
        }
    }

    // Persisted as JSON to $PLAYERPREFS_FILE, else PlayerPrefs.FilePath; written on every Set and on Save.
    public class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();

            public void Remove(string key)
            {
                ints.Remove(key);
                floats.Remove(key);
                strings.Remove(key);
            }
        }

        private static readonly object Lock = new object();
        private static Store _store;
        private static string _loadedFrom;

        public static string FilePath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "Program", "playerprefs.json");

        private static string CurrentPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
                return string.IsNullOrEmpty(env) ? FilePath : env;
            }
        }

        private static Store Values
        {
            get
            {
                var path = CurrentPath;
                if (_store == null || _loadedFrom != path)
                {
                    _loadedFrom = path;
                    _store = new Store();
                    try
                    {
                        if (File.Exists(path))
                        {
                            _store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? _store;
                        }
                    }
                    catch (Exception e) when (e is IOException || e is JsonException)
                    {
                        Debug.LogWarning($"PlayerPrefs: could not read {path}: {e.Message}");
                    }
                }

                return _store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (Lock)
            {
                return Values.ints.TryGetValue(key, out var v) ? v : defaultValue;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (Lock)
            {
                return Values.floats.TryGetValue(key, out var v) ? v : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (Lock)
            {
                return Values.strings.TryGetValue(key, out var v) ? v : defaultValue;
            }
        }

        public static void SetInt(string key, int value) => Set(key, s => s.ints[key] = value);
        public static void SetFloat(string key, float value) => Set(key, s => s.floats[key] = value);
        public static void SetString(string key, string value) => Set(key, s => s.strings[key] = value ?? "");

        private static void Set(string key, Action<Store> set)
        {
            lock (Lock)
            {
                Values.Remove(key);
                set(Values);
                Save();
            }
        }

        public static void Save()
        {
            lock (Lock)
            {
                var path = CurrentPath;
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                File.WriteAllText(path, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        // Forgets the cache so the file is read again (Engine.Reset).
        internal static void Reset()
        {
            lock (Lock)
            {
                _store = null;
            }
        }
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

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public sealed class Screen
    {
        private static readonly Resolution[] Available =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        private static int _refreshRate;

        static Screen()
        {
            Reset();
        }

        public static Resolution[] resolutions => (Resolution[])Available.Clone();
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; set; }

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = _refreshRate };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
            if (preferredRefreshRate > 0)
            {
                _refreshRate = preferredRefreshRate;
            }
        }

        internal static void Reset()
        {
            var last = Available[^1];
            width = last.width;
            height = last.height;
            _refreshRate = last.refreshRate;
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware,
    }

    public class Cursor
    {
        // Stand-in only: what SetCursor was last given.
        public static Texture2D currentTexture { get; private set; }
        public static Vector2 currentHotspot { get; private set; }
        public static CursorMode currentMode { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            currentTexture = texture;
            currentHotspot = hotspot;
            currentMode = cursorMode;
        }

        internal static void Reset() => SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    // Keys and scroll given by the host apply during the next frame.
    public class Input
    {
        private static readonly object Lock = new object();
        private static HashSet<string> _pendingKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static HashSet<string> _frameKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static float _pendingScroll;
        private static float _frameScroll;

        public static Vector3 mousePosition { get; set; }

        public static void PressKey(string name)
        {
            lock (Lock)
            {
                _pendingKeys.Add(name);
            }
        }

        public static void Scroll(float delta)
        {
            lock (Lock)
            {
                _pendingScroll += delta;
            }
        }

        public static bool GetKeyDown(string name)
        {
            lock (Lock)
            {
                return _frameKeys.Contains(name);
            }
        }

        public static float GetAxis(string axisName)
        {
            lock (Lock)
            {
                return axisName == "Mouse ScrollWheel" ? _frameScroll : 0f;
            }
        }

        internal static void BeginFrame()
        {
            lock (Lock)
            {
                _frameKeys = _pendingKeys;
                _pendingKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                _frameScroll = _pendingScroll;
                _pendingScroll = 0;
            }
        }

        internal static void Reset()
        {
            lock (Lock)
            {
                _pendingKeys.Clear();
                _frameKeys.Clear();
                _pendingScroll = _frameScroll = 0;
                mousePosition = Vector3.zero;
            }
        }
    }

    // ScriptableObjects come from <app dir>/Resources/<path>.json; there is no art, so textures and sprites are null.
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> Cache = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) || systemTypeInstance.IsAbstract)
            {
                return null;
            }

            if (Cache.TryGetValue((path, systemTypeInstance), out var cached) && cached != null)
            {
                return cached;
            }

            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file))
            {
                return null;
            }

            var asset = ScriptableObject.CreateInstance(systemTypeInstance);
            asset.name = Path.GetFileName(path);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            Cache[(path, systemTypeInstance)] = asset;
            return asset;
        }

        internal static void Reset() => Cache.Clear();
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
