/*
 * Wraps the game server's JSON endpoints as callback-style methods, each starting a coroutine that
 * runs the shared Send transport. Send adds the version, JSON and bearer-token headers, then
 * passes the response text to the caller's success callback or a readable message to its error
 * callback. The token and username live in PlayerPrefs: they are loaded in Awake and changed only
 * through StoreAuth and ClearAuth, which raise AuthChanged. A 401 outside login drops the session,
 * and any 426 raises UpdateRequired.
 */
using System;
using System.Collections;
using System.Text;
using KhmerAdventure.Core;
using UnityEngine;
using UnityEngine.Networking;

namespace KhmerAdventure.Network
{
    /// <summary>
    /// Small REST client over UnityWebRequest + coroutines (no third-party packages).
    /// The base URL comes from GameEnvironment.
    /// </summary>
    public class ApiClient : MonoBehaviour
    {
        private static string TokenKey => GameEnvironment.PrefsKey("token");
        private static string UsernameKey => GameEnvironment.PrefsKey("username");

        public static ApiClient Instance { get; private set; }
        public string BaseUrl { get; private set; }
        public string Token { get; private set; }
        public string Username { get; private set; }
        public bool IsLoggedIn => !string.IsNullOrEmpty(Token);

        /// <summary>Fires after login/logout so saves know whether to push to cloud.</summary>
        public event Action AuthChanged;

        /// <summary>Raised by any request the server rejects with 426: this build
        /// is too old for the server (see ReportUpdateRequired).</summary>
        public event Action<VersionResponse> UpdateRequired;

        /// <summary>
        /// Send builds every URL from BaseUrl, so requests depend on this having run. A token saved
        /// by StoreAuth restores the session across launches without a new login.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            BaseUrl = GameEnvironment.ApiUrl;
            Token = PlayerPrefs.GetString(TokenKey, "");
            Username = PlayerPrefs.GetString(UsernameKey, "");
        }

        // ---------------------------------------------------------------- auth

        public void Register(string name, string email, string password, Action onOk, Action<string> onError)
        {
            // The success callback stores the token and raises AuthChanged before onOk runs, so
            // the caller already sees IsLoggedIn as true.
            StartCoroutine(Send("POST", "/register",
                JsonUtility.ToJson(new AuthRequest { name = name, email = email, password = password }),
                json =>
                {
                    StoreAuth(JsonUtility.FromJson<AuthResponse>(json));
                    onOk?.Invoke();
                }, onError));
        }

        public void Login(string email, string password, Action onOk, Action<string> onError)
        {
            StartCoroutine(Send("POST", "/login",
                JsonUtility.ToJson(new AuthRequest { email = email, password = password }),
                json =>
                {
                    StoreAuth(JsonUtility.FromJson<AuthResponse>(json));
                    onOk?.Invoke();
                }, onError));
        }

        public void Logout()
        {
            if (IsLoggedIn)
            {
                // StartCoroutine runs Send up to its first yield at once, so the Authorization
                // header is built from the old token before ClearAuth below empties it. With no
                // callbacks, the local session is cleared whatever the server answers.
                StartCoroutine(Send("POST", "/logout", "{}", null, null)); // fire-and-forget
            }
            ClearAuth();
        }

        // ----------------------------------------------------------- progress

        public void GetProgress(Action<SaveData> onOk, Action<string> onError)
        {
            StartCoroutine(Send("GET", "/progress", null,
                json => onOk?.Invoke(SaveData.FromJson(json)), onError));
        }

        public void PutProgress(SaveData data, Action onOk, Action<string> onError)
        {
            StartCoroutine(Send("PUT", "/progress", JsonUtility.ToJson(data),
                _ => onOk?.Invoke(), onError));
        }

        // ---------------------------------------------------------- leaderboard

        public void GetLeaderboard(Action<LeaderboardEntry[]> onOk, Action<string> onError)
        {
            // A reply without an entries array becomes an empty array rather than null.
            StartCoroutine(Send("GET", "/leaderboard", null,
                json => onOk?.Invoke(JsonUtility.FromJson<LeaderboardResponse>(json).entries ?? Array.Empty<LeaderboardEntry>()),
                onError));
        }

        // ---------------------------------------------------------- version

        public void CheckVersion(Action<VersionResponse> onOk, Action<string> onError)
        {
            // For example, version 1.2.0 on a Windows player gives
            // /version?version=1.2.0&platform=windows. On other platforms the platform parameter
            // is left off.
            string path = "/version?version=" + UnityWebRequest.EscapeURL(Application.version);
            string platform = CurrentPlatform();
            if (platform != null) path += "&platform=" + platform;

            StartCoroutine(Send("GET", path, null,
                json => onOk?.Invoke(JsonUtility.FromJson<VersionResponse>(json)), onError));
        }

        private static string CurrentPlatform()
        {
            return Application.platform switch
            {
                RuntimePlatform.OSXPlayer or RuntimePlatform.OSXEditor => "mac",
                RuntimePlatform.WindowsPlayer or RuntimePlatform.WindowsEditor => "windows",
                _ => null,
            };
        }

        // ----------------------------------------------------------- transport

        private IEnumerator Send(string method, string path, string body, Action<string> onOk, Action<string> onError)
        {
            // BaseUrl and path are joined with no separator, so each path must begin with a slash.
            string url = BaseUrl + path;
            using UnityWebRequest req = new UnityWebRequest(url, method);
            req.downloadHandler = new DownloadHandlerBuffer();
            if (body != null)
            {
                req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
                req.SetRequestHeader("Content-Type", "application/json");
            }
            req.SetRequestHeader("Accept", "application/json");
            req.SetRequestHeader("X-Game-Version", Application.version);
            if (IsLoggedIn) req.SetRequestHeader("Authorization", "Bearer " + Token);
            // UnityWebRequest takes this timeout in seconds.
            req.timeout = 10;

            yield return req.SendWebRequest();

            // Any other result, including an HTTP error status, falls through to the checks below
            // and ends in onError.
            if (req.result == UnityWebRequest.Result.Success)
            {
                onOk?.Invoke(req.downloadHandler.text);
                yield break;
            }

            // A 401 on any path but /login means the stored token was refused, so the session is
            // dropped and AuthChanged fires. A 401 from /login only means wrong credentials.
            if (req.responseCode == 401 && path != "/login") ClearAuth();
            if (req.responseCode == 426) ReportUpdateRequired(req.downloadHandler.text);

            onError?.Invoke(DescribeError(req));
        }

        /// <summary>
        /// 426 from any endpoint means this build is too old for the server.
        /// Whatever the body says, the update is marked as required.
        /// </summary>
        private void ReportUpdateRequired(string json)
        {
            // Starting from null means a body that does not parse still yields a notice. In that
            // notice every field keeps its default and only update_required is set.
            VersionResponse response = null;
            try
            {
                response = JsonUtility.FromJson<VersionResponse>(json);
            }
            catch (ArgumentException)
            {
                // Not our JSON: fall back to a bare notice.
            }

            response ??= new VersionResponse();
            response.update_required = true;
            UpdateRequired?.Invoke(response);
        }

        private string DescribeError(UnityWebRequest req)
        {
            // A response code of 0 means no HTTP response came back at all, so the message names
            // the base URL that was tried.
            if (req.responseCode == 0)
                return "Can't reach the server at " + BaseUrl + ". Is `php artisan serve` running?";
            // A 401 from /login is a wrong email or password: the server's message says so below.
            if (req.responseCode == 401 && !req.url.EndsWith("/login"))
                return "Session expired. Please log in again.";

            // Otherwise the server's message field is preferred. A body that is not JSON or has no
            // message falls back to the status line, for example Server error (HTTP 500).
            try
            {
                ErrorResponse err = JsonUtility.FromJson<ErrorResponse>(req.downloadHandler.text);
                if (!string.IsNullOrEmpty(err?.message)) return err.message;
            }
            catch (ArgumentException)
            {
            }
            return $"Server error (HTTP {req.responseCode}).";
        }

        private void StoreAuth(AuthResponse auth)
        {
            Token = auth.token;
            // A reply without a user object stores an empty username rather than null.
            Username = auth.user?.name ?? "";
            PlayerPrefs.SetString(TokenKey, Token);
            PlayerPrefs.SetString(UsernameKey, Username);
            PlayerPrefs.Save();
            AuthChanged?.Invoke();
        }

        private void ClearAuth()
        {
            // The early return stops repeated 401s, or a logout while already logged out, from
            // raising AuthChanged again.
            if (!IsLoggedIn) return;
            Token = "";
            Username = "";
            PlayerPrefs.DeleteKey(TokenKey);
            PlayerPrefs.DeleteKey(UsernameKey);
            PlayerPrefs.Save();
            AuthChanged?.Invoke();
        }
    }
}
