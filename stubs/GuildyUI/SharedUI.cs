// Stand-in for the maker's shared IMGUI theme (GuildyUI): a plain gilt frame, styles built lazily from GUIStyle.
using System;
using UnityEngine;

namespace GuildyUI
{
    public static class SharedUI
    {
        public static class GiltFrameTheme
        {
            private const float Margin = 14f;
            private const float HeaderHeight = 48f;
            private const float FooterHeight = 30f;

            public static readonly Color Gold = new Color(0.83f, 0.66f, 0.29f, 1f);
            public static readonly Color GoldBright = new Color(1f, 0.84f, 0.42f, 1f);
            private static readonly Color Parchment = new Color(0.92f, 0.87f, 0.74f, 1f);

            private static GUIStyle _primary, _button, _header, _field, _note, _footer;
            private static Color _accent;
            private static float _scale;
            private static int _fontDelta, _padDelta;
            private static Texture2D _white;

            public static GUIStyle Primary => Built(ref _primary);
            public static GUIStyle Button => Built(ref _button);
            public static GUIStyle Header => Built(ref _header);
            public static GUIStyle Field => Built(ref _field);
            public static GUIStyle Note => Built(ref _note);
            public static GUIStyle Footer => Built(ref _footer);

            public static Color MetalDeep(float alpha) => new Color(0.16f, 0.14f, 0.12f, alpha);

            // Builds the styles for an accent colour, a scale of the font sizes, and extra font size and padding;
            // again only when one of them changes.
            public static void EnsureBuilt(Color accent, float scale, int fontDelta, int padDelta)
            {
                if (_primary != null && accent == _accent && scale == _scale && fontDelta == _fontDelta && padDelta == _padDelta) return;
                _accent = accent;
                _scale = scale;
                _fontDelta = fontDelta;
                _padDelta = padDelta;
                _button = Make(14, 8, 5, Parchment);
                _primary = Make(14, 8, 5, accent);
                _header = Make(16, 2, 2, accent);
                _field = Make(14, 6, 4, Parchment);
                _note = Make(12, 2, 2, Parchment);
                _footer = Make(11, 2, 2, accent);
            }

            public static Rect Body(Rect win) => new Rect(win.x + Margin, win.y + HeaderHeight, win.width - 2f * Margin, win.height - HeaderHeight - FooterHeight);

            public static Rect FooterLine(Rect win) => new Rect(win.x + Margin, win.y + win.height - FooterHeight + 4f, win.width - 2f * Margin, FooterHeight - 8f);

            // The frame, and the title as a label on a plate across the top.
            public static void DrawWindow(Rect win, string title)
            {
                DrawFill(win, MetalDeep(0.96f));
                DrawOutline(win, Gold, 2f);
                var plate = new Rect(win.x + Margin, win.y + 8f, win.width - 2f * Margin, HeaderHeight - 16f);
                DrawFill(plate, MetalDeep(1f));
                GUI.Label(plate, title, Header);
            }

            public static void DrawFill(Rect rect, Color colour)
            {
                if (_white == null)
                {
                    _white = new Texture2D(1, 1);
                    _white.SetPixel(0, 0, Color.white);
                    _white.Apply();
                }
                var old = GUI.color;
                GUI.color = colour;
                GUI.DrawTexture(rect, _white);
                GUI.color = old;
            }

            public static void DrawOutline(Rect rect, Color colour, float thickness)
            {
                DrawFill(new Rect(rect.x, rect.y, rect.width, thickness), colour);
                DrawFill(new Rect(rect.x, rect.y + rect.height - thickness, rect.width, thickness), colour);
                DrawFill(new Rect(rect.x, rect.y, thickness, rect.height), colour);
                DrawFill(new Rect(rect.x + rect.width - thickness, rect.y, thickness, rect.height), colour);
            }

            // Reads a style, building the default look first when nothing is built yet.
            private static GUIStyle Built(ref GUIStyle style)
            {
                if (_primary == null) EnsureBuilt(Gold, 1f, 0, 0);
                return style;
            }

            private static GUIStyle Make(int fontSize, int padX, int padY, Color text)
            {
                return new GUIStyle
                {
                    fontSize = (int)Math.Round(fontSize * _scale) + _fontDelta,
                    padding = new RectOffset(padX + _padDelta, padX + _padDelta, padY + _padDelta, padY + _padDelta),
                    normal = { textColor = text },
                };
            }
        }
    }
}
