// A stand-in for the engine's immediate-mode GUI. Nothing is drawn: each call records what
// it would draw (kind, rect, text). A button returns true for a click the host queued on its
// caption; a text field returns what the host typed into it.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight,
    }

    public static class GUI
    {
        /// <summary>One thing a frame drew: Label, Box, Button, TextField, PasswordField or Texture.</summary>
        public sealed class Item
        {
            public string Kind;
            public Rect Rect;
            public string Text;
            public bool Enabled;

            public override string ToString() => $"{Kind}{(Enabled ? "" : " (disabled)")} {Rect} {Text}";
        }

        internal static IReadOnlyList<Item> Drawn { get; private set; } = new List<Item>();
        internal static string PendingClick;
        internal static readonly Dictionary<int, string> Typed = new Dictionary<int, string>();
        private static List<Item> drawing = new List<Item>();
        private static int fields;

        /// <summary>
        /// The matrix is only stored: rects are recorded as passed, where Unity scales and moves
        /// what it draws by GUI.matrix.
        /// </summary>
        public static Matrix4x4 matrix { get; set; }
        public static bool enabled { get; set; } = true;
        /// <summary>
        /// Get-only here, so a script cannot swap skins as it can in Unity by assigning GUI.skin.
        /// </summary>
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", position, text);

        public static void Box(Rect position, string text, GUIStyle style) => Record("Box", position, text);

        public static void Box(Rect position, GUIContent content, GUIStyle style) => Record("Box", position, content.text);

        public static bool Button(Rect position, string text) => Button(position, text, skin.button);

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record("Button", position, text);
            if (!enabled || PendingClick != text) return false;
            PendingClick = null;
            return true;
        }

        public static string TextField(Rect position, string text, int maxLength) =>
            Field("TextField", position, text, maxLength, t => t);

        public static string PasswordField(Rect position, string password, char maskChar, int maxLength) =>
            Field("PasswordField", position, password, maxLength, t => new string(maskChar, t.Length));

        public static void DrawTexture(Rect position, Texture image) => Record("Texture", position, image.name);

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) =>
            Record("Texture", position, image.name);

        private static string Field(string kind, Rect position, string text, int maxLength, System.Func<string, string> shown)
        {
            int field = ++fields;
            if (Typed.TryGetValue(field, out var typed))
            {
                text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
                // Focus is recorded as the field's number in draw order (1, 2, ...) rather than a
                // control ID as Unity uses, and only when text was typed into it.
                GUIUtility.keyboardControl = field;
            }
            Record(kind, position, shown(text ?? ""));
            return text;
        }

        private static void Record(string kind, Rect position, string text) =>
            drawing.Add(new Item { Kind = kind, Rect = position, Text = text ?? "", Enabled = enabled });

        internal static void BeginFrame()
        {
            drawing = new List<Item>();
            fields = 0;
        }

        /// <summary>A click or typed text that no control took this frame is dropped.</summary>
        internal static void EndFrame()
        {
            Drawn = drawing;
            PendingClick = null;
            Typed.Clear();
        }

        internal static void Reset()
        {
            BeginFrame();
            EndFrame();
            enabled = true;
            GUIUtility.keyboardControl = 0;
        }
    }

    public static class GUIUtility
    {
        /// <summary>Non-zero while a text field has the keyboard.</summary>
        public static int keyboardControl { get; set; }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text) => this.text = text;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public bool richText;
        public bool wordWrap;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public RectOffset padding = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            richText = other.richText;
            wordWrap = other.wordWrap;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }

        /// <summary>About half the font size a character, without rich-text tags, plus the padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content.text ?? "";
            if (richText) text = Regex.Replace(text, "<[^>]*>", "");
            int size = fontSize > 0 ? fontSize : 13;
            // Unity measures with the style's font; this estimate depends only on the count, so a
            // 10-character caption at size 13 is 65 wide plus padding, whatever its letters.
            return new Vector2(text.Length * size * 0.5f + padding.left + padding.right,
                               size * 1.25f + padding.top + padding.bottom);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle box = new GUIStyle { padding = new RectOffset(4, 4, 4, 4) };
        public GUIStyle button = new GUIStyle { padding = new RectOffset(4, 4, 4, 4) };
    }
}
