// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown,
        MouseUp,
        MouseDrag,
        KeyDown,
        KeyUp,
        Repaint,
        Layout,
        Used
    }

    public enum FocusType
    {
        Native,
        Keyboard,
        Passive
    }

    /// <summary>
    /// The GUI event being handled. There is no window system: the host sets the event it wants handled
    /// (Event.current); by default it is a Layout pass, in which nothing is clicked.
    /// </summary>
    public sealed class Event
    {
        public static Event current { get; set; } = new Event();

        public EventType type { get; set; } = EventType.Layout;

        public Vector2 mousePosition { get; set; }

        /// <summary>The event's type for a control: a mouse event that another control holds (GUIUtility.hotControl) is not its own.</summary>
        public EventType GetTypeForControl(int controlID)
        {
            bool mouse = type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag;
            if (mouse && GUIUtility.hotControl != 0 && GUIUtility.hotControl != controlID)
                return EventType.Used;
            return type;
        }

        /// <summary>Marks the event as handled: later controls see it as Used.</summary>
        public void Use()
        {
            type = EventType.Used;
        }
    }

    /// <summary>Ids of the GUI's controls and the one that holds the mouse.</summary>
    public static class GUIUtility
    {
        static int s_nextControlID = 1;

        public static int hotControl { get; set; }

        /// <summary>The next id of this pass: a control asking in the same order each pass gets the same id.</summary>
        public static int GetControlID(int hint, FocusType focus)
        {
            return s_nextControlID++;
        }

        /// <summary>A new GUI pass: ids count from the start again.</summary>
        internal static void BeginPass()
        {
            s_nextControlID = 1;
        }
    }

    /// <summary>What a control shows: a text.</summary>
    public class GUIContent
    {
        public string text { get; set; }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string m_kind;
        internal readonly float m_value;

        internal GUILayoutOption(string kind, float value)
        {
            m_kind = kind;
            m_value = value;
        }
    }

    /// <summary>How a control looks. A style named from a string is that style of the engine's skin ("button", "box", ...).</summary>
    public class GUIStyle
    {
        /// <summary>Height of a line of text of the engine's default font, in pixels.</summary>
        internal const float LineHeight = 16f;

        GUIStyle(string name)
        {
            this.name = name;
        }

        internal string name { get; set; }

        public static implicit operator GUIStyle(string name)
        {
            return new GUIStyle(name);
        }

        /// <summary>The height the content's text takes in this style: its lines at the font's line height.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            string text = content == null || content.text == null ? "" : content.text;
            int lines = 1;
            foreach (char c in text)
                if (c == '\n')
                    lines++;
            return lines * LineHeight;
        }
    }

    /// <summary>
    /// The immediate-mode GUI. Nothing is drawn: each control is kept in the list of this frame's controls (kind,
    /// place, text), and answers as a control no one touches does: a button is not clicked, a grid keeps its
    /// selection, a scroll view keeps its position.
    /// </summary>
    public static class GUI
    {
        internal struct Control
        {
            public string kind;
            public Rect position;
            public string text;
        }

        public delegate void WindowFunction(int id);

        internal static readonly List<Control> s_controls = new List<Control>();
        static readonly Stack<Vector2> s_scrollViews = new Stack<Vector2>();

        public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        internal static void Keep(string kind, Rect position, string text)
        {
            s_controls.Add(new Control { kind = kind, position = position, text = text });
        }

        public static bool Button(Rect position, string text)
        {
            Keep("Button", position, text);
            return false;
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            Keep("Label", position, content == null ? null : content.text);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Keep("Box", position, text);
        }

        public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount, GUIStyle style)
        {
            Keep("SelectionGrid", position, selected >= 0 && contents != null && selected < contents.Length ? contents[selected].text : null);
            return selected;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            Keep("ScrollView", position, null);
            s_scrollViews.Push(scrollPosition);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            if (s_scrollViews.Count > 0)
                s_scrollViews.Pop();
        }

        /// <summary>Lets the window be dragged by the given part; no mouse drags it here.</summary>
        public static void DragWindow(Rect position)
        {
            Keep("DragWindow", position, null);
        }
    }

    /// <summary>The GUI whose controls are placed one after another; see GUI for what the controls answer.</summary>
    public static class GUILayout
    {
        static int s_groups;

        static Rect NoRect
        {
            get { return new Rect(0f, 0f, 0f, 0f); }
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption("Height", height);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.Keep("Button", NoRect, text);
            return false;
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            GUI.Keep("Toggle", NoRect, text);
            return value;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            GUI.Keep("TextField", NoRect, text);
            return text;
        }

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            GUI.Keep("TextArea", NoRect, text);
            return text;
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            GUI.Keep("SelectionGrid", NoRect, selected >= 0 && texts != null && selected < texts.Length ? texts[selected] : null);
            return selected;
        }

        public static void Space(float pixels)
        {
            GUI.Keep("Space", new Rect(0f, 0f, pixels, pixels), null);
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            s_groups++;
        }

        public static void EndHorizontal()
        {
            s_groups--;
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
            s_groups++;
        }

        public static void EndVertical()
        {
            s_groups--;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            s_groups++;
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            s_groups--;
        }

        /// <summary>A window: its contents run now (the function is called with the window's id); it stays where it is.</summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Keep("Window", screenRect, text);
            if (func != null)
                func(id);
            return screenRect;
        }
    }
}
