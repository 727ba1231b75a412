/*
 * Drives the game's account, cloud-save, leaderboard and update flows end to end against an HTTP
 * server running in the same process. The tests press keys and click buttons through the static
 * harness, then read back drawn labels and boxes. Every test but the last boots with fresh: true,
 * and all but the last point the game at the API URL of their own server. Each test checks both
 * sides: the game's view (ApiClient, UIState, HUD text) and the server's view (stored progress,
 * status codes). The two helpers fill the account form in field order.
 */
using System.Linq;
using KhmerAdventure.Core;
using KhmerAdventure.Data;
using KhmerAdventure.Network;
using KhmerAdventure.Quest;
using KhmerAdventure.UI;
using UnityEngine;
using Xunit;
using static KhmerAdventure.Tests.Harness;

namespace KhmerAdventure.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// The format pattern for form errors wraps the message in a rich-text color tag, so
        /// string.Format gives the exact label text the form draws.
        /// </summary>
        private const string Error = "<color=#ff9a8a>{0}</color>";

        /// <summary>Tab, then the login form: email in the first field, password in the second.</summary>
        private static void LogIn(string email, string password)
        {
            Press("tab");
            // In login mode there is no name field, so the email is field 1 and the password field
            // 2.
            Type(1, email);
            Type(2, password);
            Click("Log in");
            // The login answers, then the cloud save it asks for.
            Frames(1);
        }

        /// <summary>Tab, then the form switched to "Create account", filled in and sent.</summary>
        private static void Register(string name, string email)
        {
            Press("tab");
            // Switching to register mode puts the name field first, which moves email and password
            // to fields 2 and 3.
            Click("New here? Create an account");
            Type(1, name);
            Type(2, email);
            Type(3, "secret");
            // No frames run after the click; callers that need later work, such as the save
            // upload, advance frames themselves.
            Click("Register");
        }

        /// <summary>
        /// Covers the full account cycle: server validation shown in the form, registration that
        /// logs in and closes the panel, logout that the server also honours, a failed then a
        /// correct login, and a restart that keeps the session.
        /// </summary>
        [Fact]
        public void RegisterLogOutAndLogInAgainThroughTheAccountPanelAndTheLoginIsKept()
        {
            using var server = new Server();
            Boot(fresh: true, apiUrl: server.Url);
            Press("tab");
            Assert.Contains("<b>Log in</b>", Texts("Label"));
            Click("New here? Create an account");
            Type(2, "dara@example.com");
            Type(3, "secret");
            // The name field is left empty, so the server's validation message comes back and no
            // login happens.
            Click("Register");
            Assert.Contains(string.Format(Error, "The name field is required."), Texts("Label"));
            Assert.False(ApiClient.Instance.IsLoggedIn);

            Type(1, "Dara");
            Click("Register");
            Assert.True(ApiClient.Instance.IsLoggedIn);
            Assert.False(UIState.PanelOpen);
            Assert.Contains(Texts("Label"), l => l.StartsWith("Dara"));

            // The token is kept before logout so the server can be asked directly afterwards; a
            // 401 shows the token stopped working on the server, not only in the client.
            string token = ApiClient.Instance.Token;
            Press("tab");
            Assert.Contains("Logged in as <b>Dara</b>", Texts("Label"));
            Click("Log out");
            Assert.False(ApiClient.Instance.IsLoggedIn);
            Assert.Equal(401, server.Status("/progress", token));

            // This link switches the still-open form from register mode to login mode.
            Click("I already have an account");
            Type(1, "dara@example.com");
            Type(2, "wrong");
            Click("Log in");
            Assert.Contains(string.Format(Error, "These credentials do not match our records."), Texts("Label"));
            Assert.Contains("<b>Log in</b>", Texts("Label"));
            Type(2, "secret");
            Click("Log in");
            Assert.True(ApiClient.Instance.IsLoggedIn);

            // Restart relaunches against the same server URL; the login and the user name must
            // both survive it.
            Restart(server.Url);
            Assert.True(ApiClient.Instance.IsLoggedIn);
            Assert.Equal("Dara", ApiClient.Instance.Username);
            Assert.Contains(Texts("Label"), l => l.StartsWith("Dara"));
        }

        /// <summary>
        /// The account already holds a version 2 save with coins, a position and a completed quest,
        /// and logging in must load it in place of the fresh local game.
        /// </summary>
        [Fact]
        public void AtLoginAServerSaveWithProgressIsAdoptedAndLaterChangesArePushed()
        {
            using var server = new Server();
            string token = server.Register("Dara", "dara@example.com", "secret");
            server.PutProgress(token, "{\"version\":2,\"coins\":40,\"player_x\":5,\"player_y\":-6," +
                                      "\"quests\":[{\"id\":\"lotus_offering\",\"state\":\"completed\"}]}");
            Boot(fresh: true, apiUrl: server.Url);
            LogIn("dara@example.com", "secret");
            Assert.Equal(40, GameSession.Instance.Data.coins);
            Assert.Equal(new Vector2(5f, -6f), PlayerAt);
            Assert.Contains("Welcome back, Dara!", Texts("Box"));

            QuestManager.Instance.Accept(GameDatabase.Quest("palm_sugar_sweets"));
            // This counts quests in the server's copy: one (the completed lotus quest) before the
            // push, and two once the newly accepted quest has arrived.
            bool Pushed() => server.GetProgress(token).RootElement.GetProperty("quests").GetArrayLength() == 2;
            // The push is delayed rather than sent on the change: nothing has arrived after 30
            // frames, but it has after 70 in total.
            Frames(30);
            Assert.False(Pushed());
            Frames(40);
            Assert.True(Pushed());
            Press("tab");
            Assert.Contains(Texts("Label"), l => l.StartsWith("Cloud saved at "));
        }

        [Fact]
        public void AnAccountWithoutASaveReceivesTheLocalOne()
        {
            using var server = new Server();
            Boot(fresh: true, apiUrl: server.Url);
            // Coins are set locally before registering. The new account has no save, so the local
            // one is uploaded, and two frames let that upload land.
            GameSession.Instance.Data.coins = 7;
            Register("Bora", "bora@example.com");
            Frames(2);
            Assert.Equal(7, server.GetProgress(ApiClient.Instance.Token).RootElement.GetProperty("coins").GetInt32());
        }

        /// <summary>
        /// With no scores the board shows its empty and logged-out hints. After a refresh the
        /// 120-coin account ranks above the 50-coin one. Rows are read as label triples of rank,
        /// name and coins, starting at the first "#1".
        /// </summary>
        [Fact]
        public void LShowsTheLeaderboardWithTheOwnRowMarkedAndRefreshFetchesAgain()
        {
            using var server = new Server();
            Boot(fresh: true, apiUrl: server.Url);
            Press("l");
            Assert.Contains("No scores yet. Finish a quest to be the first!", Texts("Label"));
            Assert.Contains("Log in (Tab) to put your score on the board.", Texts("Label"));

            // Scores are seeded after the board is already open, so only Refresh can bring them
            // in.
            server.PutProgress(server.Register("Sok", "sok@example.com", "pw"), "{\"coins\":120}");
            server.PutProgress(server.Register("Dara", "dara@example.com", "pw"), "{\"coins\":50}");
            Click("Refresh");
            var labels = Texts("Label");
            Assert.Equal(new[] { "#1", "Sok", "120 coins", "#2", "Dara", "50 coins" },
                         labels.SkipWhile(l => l != "#1").Take(6));
            Click("Close");

            // Once logged in, the player's own row is drawn inside a color tag while other names
            // stay plain.
            LogIn("dara@example.com", "pw");
            Press("l");
            Assert.Contains("<color=#ffd75e>Dara</color>", Texts("Label"));
            Assert.Contains("Sok", Texts("Label"));
        }

        /// <summary>
        /// A latest version above the game's own, with no minimum, makes the update optional. The
        /// panel opens after one frame, Download prints the link it opens, and Later dismisses it
        /// and gives movement back.
        /// </summary>
        [Fact]
        public void ANewerOptionalVersionOpensTheUpdatePanelOnceWithLaterAndDownloadOpensTheLink()
        {
            using var server = new Server("--latest_version", "1.1.0", "--download_url", "https://downloads.example.com/game-1.1.0.zip");
            Boot(fresh: true, apiUrl: server.Url);
            Frames(1);
            Assert.Contains("<b>Update available</b>", Texts("Label"));
            Assert.Equal(new[] { "Download", "Later" }, Texts("Button"));
            Assert.Contains("[open] https://downloads.example.com/game-1.1.0.zip", Printed(() => Click("Download")));

            Click("Later");
            Assert.False(UIState.PanelOpen);
            Hold("d", 20);
            Assert.NotEqual(GameSession.SpawnPoint, PlayerAt);
        }

        [Fact]
        public void ARequiredVersionBlocksPlayAndOffersOnlyDownloadAndQuit()
        {
            // A minimum version above the game's own makes the update required. Escape neither
            // closes the panel nor frees movement, and only Quit ends the run.
            using var server = new Server("--latest_version", "1.2.0", "--min_version", "1.1.0");
            Boot(fresh: true, apiUrl: server.Url);
            Frames(1);
            Assert.Contains("<b>Update required</b>", Texts("Label"));
            Assert.Equal(new[] { "Download", "Quit" }, Texts("Button"));

            Press("escape");
            Hold("d", 20);
            Assert.Contains("<b>Update required</b>", Texts("Label"));
            Assert.Equal(GameSession.SpawnPoint, PlayerAt);

            Click("Quit");
            Assert.True(Engine.HasQuit);
        }

        [Fact]
        public void A426OnALaterRequestMakesTheUpdateRequiredAndPausesCloudSaves()
        {
            // There is no using block here, because this server is disposed partway through and
            // replaced on the same port.
            var server = new Server();
            int port = server.Port;
            Boot(fresh: true, apiUrl: server.Url);
            Register("Dara", "dara@example.com");
            Assert.False(UpdateChecker.Instance.UpdateRequired);
            // The HUD disabled and enabled again still hears the 426.
            var hud = UnityEngine.Object.FindAnyObjectByType<GameHud>().gameObject;
            hud.SetActive(false);
            hud.SetActive(true);

            // The server is upgraded while the game runs.
            server.Dispose();
            // On the same port, the game's stored API URL now reaches a server that demands a
            // newer version. The leaderboard request sent by L is the later request that gets
            // refused.
            using var upgraded = new Server(port, "--latest_version", "1.1.0", "--min_version", "1.1.0");
            Press("l");
            Frames(1);
            Assert.True(UpdateChecker.Instance.UpdateRequired);
            Assert.Contains("<b>Update required</b>", Texts("Label"));
            // Once the update is required, cloud sync stops and reports the pause in its status.
            Assert.Equal("Cloud save paused: please update the game.", CloudSync.Instance.Status);
        }

        [Fact]
        public void WithNoServerTheGameStillPlaysAndTheAccountFormSaysSo()
        {
            // With no apiUrl given, the login fails to connect, and the error names the harness's
            // NoServer address.
            Boot(fresh: true);
            LogIn("dara@example.com", "secret");
            Assert.Contains(string.Format(Error, $"Can't reach the server at {NoServer}. Is `php artisan serve` running?"),
                            Texts("Label"));
            // The failed connection must not block play: after the panel closes, the player can
            // still walk.
            Press("escape");
            Hold("d", 20);
            Assert.NotEqual(GameSession.SpawnPoint, PlayerAt);
        }
    }
}
