// Stand-in for the engine's services: Time, Input (set by PlayerLoop, no device), Application
// (levels, paths, quit), PlayerPrefs (kept in a file), Resources (files under resources/ and
// assets handed in by PlayerLoop.AddResource), Debug (prints), WWW (file: and loopback http: only),
// coroutine yields, layers, attributes and enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), wasHeld = new HashSet<string>(), pressed = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Touch[] touchList = new Touch[0];
        internal static string[] joystickNames = new string[0];

        internal static void Press(string name) { pressed.Add(name); }
        internal static void Release(string name) { pressed.Remove(name); }
        internal static void BeginFrame()
        {
            wasHeld.Clear();
            wasHeld.UnionWith(held);
            held.Clear();
            held.UnionWith(pressed);
        }
        internal static void Reset() { held.Clear(); wasHeld.Clear(); pressed.Clear(); axes.Clear(); touchList = new Touch[0]; joystickNames = new string[0]; }

        public static bool GetKey(KeyCode key) { return held.Contains(key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key.ToString()) && !wasHeld.Contains(key.ToString()); }
        public static bool GetKeyUp(KeyCode key) { return !held.Contains(key.ToString()) && wasHeld.Contains(key.ToString()); }
        /// <summary>
        /// An unknown button name just reads false here, and GetAxis below gives 0 for an axis
        /// never set, while Unity throws for a button or axis that is not set up in the Input
        /// Manager.
        /// </summary>
        public static bool GetButton(string name) { return held.Contains("button:" + name); }
        public static bool GetButtonDown(string name) { return held.Contains("button:" + name) && !wasHeld.Contains("button:" + name); }
        public static bool GetButtonUp(string name) { return !held.Contains("button:" + name) && wasHeld.Contains("button:" + name); }
        public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }
        public static bool anyKeyDown { get { return held.Any(k => !wasHeld.Contains(k)); } }
        public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static Touch GetTouch(int index) { return touchList[index]; }
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; }
        /// <summary>
        /// Fixed at true in this stub, while Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// This is the folder of the running program, not the game's data folder that Unity
        /// returns.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        /// <summary>A folder on this machine; the environment variable GAME_DATA_PATH moves it.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static void LoadLevel(string name) { PlayerLoop.LoadLevel(name); }
        public static void LoadLevel(int index) { PlayerLoop.LoadLevel(PlayerLoop.levelNames[index]); }
        public static void LoadLevelAdditive(string name) { PlayerLoop.LoadLevelAdditive(name); }
        // Quitting writes PlayerPrefs to disk, as the engine does.
        public static void Quit() { PlayerPrefs.Save(); PlayerLoop.quitRequested = true; }
        /// <summary>
        /// Only logs the request: no browser opens here, and CaptureScreenshot below writes no
        /// file, as Unity's would.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void CaptureScreenshot(string filename, int superSize = 0) { Debug.Log("CaptureScreenshot " + filename + " x" + superSize); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        internal static void Reload() { values = null; }

        public static void DeleteAll() { Values.Clear(); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetFloat(string key, float value) { Values[key] = JsonSerializer.SerializeToElement(value + 0.0); }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    public static class Resources
    {
        static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            if (PlayerLoop.resources.TryGetValue(path, out Object asset) && type.IsInstanceOfType(asset)) return asset;
            string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            // A name given with its extension also matches here, while Unity's Resources.Load
            // takes the path without extension and finds nothing with one.
            string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path) || Path.GetFileName(f) == Path.GetFileName(path));
            if (file == null) return null;
            // Audio files are (blank) clips; any other file is a text asset.
            Object loaded = Path.GetExtension(file) == ".wav"
                ? new AudioClip { name = Path.GetFileName(path) }
                : new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            // Each call builds a new object from the file, so two loads of one path give two
            // objects that compare unequal, while Unity hands back the same loaded asset.
            return type.IsInstanceOfType(loaded) ? loaded : null;
        }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            string prefix = path.TrimEnd('/') + "/";
            // Only assets handed in through PlayerLoop.AddResource are searched here, not the
            // files that Load reads, while Unity's LoadAll loads every asset under the folder.
            return PlayerLoop.resources.Where(r => (r.Key.StartsWith(prefix) || r.Key == path) && type.IsInstanceOfType(r.Value)).Select(r => r.Value).ToArray();
        }
        public static void UnloadUnusedAssets() { }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception)
        {
            PlayerLoop.exceptions.Add(exception);
            Console.WriteLine("Exception: " + exception);
        }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { internal bool done; }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WWW
    {
        public string text { get; private set; }
        public string error { get; private set; }

        /// <summary>
        /// The request completes inside the constructor and blocks until then, while Unity's WWW
        /// downloads in the background and fills text once done, so callers yield on it.
        /// </summary>
        public WWW(string url)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile) text = File.ReadAllText(uri.LocalPath);
                else if (uri.Scheme == "http" && uri.IsLoopback)
                    using (var client = new System.Net.Http.HttpClient()) text = client.GetStringAsync(uri).Result;
                else error = "Couldn't resolve host " + uri.Host;
            }
            catch (Exception e) { error = e.Message; }
        }
    }

    // Java classes of the Android player: no Java here, so each call prints what was asked.
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;
        public AndroidJavaObject(string className) { this.className = className; }
        public void Call(string methodName, params object[] args) { Debug.Log("Java " + className + "." + methodName + "(" + string.Join(", ", args) + ")"); }
        public T Call<T>(string methodName, params object[] args) { Call(methodName, args); return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
        public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }
        public T GetStatic<T>(string fieldName)
        {
            Debug.Log("Java " + className + "." + fieldName);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + fieldName) : default(T);
        }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water" };
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        /// <summary>The project's own layers are numbered from 8 in the order they are first named.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            // An unknown name gets a new layer here: the five built-in entries are padded to
            // eight, so the first new name gets 8 and the next gets 9, while Unity gives -1 for a
            // layer the project does not define.
            int index = names.IndexOf(layerName);
            if (index >= 0) return index;
            while (names.Count < 8) names.Add("");
            names.Add(layerName);
            return names.Count - 1;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, Inherited = true)] public abstract class PropertyAttribute : Attribute { }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Semicolon, Comma, Period, Slash, Minus, Equals,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu
    }
}
