// Stand-in for the Unity engine: Input, Screen, Application, Time and PlayerPrefs. The host (EngineHost)
// feeds them each frame. Written for DomeShift from its callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static readonly bool[] buttonHeld = new bool[3], buttonDown = new bool[3];
        /// <summary>Pixels from the bottom-left corner.</summary>
        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttonDown[button];
        public static bool GetMouseButton(int button) => buttonHeld[button];
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        public static bool fullScreen { get; internal set; }
        /// <summary>The display's own resolution.</summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = mode != FullScreenMode.Windowed;
        }
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying { get; internal set; }
        public static bool isFocused { get; internal set; } = true;
        public static bool IsPlaying(Object obj) => isPlaying;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float time { get; internal set; }
    }

    /// <summary>Int values by key, written by Save to EngineHost.PrefsPath and read back by the next run.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, int>();
                if (File.Exists(EngineHost.PrefsPath))
                    foreach (string line in File.ReadAllLines(EngineHost.PrefsPath))
                    {
                        int split = line.LastIndexOf('=');
                        if (split > 0 && int.TryParse(line.Substring(split + 1), out int value)) values[line.Substring(0, split)] = value;
                    }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(EngineHost.PrefsPath));
            var lines = new List<string>();
            foreach (var pair in Values) lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(EngineHost.PrefsPath, lines);
        }

        internal static void Forget() => values = null;
    }
}
