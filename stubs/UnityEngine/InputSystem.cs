// A stand-in for the engine's Input System package: the keyboard keys the game reads, set
// by the host each frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class KeyControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        internal void Set(bool held)
        {
            wasPressedThisFrame = held && !isPressed;
            isPressed = held;
        }
    }

    public class Keyboard
    {
        /// <summary>
        /// Only these keys exist; the Input System's Keyboard has a control for every key.
        /// </summary>
        private static readonly string[] Names =
            { "a", "d", "w", "s", "e", "i", "l", "m", "space", "escape", "tab", "left", "right", "up", "down" };

        /// <summary>
        /// Never null here, unlike the Input System, where Keyboard.current is null while no
        /// keyboard is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        private readonly Dictionary<string, KeyControl> keys = Names.ToDictionary(n => n, _ => new KeyControl());
        private HashSet<string> held = new HashSet<string>();

        public KeyControl aKey => keys["a"];
        public KeyControl dKey => keys["d"];
        public KeyControl wKey => keys["w"];
        public KeyControl sKey => keys["s"];
        public KeyControl eKey => keys["e"];
        public KeyControl iKey => keys["i"];
        public KeyControl lKey => keys["l"];
        public KeyControl mKey => keys["m"];
        public KeyControl spaceKey => keys["space"];
        public KeyControl escapeKey => keys["escape"];
        public KeyControl tabKey => keys["tab"];
        public KeyControl leftArrowKey => keys["left"];
        public KeyControl rightArrowKey => keys["right"];
        public KeyControl upArrowKey => keys["up"];
        public KeyControl downArrowKey => keys["down"];

        /// <summary>Unknown names throw ArgumentException; "esc" means escape.</summary>
        internal void Hold(string[] names)
        {
            var wanted = names.Select(n => n.Trim().ToLowerInvariant()).Select(n => n == "esc" ? "escape" : n).ToHashSet();
            var unknown = wanted.FirstOrDefault(n => !keys.ContainsKey(n));
            if (unknown != null) throw new ArgumentException($"No key '{unknown}'. Keys: {string.Join(", ", Names)}");
            held = wanted;
        }

        internal void NextFrame()
        {
            foreach (var (name, key) in keys) key.Set(held.Contains(name));
        }
    }
}
