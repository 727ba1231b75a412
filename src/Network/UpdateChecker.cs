using System;
using KhmerAdventure.Core;
using UnityEngine;

namespace KhmerAdventure.Network
{
    /// <summary>
    /// Checks the server for a newer build at startup, and listens for any
    /// request the server rejects because this build is too old.
    /// Updating is manual: the player is sent to the download.
    /// </summary>
    public class UpdateChecker : MonoBehaviour
    {
        public static UpdateChecker Instance { get; private set; }

        /// <summary>Null until the server has answered.</summary>
        public VersionResponse Info { get; private set; }

        public bool UpdateAvailable => Info != null && Info.update_available;
        /// <summary>
        /// False until an answer arrives. CloudSync stops pushing while this is true.
        /// </summary>
        public bool UpdateRequired => Info != null && Info.update_required;

        /// <summary>Where to send the player: the direct download if the server
        /// gave one, otherwise the download page.</summary>
        public string DownloadUrl => string.IsNullOrEmpty(Info?.download_url) ? Info?.download_page : Info.download_url;

        /// <summary>Fires when Info arrives, so the UI can show itself.</summary>
        public event Action Changed;

        private ApiClient api;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            api = ApiClient.Instance;

            // 426 from any request means this build is too old.
            api.UpdateRequired += Apply;
            // Subscribed before the check, so a 426 on the check itself still reaches Apply. It
            // arrives through UpdateRequired as well as the logged error.
            api.CheckVersion(Apply, error => Debug.Log("Update check skipped: " + error));
        }

        private void OnDestroy()
        {
            if (api != null) api.UpdateRequired -= Apply;
        }

        private void Apply(VersionResponse info)
        {
            // The latest answer wins. A later 426 overwrites the startup result.
            Info = info;
            Changed?.Invoke();
        }

        public void OpenDownload()
        {
            // If the server gave neither link, nothing opens.
            if (!string.IsNullOrEmpty(DownloadUrl)) Application.OpenURL(DownloadUrl);
        }
    }
}
