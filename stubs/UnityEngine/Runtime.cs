// Stand-in for the Unity engine (UnityEngine): time, input, screen, application, player prefs,
// logging, resources, scenes, analytics and the social local user. The host sets what a device
// would (screen size, touches, data folder).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Simulated clocks: each frame lasts 1 / Application.targetFrameRate seconds of real time,
    /// scaled by timeScale for game time and fixed steps.
    /// </summary>
    public static class Time
    {
        private static float _frameStart;

        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float time { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float fixedTime { get; private set; }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = unscaledTime = time = timeSinceLevelLoad = fixedTime = 0;
        }

        internal static void BeginFrame()
        {
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            unscaledDeltaTime = 1f / fps;
            unscaledTime += unscaledDeltaTime;
            deltaTime = unscaledDeltaTime * timeScale;
            _frameStart = time;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        /// <summary>
        /// True while a fixed step is due; during fixed steps deltaTime is the fixed step.
        /// </summary>
        internal static bool NextFixedStep()
        {
            if (fixedTime + fixedDeltaTime > time + 1e-5f) return false;
            fixedTime += fixedDeltaTime;
            deltaTime = fixedDeltaTime;
            return true;
        }

        internal static void EndFixedSteps() { deltaTime = time - _frameStart; }
    }

    public enum KeyCode { Escape }

    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>
    /// The device's input as the host reports it: mouse button 0 with its position, and keys that
    /// are down for one frame.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        private static bool _mouseDown;

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return 0; } }

        public static bool GetMouseButton(int button) { return button == 0 && _mouseDown; }
        public static Touch GetTouch(int index) { return new Touch { position = mousePosition }; }
        public static bool GetKeyDown(KeyCode key) { return _keysDown.Contains(key); }

        /// <summary>Host: the pointer's state for the coming frames.</summary>
        public static void SetMouse(bool down, Vector2 position)
        {
            _mouseDown = down;
            mousePosition = position;
        }

        /// <summary>Host: a key pressed during the coming frame.</summary>
        public static void PressKey(KeyCode key) { _keysDown.Add(key); }

        internal static void EndFrame() { _keysDown.Clear(); }

        internal static void Reset()
        {
            _keysDown.Clear();
            _mouseDown = false;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum RuntimePlatform { WindowsEditor, Android, IPhonePlayer }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath { get; set; } = Path.GetTempPath();

        public static void Quit() { Engine.QuitRequested = true; }
        public static void OpenURL(string url) { Console.WriteLine("open url: " + url); }
    }

    /// <summary>
    /// Kept in a file under Application.persistentDataPath, written on every change.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string _loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null || _loadedFrom != FilePath)
                {
                    _loadedFrom = FilePath;
                    _values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) _values[line.Substring(0, tab)] = line.Substring(tab + 1);
                        }
                    }
                }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            var lines = new List<string>();
            foreach (var pair in _values) lines.Add(pair.Key + "\t" + pair.Value);
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("log: " + message); }
    }

    /// <summary>
    /// Serves the assets that the host registers under a path.
    /// </summary>
    public static class Resources
    {
        private static readonly List<KeyValuePair<string, Object>> _assets = new List<KeyValuePair<string, Object>>();

        public static void Register(string path, Object asset) { _assets.Add(new KeyValuePair<string, Object>(path, asset)); }

        internal static void Clear() { _assets.Clear(); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            foreach (var pair in _assets)
            {
                if (pair.Key == path && pair.Value is T t) found.Add(t);
            }
            return found.ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        /// <summary>
        /// At the end of the frame the scene is destroyed and the host builds it again.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }

        public static Scene GetActiveScene() { return new Scene { buildIndex = Engine.ActiveScene }; }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName) { Console.WriteLine("analytics: " + customEventName); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}
