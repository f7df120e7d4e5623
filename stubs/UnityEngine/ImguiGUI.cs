// Stand-in for the Unity engine: IMGUI controls with explicit rects (GUI, GUISkin). No pixels are drawn.
namespace UnityEngine
{
    public sealed class GUISkin
    {
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static readonly GUISkin DefaultSkin = new GUISkin();

        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static string tooltip { get; set; } = "";
        public static GUISkin skin => DefaultSkin;

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Label(position, new GUIContent(text), style);
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            GuiFrame.Control("Label", position, content);
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            if (!GuiFrame.Control("Button", position, content)) return false;
            Event.current.Use();
            return true;
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            // Unity edits the text from keystroke events, while this stub replaces it with the
            // queued input's whole Typed string, cut to maxLength when that is positive.
            if (!GuiFrame.Control("TextField", position, new GUIContent(text))) return text;
            string typed = GuiFrame.Typed;
            Event.current.Use();
            if (typed == null) return text;
            return maxLength > 0 && typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        // Calls the window's function with the window's rect as the origin; windows are not dragged here.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            GuiFrame.Control("Window", clientRect, content);
            var outer = GuiFrame.Current;
            GuiFrame.BeginClip(clientRect.x, clientRect.y, clientRect.width);
            try
            {
                func(id);
            }
            finally
            {
                GuiFrame.Current = outer;
            }
            return clientRect;
        }

        public static void DragWindow(Rect position)
        {
        }
    }
}
