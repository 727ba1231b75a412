// A stand-in for the engine's frame loop, and the part a host program drives: it steps
// frames, holds keys, queues clicks and typed text, reads what the frame drew, quits and
// unloads everything.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool QuitRequested;

        /// <summary>True once OnApplicationQuit has run: the host stops stepping.</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>Every GameObject that exists, for a host or a test to look through.</summary>
        public static IReadOnlyList<GameObject> Scene => Objects;

        /// <summary>Everything the last frame's OnGUI drew, in order.</summary>
        public static IReadOnlyList<GUI.Item> Drawn => GUI.Drawn;

        /// <summary>The keys held from the next frame on, by name ("d", "space", "escape", "left", ...).</summary>
        public static void Hold(params string[] keys) => Keyboard.current.Hold(keys);

        /// <summary>A click on the button with this caption in the next frame.</summary>
        public static void Click(string caption) => GUI.PendingClick = caption;

        /// <summary>Text typed into the Nth text field (from 1) drawn in the next frame.</summary>
        public static void Type(int field, string text) => GUI.Typed[field] = text;

        /// <summary>One frame: Start, FixedUpdate, physics, Update, coroutines, LateUpdate, OnGUI.</summary>
        public static void Step()
        {
            if (HasQuit) return;
            Time.Advance();
            Keyboard.current.NextFrame();
            foreach (var b in Live())
            {
                if (b.started) continue;
                b.started = true;
                Send(b, "Start");
            }
            SendAll("FixedUpdate");
            Physics2D.Step();
            SendAll("Update");
            foreach (var c in Coroutines.ToArray())
            {
                if (!c.Alive) { c.Stop(); Coroutines.Remove(c); }
                else if (c.Ready && !c.Step()) Coroutines.Remove(c);
            }
            SendAll("LateUpdate");
            GUI.BeginFrame();
            SendAll("OnGUI");
            GUI.EndFrame();
            if (QuitRequested) Quit();
        }

        /// <summary>The window closes: OnApplicationQuit everywhere, and the prefs are written.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            foreach (var b in Behaviours.ToArray()) Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            HasQuit = true;
        }

        /// <summary>Destroys everything (OnDisable, OnDestroy) so a new boot starts afresh, as a new run would.</summary>
        public static void Unload()
        {
            foreach (var b in Behaviours.ToArray())
                if (b.gameObject.activeInHierarchy) Send(b, "OnDisable");
            foreach (var b in Behaviours.ToArray()) Send(b, "OnDestroy");
            foreach (var c in Coroutines) c.Stop();
            Coroutines.Clear();
            Behaviours.Clear();
            Objects.Clear();
            GUI.Reset();
            Keyboard.current.Hold(Array.Empty<string>());
            Keyboard.current.NextFrame();
            PlayerPrefs.Unload();
            AudioListener.volume = 1f;
            QuitRequested = HasQuit = false;
        }

        /// <summary>Lazy over a snapshot, so an object switched off earlier in the same pass is skipped.</summary>
        private static IEnumerable<MonoBehaviour> Live() =>
            Behaviours.ToArray().Where(b => b.gameObject.activeInHierarchy);

        private static void SendAll(string message)
        {
            foreach (var b in Live()) Send(b, message);
        }

        internal static void Broadcast(GameObject go, string message, bool root = false)
        {
            if (!root && !go.activeSelf) return;
            SendTo(go, message);
            foreach (var child in go.transform.Children.ToArray()) Broadcast(child.gameObject, message);
        }

        internal static void SendTo(GameObject go, string message, params object[] args)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) Send(b, message, args);
        }

        /// <summary>
        /// Calls a message method by name, public or not, declared here or inherited. An exception is
        /// logged and the frame goes on, as in the engine.
        /// </summary>
        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var key = (b.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = FindMethod(b.GetType(), message, args.Length);
            if (method == null) return;
            try { method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogError($"{e.GetType().Name} in {b.GetType().Name}.{message}: {e.Message}\n{e.StackTrace}"); }
        }

        private static MethodInfo FindMethod(Type type, string name, int arity)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var method = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arity);
                if (method != null) return method;
            }
            return null;
        }
    }
}
