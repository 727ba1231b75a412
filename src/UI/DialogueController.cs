/*
 * Shows one speaker's lines as a speech box, revealing each line at 45 characters per second in
 * Update and playing a blip as the reveal crosses each multiple of three characters. Show replaces
 * the whole conversation, including its callback. Advance first completes a partly shown line,
 * then steps to the next one, and after the last it closes the box and fires the callback once.
 * The box counts as open exactly while lines is non-null.
 */
using System;
using KhmerAdventure.Audio;
using UnityEngine;

namespace KhmerAdventure.UI
{
    /// <summary>
    /// Drives the speech box: typewriter reveal, advance on interact, and an
    /// optional completion callback when the last line is dismissed.
    /// </summary>
    public class DialogueController : MonoBehaviour
    {
        private const float CharsPerSecond = 45f;

        public static DialogueController Instance { get; private set; }

        private string[] lines;
        private int index;
        private float revealed;
        private Action onComplete;

        public bool IsOpen => lines != null;
        public string Speaker { get; private set; }
        /// <summary>
        /// Revealed can overshoot the line length in the final frame, for example 9.7 on a
        /// 9-character line, so it is clamped before Substring.
        /// </summary>
        public string VisibleText => lines == null
            ? ""
            : lines[index].Substring(0, Mathf.Min(lines[index].Length, (int)revealed));
        public bool LineFinished => lines != null && revealed >= lines[index].Length;

        private void Awake() => Instance = this;

        private void Update()
        {
            if (!IsOpen || LineFinished) return;
            var before = (int)revealed;
            revealed += Time.deltaTime * CharsPerSecond;
            // Integer division groups characters in threes: before = 5 gives 1, and revealed 6.2
            // gives 2, so one blip plays. A slow frame that crosses several boundaries still plays
            // only one.
            if ((int)revealed / 3 > before / 3) AudioManager.Play(Sfx.Blip);
        }

        public void Show(string speaker, string[] newLines, Action whenDone = null)
        {
            Speaker = speaker;
            lines = newLines;
            index = 0;
            revealed = 0f;
            onComplete = whenDone;
        }

        /// <summary>First press finishes the typewriter; the next moves on.</summary>
        public void Advance()
        {
            if (!IsOpen) return;
            if (!LineFinished)
            {
                revealed = lines[index].Length;
                return;
            }
            if (++index < lines.Length)
            {
                revealed = 0f;
                return;
            }
            // Lines is cleared before the callback runs so that IsOpen is already false inside it.
            lines = null;
            // The callback is copied and cleared before it is invoked, so a callback that calls
            // Show keeps the new conversation's callback instead of having it wiped.
            var done = onComplete;
            onComplete = null;
            done?.Invoke();
        }
    }
}
