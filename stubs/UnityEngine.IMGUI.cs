// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, Event, ...). It
// draws nothing: in a Repaint pass it records each label, button, toggle and box with its text, and
// in a MouseUp pass it reports a click on the first button or toggle whose text matches the label a
// host asked to click (IMGUIHost). Window functions run after the OnGUI pass that registered them,
// with the event as it stood at GUI.Window, and GUI.DragWindow moves a window on a MouseDrag.
// Layout is not computed; other rects are zero.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class DrawnItem
    {
        public string Kind;
        public string Text;
        public bool Enabled;
        public bool? On;
        public override string ToString() =>
            $"{Kind}{(On.HasValue ? (On.Value ? "[x]" : "[ ]") : "")}{(Enabled ? "" : "(disabled)")}: {Text}";
    }

    /// <summary>The host's side of the stand-in GUI: what the last Repaint pass drew, and the pending click.</summary>
    public static class IMGUIHost
    {
        public static readonly List<DrawnItem> Drawn = new List<DrawnItem>();
        /// <summary>Label of the control to click in the next MouseUp pass; a trailing '*' matches a prefix.</summary>
        public static string PendingClick;
        public static bool ClickHandled;

        internal static bool Hit(string text)
        {
            Event e = Event.current;
            if (e == null || e.type != EventType.MouseUp || PendingClick == null || ClickHandled || !GUI.enabled) return false;
            string t = (text ?? "").Trim().TrimStart('▶').Trim();
            bool match = PendingClick.EndsWith("*")
                ? t.StartsWith(PendingClick.Substring(0, PendingClick.Length - 1), StringComparison.Ordinal)
                : t == PendingClick;
            if (match) ClickHandled = true;
            return match;
        }

        private sealed class Window { public int Id; public Rect Rect; public GUI.WindowFunction Func; public Event Event; }
        private static readonly List<Window> Registered = new List<Window>();
        private static readonly Dictionary<int, Rect> Moved = new Dictionary<int, Rect>();
        private static Window running;

        internal static Rect Register(int id, Rect rect, GUI.WindowFunction func)
        {
            if (Moved.Remove(id, out Rect moved)) rect = moved;
            Event e = Event.current ?? new Event();
            // The window sees the event in its own coordinates, as it stood when it was registered.
            Registered.Add(new Window { Id = id, Rect = rect, Func = func, Event = new Event { type = e.type, button = e.button, keyCode = e.keyCode, delta = e.delta,
                mousePosition = new Vector2(e.mousePosition.x - rect.x, e.mousePosition.y - rect.y) } });
            return rect;
        }

        /// <summary>Runs the window functions registered in the OnGUI pass that just ended.</summary>
        public static void RunWindows()
        {
            var windows = Registered.ToArray();
            Registered.Clear();
            foreach (var w in windows)
            {
                Event.current = w.Event;
                running = w;
                w.Func(w.Id);
            }
            running = null;
        }

        internal static void Drag(Rect area)
        {
            Event e = Event.current;
            if (running == null || e == null || e.type != EventType.MouseDrag || !area.Contains(e.mousePosition)) return;
            Rect r = running.Rect;
            Moved[running.Id] = new Rect(r.x + e.delta.x, r.y + e.delta.y, r.width, r.height);
            e.Use();
        }

        internal static void Record(string kind, string text, bool? on = null)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint)
                Drawn.Add(new DrawnItem { Kind = kind, Text = text ?? "", Enabled = GUI.enabled, On = on });
        }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

    public class Event
    {
        public static Event current;
        public EventType type;
        public int button;
        public Vector2 mousePosition;
        public Vector2 delta;
        public KeyCode keyCode;
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public string text;
        public string tooltip;
        public static GUIContent none => new GUIContent("");
        public GUIContent() : this("") { }
        public GUIContent(string text) : this(text, "") { }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();

        public GUIStyle() { }
        /// <summary>
        /// The style states (normal, hover, onNormal and the rest) start blank instead of being
        /// copied as in Unity, and padding, margin and border are the same objects as the source's,
        /// so changing them on the copy also changes the source.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
            padding = other.padding; margin = other.margin; border = other.border;
        }
    }

    public class GUISkin
    {
        public Font font;
        public GUIStyle box = new GUIStyle(), label = new GUIStyle(), button = new GUIStyle(), window = new GUIStyle(), toggle = new GUIStyle(), textField = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static GUISkin skin = new GUISkin();
        public static bool enabled = true;
        public static int depth;
        public static Matrix4x4 matrix;
        public static string tooltip = "";

        public static Rect Window(int id, Rect rect, WindowFunction func, GUIContent content, GUIStyle style) => IMGUIHost.Register(id, rect, func);

        public static void Label(Rect rect, string text, GUIStyle style) => IMGUIHost.Record("Label", text);
        public static void Box(Rect rect, string text, GUIStyle style) => IMGUIHost.Record("Box", text);
        public static void DrawTexture(Rect rect, Texture image) { }
        public static void DragWindow(Rect rect) => IMGUIHost.Drag(rect);
    }

    public static class GUILayout
    {
        private static readonly GUILayoutOption Option = new GUILayoutOption();
        /// <summary>
        /// Each size and expand option returns the same empty instance, so widths and heights set
        /// this way have no effect here, unlike Unity, where each call gives an option that sizes
        /// the control.
        /// </summary>
        public static GUILayoutOption Width(float w) => Option;
        public static GUILayoutOption Height(float h) => Option;
        public static GUILayoutOption MinHeight(float h) => Option;
        public static GUILayoutOption ExpandWidth(bool e) => Option;
        public static GUILayoutOption ExpandHeight(bool e) => Option;

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => IMGUIHost.Record("Label", text);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => IMGUIHost.Record("Label", content?.text);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(new GUIContent(text), style, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            IMGUIHost.Record("Button", content?.text);
            return IMGUIHost.Hit(content?.text);
        }

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Toggle(value, new GUIContent(text), style, options);
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            IMGUIHost.Record("Toggle", content?.text, value);
            return IMGUIHost.Hit(content?.text) ? !value : value;
        }

        /// <summary>
        /// The text comes back unchanged because no keyboard input reaches the field, where Unity
        /// returns the text as the user edited it.
        /// </summary>
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => text;
        /// <summary>
        /// The value comes back unchanged and the bounds are ignored, where Unity returns the value
        /// the user drags the thumb to.
        /// </summary>
        public static float HorizontalSlider(float value, float left, float right, params GUILayoutOption[] options) => value;

        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect rect, GUIStyle style) { }
        public static void EndArea() { }
        /// <summary>
        /// The position comes back unchanged, where Unity returns the scroll position after the
        /// user scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 pos, params GUILayoutOption[] options) => pos;
        public static Vector2 BeginScrollView(Vector2 pos, bool alwaysH, bool alwaysV, params GUILayoutOption[] options) => pos;
        public static void EndScrollView() { }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// Both give Rect.zero and reserve no space, unlike Unity, which returns the rect laid out
        /// for the control.
        /// </summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => Rect.zero;
        public static Rect GetLastRect() => Rect.zero;
    }

    public static class GUIUtility
    {
        /// <summary>
        /// This is a plain field that never reaches the system clipboard, unlike Unity's property,
        /// which reads and writes it.
        /// </summary>
        public static string systemCopyBuffer = "";
    }
}
