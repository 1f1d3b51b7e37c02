// Stand-in for Unity's immediate-mode GUI: only what the game's scripts call. Each OnGUI call
// handles one event; the Repaint pass records what is drawn, for captures and for the player's
// `text` command.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Used = 12 }

    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2 = 283, F4 = 285, F5 = 286, F7 = 288, F10 = 291,
    }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type;
        public EventType rawType { get; internal set; }
        public KeyCode keyCode;
        public bool shift, control;
        public int button, clickCount;
        /// <summary>In screen pixels; the getters give GUI units, through GUI.matrix.</summary>
        internal Vector2 pixelPosition, pixelDelta;

        public bool isMouse
        {
            get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; }
        }
        public Vector2 mousePosition { get { return new Vector2(pixelPosition.x / GUI.matrix.m00, pixelPosition.y / GUI.matrix.m11); } }
        public Vector2 delta { get { return new Vector2(pixelDelta.x / GUI.matrix.m00, pixelDelta.y / GUI.matrix.m11); } }

        public void Use() { type = EventType.Used; }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;

        public GUIContent(string text) { this.text = text; }
    }

    public class Font : Object
    {
        public int fontSize;

        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            // Loads no font from the system, unlike Unity; it keeps only the first name and the
            // size, which CalcSize falls back to.
            return new Font { name = fontnames.Length > 0 ? fontnames[0] : "", fontSize = size };
        }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public static GUIStyle none { get { return new GUIStyle(); } }

        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public TextClipping clipping;
        public bool wordWrap, richText;
        public RectOffset border = new RectOffset(0, 0, 0, 0), padding = new RectOffset(0, 0, 0, 0);
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; clipping = other.clipping;
            wordWrap = other.wordWrap; richText = other.richText;
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
        }

        static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }

        /// <summary>There are no glyphs here: a character is taken as 0.55 of the font size wide.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            // With fontSize 20 and no padding, "Hello" measures 5 × 20 × 0.55 = 55 by 26; with no
            // size on the style or the font, 13 is used.
            int size = fontSize > 0 ? fontSize : font != null ? font.fontSize : 13;
            return new Vector2(content.text.Length * size * 0.55f + padding.left + padding.right,
                size * 1.3f + padding.top + padding.bottom);
        }
    }

    public static class GUI
    {
        internal struct Drawn
        {
            public Rect rect;
            public Texture2D texture;
            public Color color;
            public ScaleMode scaleMode;
        }

        internal struct Shown
        {
            public string kind, text;
            public Rect rect;
        }

        public static Matrix4x4 matrix;
        public static Color color;
        public static bool enabled;

        internal static int HotControl;
        static int nextId;
        static List<Drawn> drawing = new List<Drawn>();
        static List<Shown> texts = new List<Shown>();
        internal static List<Drawn> LastFrame = new List<Drawn>();
        internal static List<Shown> LastTexts = new List<Shown>();

        internal static void Reset()
        {
            HotControl = 0;
            drawing.Clear(); texts.Clear(); LastFrame.Clear(); LastTexts.Clear();
        }

        /// <summary>The player calls this before each OnGUI call.</summary>
        internal static void BeginPass(Event e)
        {
            Event.current = e;
            matrix = Matrix4x4.Scale(new Vector3(1f, 1f, 1f));
            color = Color.white;
            enabled = true;
            nextId = 0;
        }

        /// <summary>The player calls this after a frame's Repaint: that record is now the screen.</summary>
        internal static void EndFrame()
        {
            LastFrame = drawing; LastTexts = texts;
            drawing = new List<Drawn>(); texts = new List<Shown>();
        }

        static bool Repainting { get { return Event.current.type == EventType.Repaint; } }

        static Rect ToScreen(Rect r) { return new Rect(r.x * matrix.m00, r.y * matrix.m11, r.width * matrix.m00, r.height * matrix.m11); }

        public static void DrawTexture(Rect position, Texture2D image) { DrawTexture(position, image, ScaleMode.StretchToFill, true); }
        public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode) { DrawTexture(position, image, scaleMode, true); }

        /// <summary>
        /// alphaBlend is ignored and only the draw is recorded, while Unity draws without blending
        /// when it is false.
        /// </summary>
        public static void DrawTexture(Rect position, Texture2D image, ScaleMode scaleMode, bool alphaBlend)
        {
            if (Repainting && image != null)
                drawing.Add(new Drawn { rect = ToScreen(position), texture = image, color = color, scaleMode = scaleMode });
        }

        public static void Label(Rect position, string text, GUIStyle style) { Draw("Label", position, text, style, false); }
        public static void Box(Rect position, string text, GUIStyle style) { Draw("Box", position, text, style, false); }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { Draw("Box", position, content.text, style, false); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Button(position, content.text, style); }

        /// <summary>
        /// A left press inside takes the control; the left release inside it after such a press
        /// returns true. A disabled button only draws.
        /// </summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            int id = ++nextId;
            Event e = Event.current;
            bool inside = position.Contains(e.mousePosition);
            if (enabled && e.type == EventType.MouseDown && e.button == 0 && inside) { HotControl = id; e.Use(); }
            else if (enabled && e.type == EventType.MouseUp && e.button == 0 && HotControl == id)
            {
                HotControl = 0;
                e.Use();
                return inside;
            }
            Draw("Button", position, text, style, HotControl == id);
            return false;
        }

        /// <summary>
        /// Only the background texture and the text are recorded; font, alignment, wrapping,
        /// clipping, rich text and text colour play no part here, whereas Unity lays out and
        /// renders the text by them.
        /// </summary>
        static void Draw(string kind, Rect position, string text, GUIStyle style, bool pressed)
        {
            if (!Repainting) return;
            bool inside = enabled && position.Contains(Event.current.mousePosition);
            Texture2D bg = pressed && inside && style.active.background != null ? style.active.background
                : inside && style.hover.background != null ? style.hover.background : style.normal.background;
            if (bg != null) drawing.Add(new Drawn { rect = ToScreen(position), texture = bg, color = color, scaleMode = ScaleMode.StretchToFill });
            if (!string.IsNullOrEmpty(text)) texts.Add(new Shown { kind = kind, rect = ToScreen(position), text = text });
        }
    }
}
