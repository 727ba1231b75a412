// A stand-in for the engine's platform services: time, logging, screen, application,
// prefs kept in a JSON file, JsonUtility over System.Text.Json, and Resources read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>A fixed 1/60 s a frame, so runs and tests repeat exactly.</summary>
    public static class Time
    {
        public const float fixedDeltaTime = 1f / 60f;

        public static float deltaTime => fixedDeltaTime;
        public static float time { get; private set; }
        public static float unscaledTime => time;

        internal static void Advance() => time += fixedDeltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        LinuxPlayer,
    }

    public static class Application
    {
        /// <summary>From the GAME_VERSION environment variable, "1.0.0" without it.</summary>
        public static string version => Environment.GetEnvironmentVariable("GAME_VERSION") is { Length: > 0 } v ? v : "1.0.0";

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        /// <summary>Ends the run at the end of this frame, after OnApplicationQuit.</summary>
        public static void Quit() => Engine.QuitRequested = true;

        public static void OpenURL(string url) => Console.WriteLine("[open] " + url);
    }

    /// <summary>
    /// Kept in a JSON file: PLAYERPREFS_PATH, or playerprefs.json in the working directory. Read on
    /// first use, written by Save and at quit.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        public static string Path => Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is { Length: > 0 } p ? p : "playerprefs.json";

        private static Dictionary<string, object> Values => values ??= Read();

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            if (values != null) File.WriteAllText(Path, JsonSerializer.Serialize(values));
        }

        /// <summary>Forgets what is in memory, so the next use reads the file again, as a new run would.</summary>
        internal static void Unload() => values = null;

        private static Dictionary<string, object> Read()
        {
            if (!File.Exists(Path)) return new Dictionary<string, object>();
            var stored = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Path));
            return stored.ToDictionary(kv => kv.Key,
                kv => kv.Value.ValueKind == JsonValueKind.Number ? (object)kv.Value.GetInt32() : kv.Value.GetString());
        }
    }

    /// <summary>
    /// Public fields only, never properties; keys missing from the JSON keep their defaults;
    /// malformed JSON throws ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (info.Properties[i].AttributeProvider is not FieldInfo) info.Properties.RemoveAt(i);
        }

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);

        public static T FromJson<T>(string json)
        {
            try { return JsonSerializer.Deserialize<T>(json, Options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }

        public TextAsset(string text) => this.text = text;
    }

    public static class Resources
    {
        /// <summary>The file Resources/&lt;path&gt;.&lt;any extension&gt; beside the running program, or null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string full = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string folder = System.IO.Path.GetDirectoryName(full);
            if (typeof(T) != typeof(TextAsset) || !Directory.Exists(folder)) return null;
            string file = Directory.GetFiles(folder, System.IO.Path.GetFileName(full) + ".*").FirstOrDefault();
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = System.IO.Path.GetFileName(path) } as T;
        }
    }
}
