using KhmerAdventure.Core;
using UnityEngine;

namespace KhmerAdventure.Network
{
    /// <summary>
    /// Keeps a logged-in player's progress on the server.
    ///  - On login: adopt the server copy if it has one, otherwise upload this save.
    ///  - Afterwards: push (debounced) whenever local progress changes.
    /// Offline (or logged out) the game keeps using its local save file.
    /// </summary>
    public class CloudSync : MonoBehaviour
    {
        public static CloudSync Instance { get; private set; }

        /// <summary>Shown in the Login panel so the player can see what is happening.</summary>
        public string Status { get; private set; } = "Playing offline";

        /// <summary>
        /// Each change moves the push 1 s later, so a burst of changes becomes one push 1 s after
        /// the last.
        /// </summary>
        private const float PushDelay = 1f;       // coalesce bursts of changes
        private const float PeriodicPush = 30f;   // safety net while playing
        private const float RetryDelay = 10f;     // offline retry back-off

        private ApiClient api;
        private GameSession session;
        private bool dirty;
        private bool busy;
        private float nextPush;
        private float nextPeriodic;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            api = ApiClient.Instance;
            session = GameSession.Instance;
            session.Changed += MarkDirty;
            api.AuthChanged += OnAuthChanged;

            // A token restored from PlayerPrefs counts as logged in, so the server copy is fetched
            // at startup.
            if (api.IsLoggedIn) PullAfterLogin();
        }

        private void OnDestroy()
        {
            if (session != null) session.Changed -= MarkDirty;
            if (api != null) api.AuthChanged -= OnAuthChanged;
        }

        private void Update()
        {
            // busy allows one request at a time. Changes made meanwhile set dirty and go out after
            // it finishes.
            if (!api.IsLoggedIn || busy) return;

            // This build is too old for the server: don't push.
            if (UpdateChecker.Instance.UpdateRequired)
            {
                Status = "Cloud save paused: please update the game.";
                return;
            }

            // nextPeriodic starts at 0, so the first idle frame after login also marks the save
            // dirty.
            if (Time.unscaledTime >= nextPeriodic)
            {
                nextPeriodic = Time.unscaledTime + PeriodicPush;
                dirty = true;
            }

            if (dirty && Time.unscaledTime >= nextPush) Push();
        }

        private void OnAuthChanged()
        {
            if (api.IsLoggedIn)
                PullAfterLogin();
            else
                Status = "Playing offline";
        }

        private void MarkDirty()
        {
            dirty = true;
            nextPush = Time.unscaledTime + PushDelay;
        }

        private void PullAfterLogin()
        {
            busy = true;
            Status = "Loading cloud save...";
            api.GetProgress(
                server =>
                {
                    busy = false;
                    // The server copy replaces the local save whole. Local progress is kept only
                    // when the account has none.
                    if (server.HasProgress)
                    {
                        session.Replace(server);
                        Status = "Loaded cloud save";
                        Notifications.Post($"Welcome back, {api.Username}!");
                    }
                    else
                    {
                        dirty = true;
                        // 0 makes the next Update push at once.
                        nextPush = 0f; // first upload: don't wait
                        Status = "Uploading this save to your account...";
                    }
                },
                error => { busy = false; Status = error; });
        }

        private void Push()
        {
            busy = true;
            // Cleared before sending, so changes made while the request is in flight mark it dirty
            // again.
            dirty = false;
            // Taken just before serializing, so the upload holds the current spot.
            session.CapturePlayerPosition();
            api.PutProgress(session.Data, () =>
            {
                busy = false;
                Status = $"Cloud saved at {System.DateTime.Now:HH:mm:ss}";
            },
            error =>
            {
                busy = false;
                // After a logout mid-request nothing is retried.
                dirty = api.IsLoggedIn; // try again later if logged in
                nextPush = Time.unscaledTime + RetryDelay;
                Status = error;
            });
        }
    }
}
