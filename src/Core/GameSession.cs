using System;
using KhmerAdventure.Audio;
using KhmerAdventure.Quest;
using UnityEngine;

namespace KhmerAdventure.Core
{
    /// <summary>
    /// Owns the player's save for the whole run. Loads from `PlayerPrefs` on boot,
    /// autosaves on a timer, and flushes on pause/quit.
    /// </summary>
    public class GameSession : MonoBehaviour
    {
        public static GameSession Instance { get; private set; }

        /// <summary>Authored spawn point for a new save (world XY).</summary>
        public static readonly Vector2 SpawnPoint = new(0f, -3f);

        /// <summary>
        /// Production keys stay exactly as before; other stages get their own
        /// so a dev run can't overwrite the player's real save.
        /// </summary>
        private static string SaveKey => GameEnvironment.PrefsKey("save");

        /// <summary>
        /// Seconds of unscaled time.
        /// </summary>
        private const float AutosaveInterval = 5f;

        public SaveData Data { get; private set; }

        /// <summary>
        /// When the save was last committed, on `Time.unscaledTime`'s clock:
        /// a startup value comfortably in the past, then set by every real save.
        /// </summary>
        public float LastSavedAt { get; private set; } = -100f;

        /// <summary>The local player's body, once the scene has built it.</summary>
        public Transform Player { get; set; }

        /// <summary>Fires after anything a HUD should redraw: collection, quest progress, settings.</summary>
        public event Action Changed;

        /// <summary>Fires after `Replace`: the world should rebuild from the new state.</summary>
        public event Action Reloaded;

        /// <summary>
        /// Starts at 0, so the first Update saves straight away.
        /// </summary>
        private float nextAutosave;

        private void Awake()
        {
            // Set in Awake; GameBootstrap adds this component first so later systems find it.
            Instance = this;
            // A missing or corrupt save starts a new game at SpawnPoint.
            Data = LoadLocal() ?? NewData();
        }

        private void Update()
        {
            // Unscaled time, so autosave keeps running while timeScale is 0.
            if (Time.unscaledTime < nextAutosave) return;
            nextAutosave = Time.unscaledTime + AutosaveInterval;
            SaveLocal();
        }

        private void OnApplicationPause(bool paused)
        {
            // Saves on pausing only. An app may be killed while paused without ever getting
            // OnApplicationQuit.
            if (paused) SaveLocal();
        }

        private void OnApplicationQuit() => SaveLocal();

        /// <summary>
        /// Something changed in memory (a collect, a quest step): make it durable
        /// now and let listeners redraw.
        /// </summary>
        public void NotifyChanged()
        {
            // Disk first, then listeners, so a handler that throws can't stop the save.
            SaveLocal();
            Changed?.Invoke();
        }

        /// <summary>
        /// Swap in a whole new save. For starting a brand new save, for continuing
        /// from the title screen or settings, and for adopting a cloud save at login.
        /// Signals first, then disk: a `Reloaded` handler moves the player, so the
        /// position written is the new save's, not the old one.
        /// </summary>
        public void Replace(SaveData data)
        {
            Data = data;
            Reloaded?.Invoke();
            Changed?.Invoke();
            SaveLocal();
        }

        /// <summary>Back to a fresh game.</summary>
        public void ResetProgress() => Replace(NewData());

        /// <summary>Copies the local player's current position into Data; no disk write.</summary>
        public void CapturePlayerPosition()
        {
            // Before the player exists, Data keeps the stored position.
            if (Player == null) return;
            Data.player_x = Player.position.x;
            Data.player_y = Player.position.y;
        }

        /// <summary>Durable single-file snapshot; syncs player position first.</summary>
        public void SaveLocal()
        {
            CapturePlayerPosition();
            PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(Data));
            PlayerPrefs.Save();
            LastSavedAt = Time.unscaledTime;
        }

        private static SaveData LoadLocal()
        {
            // No saved key returns null. An empty string also counts as no save.
            string json = PlayerPrefs.GetString(SaveKey, null);
            if (string.IsNullOrEmpty(json)) return null;
            // Only ArgumentException is treated as corruption; any other exception propagates.
            try { return SaveData.FromJson(json); }
            catch (ArgumentException e)
            {
                Debug.LogWarning("Ignoring corrupt save: " + e.Message);
                return null;
            }
        }

        // No authored spawn anywhere but here; a save carries its own position.
        private static SaveData NewData() => SaveData.CreateNew(SpawnPoint);
    }
}
