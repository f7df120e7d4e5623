// Stand-in for the Unity engine: IMGUI automatic layout as a simple flow (GUILayout, GUILayoutUtility, GUILayoutOption).
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal const int WidthKind = 0, HeightKind = 1, ExpandHeightKind = 2;
        internal readonly int Kind;
        internal readonly float Value;

        internal GUILayoutOption(int kind, float value)
        {
            Kind = kind;
            Value = value;
        }

        internal static float Get(GUILayoutOption[] options, int kind, float fallback)
        {
            if (options != null)
                foreach (var o in options)
                    if (o.Kind == kind) return o.Value;
            return fallback;
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
        {
            return GuiFrame.Place(GUILayoutOption.Get(options, GUILayoutOption.WidthKind, width), GUILayoutOption.Get(options, GUILayoutOption.HeightKind, height));
        }

        // width and height are the content area; the style's padding comes on top.
        public static Rect GetRect(float width, float height, GUIStyle style, params GUILayoutOption[] options)
        {
            return GetRect(width + style.padding.horizontal, height + style.padding.vertical, options);
        }

        // A control sized by its content: as wide as the group in a vertical group, as its text in a horizontal one.
        internal static Rect GetRect(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            var size = style.CalcSize(content);
            float w = GUILayoutOption.Get(options, GUILayoutOption.WidthKind, GuiFrame.Current.Horizontal ? size.x : GuiFrame.Free);
            float h = GUILayoutOption.Get(options, GUILayoutOption.HeightKind, style.wordWrap ? style.CalcHeight(content, w) : size.y);
            return GuiFrame.Place(w, h);
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.WidthKind, width);

        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.HeightKind, height);

        /// <summary>
        /// GetRect never reads this option, so ExpandHeight has no effect here, while Unity grows
        /// the control into spare height.
        /// </summary>
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.ExpandHeightKind, expand ? 1f : 0f);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            GUI.Label(GUILayoutUtility.GetRect(content, style, options), content, style);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return Button(new GUIContent(text), style, options);
        }

        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Button(GUILayoutUtility.GetRect(content, style, options), content, style);
        }

        public static void Space(float pixels)
        {
            if (GuiFrame.Current.Horizontal) GuiFrame.Place(pixels, 0f);
            else GuiFrame.Place(0f, pixels);
        }

        // Takes no room: the flow layout has no second pass to share out what is left.
        public static void FlexibleSpace()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            // The options are dropped, so a width or height given to the group has no effect,
            // unlike Unity.
            GuiFrame.BeginGroup(true);
        }

        public static void EndHorizontal()
        {
            GuiFrame.EndGroup();
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
            GuiFrame.BeginGroup(false);
        }

        public static void EndVertical()
        {
            GuiFrame.EndGroup();
        }

        public static void BeginArea(Rect screenRect)
        {
            // Only x, y and width are used, so the area's height neither limits nor clips its
            // content as it does in Unity.
            GuiFrame.BeginClip(screenRect.x, screenRect.y, screenRect.width);
        }

        public static void EndArea()
        {
            GuiFrame.Current = GuiFrame.Current.Parent;
        }

        // The view is as tall as its content; the scroll position only offsets the content.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options)
        {
            // The scrollbar flags, styles and options are ignored, and the position is returned as
            // given, while Unity's returns it moved by the user's scrolling.
            GuiFrame.BeginClip(GuiFrame.NextX - scrollPosition.x, GuiFrame.NextY - scrollPosition.y, GuiFrame.Free);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            var view = GuiFrame.Current;
            GuiFrame.Current = view.Parent;
            GuiFrame.Place(view.Width, view.UsedH);
        }
    }
}
