// Stand-in for the Unity engine: IMGUI styles and contents (GUIStyle, GUIStyleState, RectOffset, GUIContent).
using System;

namespace UnityEngine
{
    public sealed class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public sealed class GUIContent
    {
        public static GUIContent none = new GUIContent("");

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public string text { get; set; }
        public string tooltip { get; set; } = "";
    }

    public sealed class GUIStyle
    {
        private static readonly GUIStyle NoStyle = new GUIStyle();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }

        public static GUIStyle none => NoStyle;

        public Font font { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();

        // Text metrics: 7 px per character and 18 px per line at font size 14, scaled by the font size.
        private float Scale => (fontSize > 0 ? fontSize : 14) / 14f;

        private float LineHeight => 18f * Scale;

        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * 7f * Scale + padding.horizontal, lines.Length * LineHeight + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (!wordWrap) return CalcSize(content).y;
            float inner = Math.Max(1f, width - padding.horizontal);
            int count = 0;
            foreach (string line in (content?.text ?? "").Split('\n'))
                count += Math.Max(1, (int)Math.Ceiling(line.Length * 7f * Scale / inner));
            return count * LineHeight + padding.vertical;
        }
    }
}
