/*
 * Plain data shapes that JsonUtility maps to and from the server's JSON by field name. That is why
 * the fields use the server's lowercase, underscored keys, and a missing key leaves its field at
 * the default.
 */
using System;

namespace KhmerAdventure.Network
{
    // JsonUtility needs [Serializable] classes with public fields; named to mirror the server.
    [Serializable] internal class AuthRequest { public string name, email, password; }
    [Serializable] internal class AuthResponse { public string token; public ApiUser user; }

    [Serializable] public class ApiUser { public int id; public string name, email; }

    [Serializable] internal class ErrorResponse { public string message; }

    /// <summary>
    /// A reply without entries leaves this null, and GetLeaderboard substitutes an empty array.
    /// </summary>
    [Serializable] internal class LeaderboardResponse { public LeaderboardEntry[] entries; }
    [Serializable] public class LeaderboardEntry { public int rank; public string name; public int coins; }

    [Serializable]
    public class VersionResponse
    {
        public string latest_version;
        public string min_version;
        public bool update_available;
        /// <summary>
        /// ReportUpdateRequired forces this to true on any 426, whatever the body held.
        /// </summary>
        public bool update_required;
        public string release_notes;
        public string download_page;
        public string download_url;
    }
}
