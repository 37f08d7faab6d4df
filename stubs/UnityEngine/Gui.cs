// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUIStyle, GUIContent, GUIUtility, GUISkin,
// Event). Controls react to the current event as IMGUI does; only Repaint "draws", and what it draws
// as text is recorded for the host. Written for DomeShift from its callers; not Unity's code.
namespace UnityEngine
{
    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public sealed class GUIStyle
    {
        public static GUIStyle none { get; } = new GUIStyle();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; clipping = other.clipping;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { normal = { textColor = Color.white }, wordWrap = true };
        public GUIStyle textField { get; } = new GUIStyle { normal = { textColor = Color.white }, clipping = TextClipping.Clip };
    }

    public sealed class GUIContent
    {
        public static GUIContent none { get; } = new GUIContent();
    }

    public static class GUIUtility
    {
        /// <summary>The control that has keyboard focus; 0 is none.</summary>
        public static int keyboardControl { get; set; }
        internal static int lastControlId;
        internal static int NextControlId() => ++lastControlId;
    }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public int button { get; set; }
        /// <summary>The pointer in pixels from the top-left corner.</summary>
        internal Vector2 pointer;
        /// <summary>The pointer in the space of the current GUI.matrix.</summary>
        public Vector2 mousePosition => GUI.matrix.inverse.MultiplyPoint3x4(new Vector3(pointer.x, pointer.y, 0f));
        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        static GUISkin defaultSkin;
        public static GUISkin skin => defaultSkin ??= new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        static bool Pressed(Rect position) =>
            Event.current.type == EventType.MouseDown && Event.current.button == 0 && position.Contains(Event.current.mousePosition);

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current.type == EventType.Repaint) EngineHost.Record(text, position);
        }

        public static void DrawTexture(Rect position, Texture image) { }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            if (!Pressed(position)) return false;
            Event.current.Use();
            return true;
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            int id = GUIUtility.NextControlId();
            Event e = Event.current;
            text ??= "";
            if (Pressed(position)) { GUIUtility.keyboardControl = id; e.Use(); }
            else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
            {
                if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); }
                else if (e.character != '\0' && !char.IsControl(e.character))
                {
                    if (text.Length < maxLength) text += e.character;
                    e.Use();
                }
            }
            else if (e.type == EventType.Repaint) EngineHost.Record(text, position);
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            Event e = Event.current;
            if ((e.type == EventType.MouseDown || e.type == EventType.MouseDrag) && e.button == 0 && position.Contains(e.mousePosition))
            {
                value = Mathf.Clamp(leftValue + (e.mousePosition.x - position.x) / position.width * (rightValue - leftValue),
                    Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
                e.Use();
            }
            return value;
        }
    }
}
