using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using KhmerAdventure.Core;
using KhmerAdventure.Player;
using KhmerAdventure.UI;
using UnityEngine;
using Xunit;

// The game keeps static state (Instance singletons, PlayerPrefs): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KhmerAdventure.Tests
{
    /// <summary>
    /// Boots the game as the engine stand-in starts it (a GameObject with GameBootstrap) and
    /// drives it the way the host does: frames, held keys, clicks, typed text.
    /// </summary>
    internal static class Harness
    {
        /// <summary>Nothing listens here, so requests fail at once as with no server running.</summary>
        public const string NoServer = "http://127.0.0.1:9/api";

        public static readonly string PrefsFile = Path.Combine(Path.GetTempPath(), $"game-tests-{Environment.ProcessId}.json");

        static Harness() => Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", PrefsFile);

        public static string SaveKey => GameEnvironment.PrefsKey("save");

        /// <summary>A new run; `fresh` starts it with no prefs file at all.</summary>
        public static void Boot(bool fresh = false, string apiUrl = NoServer)
        {
            Engine.Unload();
            if (fresh) File.Delete(PrefsFile);
            SetStatic(typeof(GameEnvironment), "apiUrl", apiUrl);
            UIState.PanelOpen = false;
            new GameObject("Bootstrap").AddComponent<GameBootstrap>();
            Engine.Step();
        }

        /// <summary>The window closes (the game saves), and the game starts again.</summary>
        public static void Restart(string apiUrl = NoServer)
        {
            Engine.Quit();
            Boot(apiUrl: apiUrl);
        }

        public static void SetStatic(Type type, string field, object value) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);

        /// <summary>What the action printed: log lines, sounds, opened links.</summary>
        public static string Printed(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Engine.Step();
        }

        public static void Hold(string keys, int frames)
        {
            Engine.Hold(keys.Split(','));
            Frames(frames);
            Engine.Hold();
        }

        /// <summary>Down for one frame, up for the next, so the following press is a new one.</summary>
        public static void Press(string key)
        {
            Hold(key, 1);
            Frames(1);
        }

        /// <summary>The frame with the click, then one that draws what it led to.</summary>
        public static void Click(string caption)
        {
            Assert.Contains(caption, Texts("Button"));
            Engine.Click(caption);
            Frames(2);
        }

        public static void Type(int field, string text)
        {
            Engine.Type(field, text);
            Engine.Step();
        }

        /// <summary>The texts the last frame drew, of one kind or all.</summary>
        public static List<string> Texts(string kind = null) =>
            Engine.Drawn.Where(i => kind == null || i.Kind == kind).Select(i => i.Text).ToList();

        public static string Screen => string.Join("\n", Texts());

        public static PlayerController ThePlayer => UnityEngine.Object.FindAnyObjectByType<PlayerController>();

        public static Vector2 PlayerAt => ThePlayer.transform.position;

        /// <summary>Puts her down on a spot, as if she had walked there, and lets a frame run.</summary>
        public static void StandAt(Vector2 spot)
        {
            ThePlayer.Teleport(spot);
            Frames(1);
        }

        /// <summary>Presses E until the dialogue box closes.</summary>
        public static List<string> TalkThrough()
        {
            var lines = new List<string>();
            Press("e");
            var dialogue = DialogueController.Instance;
            for (int i = 0; i < 40 && dialogue.IsOpen; i++)
            {
                Press("e");
                if (dialogue.IsOpen && dialogue.LineFinished) lines.Add(dialogue.VisibleText);
            }
            Assert.False(dialogue.IsOpen);
            return lines;
        }
    }
}
