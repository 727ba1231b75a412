using KhmerAdventure.Core;
using KhmerAdventure.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace KhmerAdventure.Audio
{
    /// <summary>
    /// Runs the village music and drops one-shot effects at events that matter.
    ///
    /// Kept out of every other script: quests, collection and the player only ask to
    /// "play a sound", so swapping in real recorded audio later means
    /// replacing `SoundFactory`, not touching gameplay code.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance { get; private set; }

        /// <summary>
        /// A plain key, not GameEnvironment.PrefsKey, so the mute setting is shared across stages.
        /// </summary>
        private const string MutedPref = "audio_muted";

        private const float MusicVolume = 0.35f;
        private const float SfxVolume = 0.8f;

        private SoundFactory sounds;
        private AudioSource music;
        private AudioSource effects;

        /// <summary>Mute everything (saved between runs).</summary>
        public static bool Muted
        {
            get => PlayerPrefs.GetInt(MutedPref, 0) == 1;
            set
            {
                PlayerPrefs.SetInt(MutedPref, value ? 1 : 0);
                // The listener volume is global, so music and effects mute together.
                AudioListener.volume = value ? 0f : 1f;
            }
        }

        private void Awake()
        {
            Instance = this;
            sounds = new SoundFactory();

            music = gameObject.AddComponent<AudioSource>();
            music.clip = sounds.VillageMusic;
            music.loop = true;
            // Source volume; the listener volume multiplies on top of it.
            music.volume = MusicVolume;

            effects = gameObject.AddComponent<AudioSource>();
            effects.volume = SfxVolume;

            // Applies the saved mute before any sound plays in Start.
            AudioListener.volume = Muted ? 0f : 1f;
        }

        private void Start()
        {
            // A scene without a listener gets one, on the camera if there is one.
            if (FindAnyObjectByType<AudioListener>() == null)
                (Camera.main != null ? Camera.main.gameObject : gameObject).AddComponent<AudioListener>();
            // Played after a listener is certain to exist.
            music.Play();
        }

        // Raw Keyboard for the M key, outside the gameplay actions.
        private void Update()
        {
            var keyboard = Keyboard.current;
            // `keyboardControl` covers M being typed into a focused UI field:
            // muting while typing would be a confusing surprise.
            if (keyboard == null || GUIUtility.keyboardControl != 0
                || !keyboard.mKey.wasPressedThisFrame)
                return;

            Muted = !Muted;
            Notifications.Post(Muted ? "Sound off (M)" : "Sound on (M)");
        }

        /// <summary>Play a one-shot effect. A no-op until the game has booted, so nothing needs to guard the call.</summary>
        public static void Play(Sfx sfx)
        {
            // Before boot, or after this object is destroyed, the call does nothing.
            if (Instance == null) return;

            var clips = Instance.sounds;
            AudioClip clip = sfx switch
            {
                Sfx.Pickup       => clips.Pickup,
                Sfx.QuestStart   => clips.QuestStart,
                Sfx.QuestComplete => clips.QuestComplete,
                Sfx.UiOpen       => clips.UiOpen,
                Sfx.UiClose      => clips.UiClose,
                Sfx.Blip         => clips.Blips[Random.Range(0, clips.Blips.Length)],
                _               => clips.Steps[Random.Range(0, clips.Steps.Length)], // footsteps + default
            };

            // PlayOneShot lets effects overlap on a single source without cutting each other off.
            Instance.effects.PlayOneShot(clip);
        }
    }
}
