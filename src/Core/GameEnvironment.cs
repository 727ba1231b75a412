using System;
using KhmerAdventure.Audio;
using UnityEngine;

namespace KhmerAdventure.Core
{
    /// <summary>
    /// Which stage (dev / staging / production) this build runs against, and that
    /// stage's API base URL from <c>Resources/GameConfig.json</c>.
    /// </summary>
    public static class GameEnvironment
    {
        public const string EditorPrefKey = "KhmerAdventure.ApiEnvironment";

        /// <summary>Resource name for the build-time env name.</summary>
        public const string BuildFileResource = "BuildEnvironment";

        private static ApiEnvironment? current;
        private static string apiUrl;

        /// <summary>
        /// Worked out once, then cached for the run.
        /// </summary>
        public static ApiEnvironment Current => current ??= Detect();

        public static bool IsProduction => Current == ApiEnvironment.Production;

        /// <summary>Lowercase stage key for prefs, debug prefixes, etc.</summary>
        public static string Name => Current.ToString().ToLowerInvariant();

        /// <summary>
        /// Loaded on first use and cached.
        /// </summary>
        public static string ApiUrl => apiUrl ??= LoadApiUrl();

        /// <summary>Non-production stages get their own key space, so they never touch the player's save.</summary>
        public static string PrefsKey(string key) => IsProduction ? "khmer_adventure." + key : "khmer_adventure." + Name + "." + key;

        public static ApiEnvironment Parse(string name)
        {
            // Case-insensitive and trimmed. Null, blank or unknown names all mean Production.
            if (!Enum.TryParse(name?.Trim(), ignoreCase: true, out ApiEnvironment env))
                return ApiEnvironment.Production;
            return env;
        }

        // Fails safe: production unless the build ships a BuildEnvironment resource naming another
        // stage.
        private static ApiEnvironment Detect() => Parse(Resources.Load<TextAsset>(BuildFileResource)?.text);

        [Serializable]
        public class GameConfig
        {
            public string dev_api_url;
            public string staging_api_url;
            public string production_api_url;

            /// <summary>
            /// Any stage not listed maps to the production URL.
            /// </summary>
            public string UrlFor(ApiEnvironment env) => env switch
            {
                ApiEnvironment.Dev => dev_api_url,
                ApiEnvironment.Staging => staging_api_url,
                _ => production_api_url,
            };
        }

        private static string LoadApiUrl()
        {
            var asset = Resources.Load<TextAsset>("GameConfig");
            // A missing GameConfig asset leaves config null, which falls through to the local
            // server below.
            var config = asset != null ? JsonUtility.FromJson<GameConfig>(asset.text) : null;
            string url = config?.UrlFor(Current);
            if (string.IsNullOrEmpty(url))
            {
                // Name builds the field name, e.g. "staging_api_url".
                Debug.LogWarning($"Resources/GameConfig.json has no {Name}_api_url; using the local dev server.");
                url = "http://127.0.0.1:8000/api";
            }
            // The trailing slash is trimmed so callers can append "/path" directly.
            return url.TrimEnd('/');
        }
    }
}
