// Stand-in for the engine's runtime services: Time, Debug, Application, PlayerPrefs (kept in a file
// under Application.persistentDataPath), Resources (prefabs registered by the start program, blank
// objects otherwise), Screen, Input (filled by the start program) and the script attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameTime = 1f / 30f;
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>
        /// Each frame adds a fixed 1/30 second, scaled by timeScale, and realtimeSinceStartup
        /// counts the same fixed steps, unlike Unity, which measures real elapsed time for both.
        /// </summary>
        internal static void Advance()
        {
            frameCount++;
            deltaTime = FrameTime * timeScale;
            time += deltaTime;
            realtimeSinceStartup += FrameTime;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Only errors and exceptions reach the callback set with RegisterLogCallback, while Unity
        /// passes Log and LogWarning messages to it too.
        /// </summary>
        public static void Log(object message) { Engine.Output(Str(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Engine.Output("Warning: " + Str(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Engine.Output("Error: " + Str(message)); Application.Report(Str(message), "", LogType.Error); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e)
        {
            Engine.Output("Exception: " + e);
            Application.Report(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
            Errors.Add(e);
        }
        /// <summary>Exceptions thrown by the game's code, as the engine's console would show them.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>
        /// These draw nothing, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float d) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float d, bool depthTest) { }
        public static void DrawRay(Vector3 a, Vector3 b) { }
        public static void DrawRay(Vector3 a, Vector3 b, Color c) { }
        static string Str(object o) { return o == null ? "Null" : o.ToString(); }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        static LogCallback callbacks;
        public static int targetFrameRate = 30;
        public static string persistentDataPath = "data";
        public static bool isPlaying = true;
        public static string loadedLevelName = "";
        public static void RegisterLogCallback(LogCallback handler) { callbacks = handler; }
        internal static void Report(string condition, string stack, LogType type) { callbacks?.Invoke(condition, stack, type); }
        /// <summary>
        /// Only sets a flag; unlike Unity it does not close the application.
        /// </summary>
        public static void Quit() { QuitRequested = true; }
        public static bool QuitRequested;
        public static void LoadLevel(string name) { loadedLevelName = name; Engine.LoadLevel?.Invoke(name); }
        /// <summary>
        /// Unity loads the scene at this build index; here the index becomes a level name string.
        /// </summary>
        public static void LoadLevel(int index) { LoadLevel(index.ToString()); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string File_ { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(File_))
                        foreach (string line in File.ReadAllLines(File_))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                        }
                }
                return values;
            }
        }
        /// <summary>Forgets the loaded values, so the next read comes from the file again.</summary>
        public static void Reload() { values = null; }
        public static void SetInt(string key, int value) { Values[key] = "i" + value.ToString(CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { Values[key] = "f" + value.ToString("R", CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { Values[key] = "s" + value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int def) { return Values.TryGetValue(key, out var v) && v[0] == 'i' ? int.Parse(v.Substring(1), CultureInfo.InvariantCulture) : def; }
        public static float GetFloat(string key) { return GetFloat(key, 0); }
        public static float GetFloat(string key, float def) { return Values.TryGetValue(key, out var v) && v[0] == 'f' ? float.Parse(v.Substring(1), CultureInfo.InvariantCulture) : def; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string def) { return Values.TryGetValue(key, out var v) && v[0] == 's' ? v.Substring(1) : def; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(File_, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
    }

    public static class Resources
    {
        /// <summary>The prefabs that the start program registered, by path.</summary>
        public static readonly Dictionary<string, Object> Prefabs = new Dictionary<string, Object>();
        public static Object Load(string path)
        {
            // A missing path gives a new, inactive blank object, cached under that path, where
            // Unity's Load gives null.
            if (Prefabs.TryGetValue(path, out var o) && o != null) return o;
            var blank = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            blank.SetActive(false);
            Engine.MarkPrefab(blank);
            return Prefabs[path] = blank;
        }
        public static Object Load(string path, Type type)
        {
            Object o = Load(path);
            // For non-component types the object is returned whatever its type, where Unity gives
            // null on a type mismatch.
            return typeof(Component).IsAssignableFrom(type) ? ((GameObject)o).GetComponent(type) : o;
        }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
        public static void UnloadUnusedAssets() { }
    }

    public static class Screen
    {
        public static int width = 960, height = 640;
        public static bool sleepTimeout;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }
    public enum KeyCode { None, Escape, Return, Space, Backspace, Menu }

    public static class Input
    {
        /// <summary>The touches of this frame, set by the start program.</summary>
        public static readonly List<Touch> Touches = new List<Touch>();
        public static Vector3 mousePosition;
        internal static bool[] buttons = new bool[3], down = new bool[3], up = new bool[3];
        public static readonly HashSet<KeyCode> Keys = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static int touchCount { get { return Touches.Count; } }
        public static Touch GetTouch(int index) { return Touches[index]; }
        public static bool GetMouseButton(int b) { return buttons[b]; }
        public static bool GetMouseButtonDown(int b) { return down[b]; }
        public static bool GetMouseButtonUp(int b) { return up[b]; }
        public static bool GetKey(KeyCode k) { return Keys.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return KeysDown.Contains(k); }
        /// <summary>
        /// Always false, unlike Unity, which reports true on the frame a key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode k) { return false; }
        /// <summary>Sets the mouse for the next frame: the button held or not, at a screen point.</summary>
        public static void SetMouse(bool held, Vector3 position)
        {
            down[0] = held && !buttons[0];
            up[0] = !held && buttons[0];
            buttons[0] = held;
            mousePosition = position;
        }
        internal static void EndFrame()
        {
            down[0] = up[0] = false;
            KeysDown.Clear();
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t2) { m_Type0 = t; m_Type1 = t2; }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
        /// <summary>
        /// Only "Default" is known; Unity also maps its other built-in and project layer names,
        /// giving -1 only for unknown ones.
        /// </summary>
        public static int NameToLayer(string name) { return name == "Default" ? 0 : -1; }
    }
}
