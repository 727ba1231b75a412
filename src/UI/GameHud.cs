/*
 * Draws the whole in-game HUD with Unity's immediate-mode GUI, laid out in units of a
 * 720-unit-tall screen and scaled to the real one. Each frame it draws floating world markers, the
 * coin and quest bar, toasts, the dialogue box and at most one modal panel. Keyboard shortcuts in
 * Update and buttons in the panels all switch panels through Open, which also keeps
 * UIState.PanelOpen in step so gameplay code can ask BlocksGameplay. Toasts come in through
 * Notifications.Posted, and UpdateChecker.Changed can force the update panel open. While an update
 * is required, Update returns early, so no key can close that panel.
 */
using KhmerAdventure.Core;
using KhmerAdventure.Data;
using KhmerAdventure.Inventory;
using KhmerAdventure.NPC;
using KhmerAdventure.Player;
using KhmerAdventure.Quest;
using KhmerAdventure.World;
using KhmerAdventure.Network;
using UnityEngine;
using UnityEngine.InputSystem;

namespace KhmerAdventure.UI
{
    public class GameHud : MonoBehaviour
    {
        /// <summary>
        /// All layout is in these reference units. On a 1920x1080 screen the scale is 1.5, so the
        /// usable width is 1280 units.
        /// </summary>
        private const float ReferenceHeight = 720f;

        /// <summary>
        /// Only one panel shows at a time. None means no modal screen is up.
        /// </summary>
        private enum Panel { None, Menu, Inventory, Account, Leaderboard, Update }

        public PlayerInteractor Interactor;
        public SpriteFactory Art;

        /// <summary>
        /// Change this only through Open, so that UIState.PanelOpen stays in sync with it.
        /// </summary>
        private Panel panel;
        private bool registerMode;
        /// <summary>
        /// Immediate-mode text fields return the edited string every frame, so the form values have
        /// to live in fields between frames.
        /// </summary>
        private string formName = "", formEmail = "", formPassword = "";
        private string formStatus = "";
        /// <summary>
        /// Set while a login or register call is pending. It disables the submit and mode-toggle
        /// buttons, and both callbacks clear it.
        /// </summary>
        private bool requestInFlight;
        /// <summary>
        /// Holds the last fetched list. DrawLeaderboard hides it whenever leaderboardStatus is
        /// non-empty.
        /// </summary>
        private LeaderboardEntry[] leaderboard;
        private string leaderboardStatus = "";
        /// <summary>
        /// An optional update prompts only once per HUD instance, while a required one ignores this
        /// flag.
        /// </summary>
        private bool updatePrompted;

        private static UpdateChecker Updates => UpdateChecker.Instance;
        private static bool UpdateRequired => Updates.UpdateRequired;

        private void OnEnable()
        {
            Notifications.Posted += AddToast;
            // Subscribed on each enable, since OnDisable removes it. The checker may be gone, so
            // both are guarded.
            if (Updates != null) Updates.Changed += OnUpdateInfo;
        }
        private void OnDisable()
        {
            Notifications.Posted -= AddToast;
            if (Updates != null) Updates.Changed -= OnUpdateInfo;
        }

        /// <summary>
        /// Expiry uses unscaled time, so toasts still fade while the time scale is zero. At most
        /// four are kept: posting a fifth drops the oldest at index 0.
        /// </summary>
        private void AddToast(string text)
        {
            toasts.Add((text, Time.unscaledTime + 3.0f));
            if (toasts.Count > 4) toasts.RemoveAt(0);
        }

        /// <summary>
        /// A required update reopens the panel on every change event. An available one does so only
        /// the first time.
        /// </summary>
        private void OnUpdateInfo()
        {
            if (UpdateRequired || (Updates.UpdateAvailable && !updatePrompted))
            {
                updatePrompted = true;
                Open(Panel.Update);
            }
        }
        private void Update()
        {
            // Expired toasts are pruned before the early return, so they still disappear while
            // play is blocked.
            toasts.RemoveAll(t => t.expiresAt < Time.unscaledTime);

            if (UpdateRequired) return; // nothing else may take the game until it is fixed

            bool typing = GUIUtility.keyboardControl != 0;
            var keyboard = Keyboard.current;
            if (keyboard == null) return;

            if (keyboard.escapeKey.wasPressedThisFrame)
            {
                // Escape opens the menu only from no panel. From any other panel, such as
                // Inventory, it closes to None.
                Open(panel == Panel.None ? Panel.Menu : Panel.None);
            }
            else if (!typing && keyboard.tabKey.wasPressedThisFrame)
            {
                // The other keys toggle their own panel, or switch straight to it from a different
                // one.
                Open(panel == Panel.Account ? Panel.None : Panel.Account);
            }
            else if (!typing && keyboard.lKey.wasPressedThisFrame)
            {
                Open(panel == Panel.Leaderboard ? Panel.None : Panel.Leaderboard);
            }
            else if (!typing && keyboard.iKey.wasPressedThisFrame)
            {
                Open(panel == Panel.Inventory ? Panel.None : Panel.Inventory);
            }
        }

        /// <summary>
        /// Plays a sound only on a real change. It drops text-field focus so the typing check
        /// starts clear in the next panel, clears any form status, and refetches the leaderboard
        /// every time that panel opens.
        /// </summary>
        private void Open(Panel next)
        {
            if (next != panel) Audio.AudioManager.Play(next == Panel.None ? Audio.Sfx.UiClose : Audio.Sfx.UiOpen);
            panel = next;
            UIState.PanelOpen = panel != Panel.None;
            GUIUtility.keyboardControl = 0;
            formStatus = "";
            if (panel == Panel.Leaderboard) RefreshLeaderboard();
        }

        /// <summary>
        /// A non-empty status hides the list. Success clears the status unless the list is empty,
        /// and a failure shows the error text in place of the list.
        /// </summary>
        private void RefreshLeaderboard()
        {
            leaderboardStatus = "Loading...";
            ApiClient.Instance.GetLeaderboard(entries =>
            {
                leaderboard = entries;
                leaderboardStatus = entries.Length == 0 ? "No scores yet. Finish a quest to be the first!" : "";
            }, error => leaderboardStatus = error);
        }

        private void OnGUI()
        {
            EnsureStyles();
            float scale = Screen.height / ReferenceHeight;
            // Everything drawn after this is scaled, so every Rect below is in reference units.
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1));
            // A wider screen gives more reference width, while the height stays 720.
            float w = Screen.width / scale;
            float h = ReferenceHeight;

            // Later calls draw on top. The modal panels come after the bar and dialogue so that
            // their full-screen dimming covers them.
            DrawWorldLabels(scale);
            DrawTopBar(w);
            DrawToasts(w);
            // Builds that are not production show the environment name and API base address.
            if (!GameEnvironment.IsProduction)
            {
                GUI.Label(new Rect(14, 80, 420, 22), $"<color=#ffb347><b>{GameEnvironment.Name.ToUpperInvariant()}</b></color> · {ApiClient.Instance.BaseUrl}", small);
            }
            DrawDialogue(w, h);

            switch (panel)
            {
                case Panel.Menu: DrawMenu(w, h); break;
                case Panel.Inventory: DrawInventory(w, h); break;
                case Panel.Account: DrawAccount(w, h); break;
                case Panel.Leaderboard: DrawLeaderboard(w, h); break;
                case Panel.Update: DrawUpdate(w, h); break;
            }

            GUI.Label(new Rect(12, h - 28, w - 24, 22), "WASD / Arrows: move    E / Space: talk    I: inventory    Tab: account    L: leaderboard    Esc: menu", small);
        }

        private void DrawWorldLabels(float scale)
        {
            var cam = Camera.main;
            if (cam == null) return;

            // Floating markers over interactables that have one.
            foreach (var interactable in Interactable.All)
            {
                if (string.IsNullOrEmpty(interactable.Marker)) continue;
                // All markers share one sine phase, so they bob together between 0.17 and 0.33
                // units above their anchor.
                Vector2 position = ToGui(cam, interactable.LabelAnchor + Vector3.up * (0.25f + Mathf.Sin(Time.time * 4f) * 0.08f), scale);
                GUI.Label(new Rect(position.x - 20, position.y - 30, 40, 40), interactable.Marker, marker);
            }

            // "Press E" bubble above whatever the player can talk to.
            var target = Interactor != null ? Interactor.Current : null;
            // The talk prompt hides while a panel or dialogue is open, matching when gameplay is
            // blocked.
            if (target != null && !UIState.BlocksGameplay)
            {
                Vector2 position = ToGui(cam, target.LabelAnchor, scale);
                string text = $"[E] {target.Prompt}";
                Vector2 size = bubble.CalcSize(new GUIContent(text));
                // The bubble is centred horizontally, with its bottom edge on the anchor point.
                GUI.Box(new Rect(position.x - size.x / 2, position.y - size.y, size.x, size.y), text, bubble);
            }
        }

        /// <summary>
        /// Screen coordinates start at the bottom left and GUI coordinates at the top left, so y is
        /// flipped and then divided by the scale. At scale 1.5 on a 1080-pixel screen, the point
        /// (960, 810) maps to (640, 180).
        /// </summary>
        private static Vector2 ToGui(Camera cam, Vector3 world, float scale)
        {
            Vector3 screen = cam.WorldToScreenPoint(world);
            return new Vector2(screen.x / scale, (Screen.height - screen.y) / scale);
        }

        private void DrawTopBar(float w)
        {
            var session = GameSession.Instance;
            var quests = QuestManager.Instance;

            // Coins + who is playing.
            GUI.DrawTexture(new Rect(12, 12, 190, 64), panelTex);
            GUI.Label(new Rect(24, 16, 180, 30), $"<color=#ffd75e>{session.Data.coins}</color> coins", title);
            var api = ApiClient.Instance;
            string who = api.IsLoggedIn ? api.Username : "Guest";
            // The "saved" note shows for 1.5 seconds after LastSavedAt, compared against unscaled
            // time.
            bool justSaved = Time.unscaledTime - session.LastSavedAt < 1.5f;
            GUI.Label(new Rect(24, 48, 180, 22), justSaved ? $"{who} · saved" : who, small);

            // Active quest tracker, top right, one per tracked quest.
            float x = w - 380f - 12f;
            float top = 12f;
            foreach (var quest in quests.Tracked)
            {
                GUI.DrawTexture(new Rect(x, top, 380, 64), panelTex);
                GUI.Label(new Rect(x + 12, top + 4, 356, 26), "<b>" + quest.title + "</b>", label);
                GUI.Label(new Rect(x + 12, top + 30, 356, 26), quests.TrackerText(quest), small);

                if (quests.StateOf(quest) == QuestState.Active)
                {
                    // Example: 2 of 5 gives 0.4, so the gold bar is 142.4 units wide. The bar is
                    // drawn only for active quests.
                    float progress = (float)quests.Have(quest) / quest.objective.count;
                    GUI.DrawTexture(new Rect(x + 12, top + 54, 356, 4), panelTex);
                    GUI.DrawTexture(new Rect(x + 12, top + 54, 356 * progress, 4), barTex);
                }
                top += 70f;
            }

            // If top is still at its start value, no tracked quest was drawn, so a placeholder
            // card is shown instead.
            if (top == 12f)
            {
                GUI.DrawTexture(new Rect(x, top, 380, 64), panelTex);
                GUI.Label(new Rect(x + 12, top + 4, 356, 26), "<b>No quest right now</b>", label);
                GUI.Label(new Rect(x + 12, top + 30, 356, 26), quests.AllCompleted ? "All quests complete! More adventures soon." : "Explore the village and talk to people", small);
            }
        }

        private void DrawToasts(float w)
        {
            for (int i = 0; i < toasts.Count; i++)
            {
                var content = new GUIContent(toasts[i].text);
                Vector2 size = toast.CalcSize(content);
                // Toasts are centred and stack down from y 90, each one spaced by its own height
                // plus 6.
                GUI.Box(new Rect((w - size.x) / 2, 90 + i * (size.y + 6), size.x, size.y), content, toast);
            }
        }

        private void DrawDialogue(float w, float h)
        {
            var dialogue = DialogueController.Instance;
            if (dialogue == null || !dialogue.IsOpen) return;

            // The box is capped at 760 units wide and keeps a 20-unit margin on narrow screens.
            float bw = Mathf.Min(760f, w - 40f);
            Rect box = new Rect((w - bw) / 2, h - 200, bw, 150);
            GUI.DrawTexture(box, panelTex);
            GUI.Label(new Rect(box.x + 20, box.y + 12, bw - 40, 28), $"<color=#ffd75e><b>{dialogue.Speaker}</b></color>", label);
            GUI.Label(new Rect(box.x + 20, box.y + 44, bw - 40, 80), dialogue.VisibleText, dialogueText);
            // The continue hint appears only once the current line has fully shown.
            if (dialogue.LineFinished)
            {
                GUI.Label(new Rect(box.xMax - 150, box.yMax - 30, 140, 22), "[E] continue", small);
            }
        }

        private void DrawMenu(float w, float h)
        {
            Rect box = CenteredPanel(w, h, 320, 398, "Paused");
            float y = box.y + 60;

            // Each Button call moves y down 42. Seven buttons from box.y + 60 end at +354, which
            // puts the version label just inside the 398-unit box.
            if (Button(box, ref y, "Resume")) Open(Panel.None);
            if (Button(box, ref y, "Inventory")) Open(Panel.Inventory);
            if (Button(box, ref y, "Account")) Open(Panel.Account);
            if (Button(box, ref y, "Leaderboard")) Open(Panel.Leaderboard);
            if (Button(box, ref y, Audio.AudioManager.Muted ? "Sound: Off  [M]" : "Sound: On  [M]")) Audio.AudioManager.Muted = !Audio.AudioManager.Muted;
            if (Button(box, ref y, "Reset progress"))
            {
                // Progress resets first, then the toast is posted and the menu closes.
                GameSession.Instance.ResetProgress();
                Notifications.Post("Progress reset");
                Open(Panel.None);
            }
            if (Button(box, ref y, "Quit")) QuitGame();

            GUI.Label(new Rect(box.x + 24, y - 6, box.width - 48, 22), $"Version {Application.version}{EnvironmentTag}", small);
        }

        /// <summary>Mark non product builds so nobody mistakes them for the real game.</summary>
        private static string EnvironmentTag =>
            GameEnvironment.IsProduction ? "" : " · " + GameEnvironment.Name.ToUpperInvariant();

        /// <summary>Save before leaving.</summary>
        private static void QuitGame()
        {
            // The local save runs before Quit, because nothing after Application.Quit is relied
            // on.
            GameSession.Instance.SaveLocal();
            Application.Quit();
        }

        private void DrawInventory(float w, float h)
        {
            Rect box = CenteredPanel(w, h, 460, 440, "Inventory");
            float x = box.x + 24;
            float width = box.width - 48;
            float y = box.y + 56;

            if (PlayerInventory.All.Count == 0)
            {
                GUI.Label(new Rect(x, y, width, 60), "Your bag is empty. Help the villagers and you will find things!", small);
            }

            foreach (var stack in PlayerInventory.All)
            {
                // Rows stop once the next one would come within 64 units of the bottom, leaving
                // room for Close. With a 440-unit box, rows fit at +56 through +280, so only five
                // stacks show and there is no scrolling.
                if (y + 56 > box.yMax - 64) break;
                var item = GameDatabase.Item(stack.item_id);
                // With no SpriteFactory assigned, the icon box is drawn empty.
                var icon = Art != null ? Art.ItemIcon(item.icon) : null;

                Rect iconBox = new Rect(x, y + 4, 40, 40);
                GUI.DrawTexture(iconBox, panelTex);
                if (icon != null) DrawSprite(iconBox, icon);

                // The quantity appears only for stacks of more than one.
                GUI.Label(new Rect(x + 40 + 12, y, width - 40 - 12, 26), stack.qty > 1 ? $"<b>{item.name}</b>  <color=#ffd75e>x{stack.qty}</color>" : "<b>" + item.name + "</b>", label);
                GUI.Label(new Rect(x + 40 + 12, y + 24, width - 40 - 12, 26), item.description, small);
                y += 56;
            }

            if (GUI.Button(new Rect(x, box.yMax - 52, width, 34), "Close")) Open(Panel.None);
        }

        /// <summary>
        /// Sprites can sit inside a larger atlas, so their pixel rect is turned into 0 to 1 UVs.
        /// The fit keeps the aspect ratio within a 3-unit inset: a 32x16 sprite in a 40x40 box gets
        /// fit = min(34/32, 34/16) = 1.0625 and draws at 34x17, centred.
        /// </summary>
        private static void DrawSprite(Rect r, Sprite sprite)
        {
            var texture = sprite.texture;
            var src = sprite.textureRect;
            Rect uv = new Rect(src.x / texture.width, src.y / texture.height, src.width / texture.width, src.height / texture.height);
            float fit = Mathf.Min((r.width - 6) / src.width, (r.height - 6) / src.height);
            float dw = src.width * fit, dh = src.height * fit;
            GUI.DrawTextureWithTexCoords(new Rect(r.x + (r.width - dw) / 2, r.y + (r.height - dh) / 2, dw, dh), texture, uv);
        }

        private void DrawAccount(float w, float h)
        {
            var api = ApiClient.Instance;
            // Logged in, the panel is shorter because no form is shown.
            Rect box = CenteredPanel(w, h, 400, api.IsLoggedIn ? 240 : 360, api.IsLoggedIn ? "Account" : (registerMode ? "Create account" : "Log in"));
            float x = box.x + 24;
            float width = box.width - 48;
            float y = box.y + 56;

            if (api.IsLoggedIn)
            {
                GUI.Label(new Rect(x, y, width, 26), $"Logged in as <b>{api.Username}</b>", label);
                y += 32;
                GUI.Label(new Rect(x, y, width, 44), CloudSync.Instance.Status, small);
                y += 50;
                if (GUI.Button(new Rect(x, y, width, 34), "Log out"))
                {
                    api.Logout();
                    Notifications.Post("Logged out. Progress is still saved on this device.");
                }
                y += 42;
                if (GUI.Button(new Rect(x, y, width, 34), "Close")) Open(Panel.None);
                // Returns here so the login form is not drawn under the account details.
                return;
            }

            if (registerMode)
            {
                GUI.Label(new Rect(x, y, width, 22), "Player name", small);
                y += 22;
                // The text limits are 32, 255 and 64 characters for name, email and password.
                formName = GUI.TextField(new Rect(x, y, width, 28), formName, 32);
                y += 36;
            }
            GUI.Label(new Rect(x, y, width, 22), "Email", small);
            y += 22;
            formEmail = GUI.TextField(new Rect(x, y, width, 28), formEmail, 255);
            y += 36;
            GUI.Label(new Rect(x, y, width, 22), "Password", small);
            y += 22;
            formPassword = GUI.PasswordField(new Rect(x, y, width, 28), formPassword, '*', 64);
            y += 40;

            // This disables both the submit and the mode-toggle buttons while a request is
            // pending. It is reset afterwards so that later frames and controls stay enabled.
            GUI.enabled = !requestInFlight;
            if (GUI.Button(new Rect(x, y, width, 34), registerMode ? "Register" : "Log in"))
            {
                SubmitAccountForm();
            }
            y += 40;
            if (GUI.Button(new Rect(x, y, width, 26), registerMode ? "I already have an account" : "New here? Create an account", small))
            {
                registerMode = !registerMode;
                // Switching modes clears the status but keeps what was typed.
                formStatus = "";
            }
            GUI.enabled = true;
            y += 30;
            GUI.Label(new Rect(x, y, width, 44), formStatus, small);
        }

        /// <summary>
        /// Name and email are trimmed, but the password is sent as typed, and login ignores the
        /// name. On success the password is cleared and the panel closes, with Open clearing the
        /// status. On failure the fields stay and the error shows in red.
        /// </summary>
        private void SubmitAccountForm()
        {
            requestInFlight = true;
            formStatus = "Contacting server...";
            if (registerMode)
            {
                ApiClient.Instance.Register(formName.Trim(), formEmail.Trim(), formPassword,
                    () => { requestInFlight = false; formPassword = ""; Open(Panel.None); },
                    error => { requestInFlight = false; formStatus = "<color=#ff9a8a>" + error + "</color>"; });
            }
            else
            {
                ApiClient.Instance.Login(formEmail.Trim(), formPassword,
                    () => { requestInFlight = false; formPassword = ""; Open(Panel.None); },
                    error => { requestInFlight = false; formStatus = "<color=#ff9a8a>" + error + "</color>"; });
            }
        }

        private void DrawLeaderboard(float w, float h)
        {
            Rect box = CenteredPanel(w, h, 420, 470, "Leaderboard");
            float x = box.x + 24;
            float width = box.width - 48;
            float y = box.y + 56;

            // The status text takes precedence: the list shows only when the status is empty and a
            // list has arrived.
            if (!string.IsNullOrEmpty(leaderboardStatus))
            {
                GUI.Label(new Rect(x, y, width, 60), leaderboardStatus, small);
            }
            else if (leaderboard != null)
            {
                var api = ApiClient.Instance;
                foreach (var entry in leaderboard)
                {
                    // The player's own row is found by comparing names with the logged-in
                    // username.
                    bool me = entry.name == api.Username;
                    string row = me ? $"<color=#ffd75e>{entry.name}</color>" : entry.name;
                    GUI.Label(new Rect(x, y, 40, 26), $"#{entry.rank}", label);
                    GUI.Label(new Rect(x + 50, y, width - 160, 26), row, label);
                    GUI.Label(new Rect(x + width - 110, y, 110, 26), $"{entry.coins} coins", label);
                    y += 30;
                }
            }

            if (!ApiClient.Instance.IsLoggedIn)
            {
                GUI.Label(new Rect(x, box.yMax - 92, width, 22), "Log in (Tab) to put your score on the board.", small);
            }
            if (GUI.Button(new Rect(x, box.yMax - 64, width / 2 - 4, 34), "Refresh")) RefreshLeaderboard();
            if (GUI.Button(new Rect(x + width / 2 + 4, box.yMax - 64, width / 2 - 4, 34), "Close")) Open(Panel.None);
        }

        /// <summary>Tells the player a newer build is out; blocks play when this one is too old to connect.</summary>
        private void DrawUpdate(float w, float h)
        {
            // The required flag is read once so the heading, message and buttons all agree within
            // a frame.
            bool required = UpdateRequired;
            var info = Updates.Info;
            Rect box = CenteredPanel(w, h, 440, 320, required ? "Update required" : "Update available");
            float x = box.x + 24;
            float width = box.width - 48;
            float y = box.y + 56;

            GUI.Label(new Rect(x, y, width, 50),
                $"Version <color=#ffd75e>{info.latest_version}</color> is out. You have {Application.version}.", label);
            y += 56;

            string message = required
                ? "This version can no longer connect to the server. Please download the new version to keep playing."
                : (string.IsNullOrEmpty(info.release_notes) ? "Download it to get the latest fixes and content." : info.release_notes);
            GUI.Label(new Rect(x, y, width, 110), message, small);

            if (GUI.Button(new Rect(x, box.yMax - 52, width / 2 - 4, 34), "Download"))
            {
                // Download leaves the panel open, so a required update still blocks play
                // afterwards.
                Updates.OpenDownload();
            }
            if (required)
            {
                // There is no leaving this: do not let the player carry on on a broken build.
                if (GUI.Button(new Rect(x + width / 2 + 4, box.yMax - 52, width / 2 - 4, 34), "Quit")) QuitGame();
            }
            else if (GUI.Button(new Rect(x + width / 2 + 4, box.yMax - 52, width / 2 - 4, 34), "Later"))
            {
                // updatePrompted is already set, so later change events won't reopen the panel
                // unless the update becomes required.
                Open(Panel.None);
            }
        }

        /// <summary>
        /// Dims the whole screen, then draws the box with the same translucent texture, which makes
        /// it look darker. It returns the box so callers can lay out inside it.
        /// </summary>
        private Rect CenteredPanel(float w, float h, float pw, float ph, string heading)
        {
            GUI.DrawTexture(new Rect(0, 0, w, h), panelTex);
            Rect box = new Rect((w - pw) / 2, (h - ph) / 2, pw, ph);
            GUI.DrawTexture(box, panelTex);
            GUI.Label(new Rect(box.x + 24, box.y + 14, box.width - 48, 32), $"<b>{heading}</b>", title);
            return box;
        }

        /// <summary>
        /// Buttons are 34 units high with 8 units between them, and each call moves the caller's y
        /// down.
        /// </summary>
        private static bool Button(Rect panelRect, ref float y, string text)
        {
            bool pressed = GUI.Button(new Rect(panelRect.x + 24, y, panelRect.width - 48, 34), text);
            y += 42;
            return pressed;
        }

        // ---- Styles ------------------------------------------------------

        private GUIStyle label, small, title, bubble, marker, toast, dialogueText;
        /// <summary>
        /// These are 1x1 textures that DrawTexture stretches. They are created once in
        /// EnsureStyles.
        /// </summary>
        private Texture2D panelTex, barTex;
        /// <summary>
        /// Set before the styles are built, so building happens at most once.
        /// </summary>
        private bool stylesReady;
        /// <summary>
        /// Holds each toast's text and its unscaled expiry time, oldest first. Index order is also
        /// the on-screen stacking order.
        /// </summary>
        private readonly System.Collections.Generic.List<(string text, float expiresAt)> toasts = new System.Collections.Generic.List<(string, float)>();

        /// <summary>
        /// GUI.skin can only be read inside OnGUI, so styles are built lazily on the first OnGUI
        /// call and not in Awake or Start.
        /// </summary>
        private void EnsureStyles()
        {
            if (stylesReady) return;
            stylesReady = true;

            panelTex = SolidTexture(new Color(0.08f, 0.06f, 0.05f, 0.72f));
            barTex = SolidTexture(new Color(1f, 0.84f, 0.37f, 1f));

            label = new GUIStyle(GUI.skin.label) { fontSize = 18, richText = true, wordWrap = true };
            label.normal.textColor = Color.white;
            // The smaller styles copy label, so they inherit rich text and word wrap unless
            // overridden, as title does.
            small = new GUIStyle(label) { fontSize = 14 };
            small.normal.textColor = new Color(1f, 1f, 1f, 0.8f);
            title = new GUIStyle(label) { fontSize = 22, wordWrap = false };
            dialogueText = new GUIStyle(label) { fontSize = 20 };
            marker = new GUIStyle(label) { fontSize = 32, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            marker.normal.textColor = new Color(1f, 0.84f, 0.2f);
            bubble = new GUIStyle(GUI.skin.box) { fontSize = 14, richText = true, padding = new RectOffset(8, 8, 4, 4) };
            // The bubble and the toast style copied from it share panelTex as their background.
            bubble.normal.background = panelTex;
            bubble.normal.textColor = Color.white;
            toast = new GUIStyle(bubble) { fontSize = 18, padding = new RectOffset(14, 14, 8, 8) };
        }

        private static Texture2D SolidTexture(Color c)
        {
            var t = new Texture2D(1, 1);
            t.SetPixel(0, 0, c);
            // Apply uploads the set pixel to the GPU. Without it, the texture would not show the
            // colour.
            t.Apply();
            return t;
        }
    }

    /// <summary>
    /// True while a modal screen or a dialogue is up.
    /// </summary>
    public static class UIState
    {
        /// <summary>
        /// In this code, only GameHud.Open writes this.
        /// </summary>
        public static bool PanelOpen;

        /// <summary>
        /// True while a modal panel or an open dialogue is up. GameHud uses it to hide the talk
        /// prompt.
        /// </summary>
        public static bool BlocksGameplay =>
            PanelOpen || (DialogueController.Instance != null && DialogueController.Instance.IsOpen);
    }
}
