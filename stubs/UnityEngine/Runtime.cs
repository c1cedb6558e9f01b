// Stand-in for the Unity engine (not Unity's code): Time, Input, KeyCode, Application, QualitySettings, Resources, PlayerPrefs, Debug, JsonUtility, yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1;
        public static float timeScale { get => scale; set => scale = Math.Max(0, value); }
        public static float fixedDeltaTime = 0.02f;
        // Inside FixedUpdate, deltaTime is the fixed step, as in Unity.
        public static float deltaTime => Engine.inFixed ? fixedDeltaTime : Engine.frameDelta;
        public static float time => (float)Engine.time;
        public static float unscaledTime => (float)Engine.unscaled;
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysNow.Contains(key);
        public static Vector3 acceleration => Engine.acceleration;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        // Loads at the end of the current frame.
        public static void LoadLevel(string name) => Engine.LoadScene(name);
    }

    public static class QualitySettings
    {
        internal static int level = 5;
        public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, 5);
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        // What the host registered, else a text file under the output's Resources/ folder.
        public static Object Load(string path, Type type)
        {
            Engine.resources.TryGetValue(path, out var o);
            if (o == null && type.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (var ext in new[] { ".json", ".txt", ".bytes" })
                {
                    var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(file)) { o = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) }; break; }
                }
            }
            if (o == null) return null;
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for the life of the process; Unity's PlayerPrefs writes them
        /// to persistent storage.
        /// </summary>
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void SetFloat(string key, float value) => prefs[key] = value;
        public static void SetString(string key, string value) => prefs[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void DeleteAll() => prefs.Clear();
    }

    public static class Debug
    {
        public static void LogError(object message) => Engine.Log("[error] " + (message?.ToString() ?? "Null"));
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip };
        /// <summary>
        /// Public properties are filled here as well as public fields; Unity's JsonUtility fills
        /// fields only and ignores properties.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int waitFrame;
        internal double resumeAt;
    }
}
