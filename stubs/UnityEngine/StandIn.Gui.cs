// Stand-in for the Unity engine: the stand-in's own IMGUI controls (clicks, typing, screen size, what was drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class DrawnControl
    {
        public string Kind;
        public string Text;
        public string Tooltip;
        public bool Enabled;
        internal float CenterX, CenterY;
    }

    public static partial class StandIn
    {
        public static IReadOnlyList<DrawnControl> Drawn => GuiFrame.Drawn;

        // Clicks the first enabled control of the last frame showing text, else the first whose tooltip is text.
        public static void Click(string text)
        {
            if (!QueueClick(text, false) && !QueueClick(text, true))
                throw new InvalidOperationException("No enabled control shows \"" + text + "\".");
        }

        private static bool QueueClick(string text, bool byTooltip)
        {
            var drawn = GuiFrame.Drawn;
            for (int i = 0; i < drawn.Count; i++)
            {
                var c = drawn[i];
                if (!c.Enabled || (byTooltip ? c.Tooltip : c.Text) != text) continue;
                int ordinal = 0;
                for (int j = 0; j < i; j++)
                    if (drawn[j].Kind == c.Kind && (byTooltip ? drawn[j].Tooltip : drawn[j].Text) == text) ordinal++;
                GuiFrame.Queue(new GuiFrame.QueuedInput { Type = EventType.MouseDown, Kind = c.Kind, Text = text, ByTooltip = byTooltip, Ordinal = ordinal, MouseX = c.CenterX, MouseY = c.CenterY });
                return true;
            }
            return false;
        }

        // Types text into the Nth text field drawn (0-based), replacing its content.
        public static void Type(int fieldIndex, string text)
        {
            int n = 0;
            foreach (var c in GuiFrame.Drawn)
            {
                if (c.Kind != "TextField" || n++ != fieldIndex) continue;
                GuiFrame.Queue(new GuiFrame.QueuedInput { Type = EventType.KeyDown, Kind = c.Kind, Ordinal = fieldIndex, Typed = text, MouseX = c.CenterX, MouseY = c.CenterY });
                return;
            }
            throw new InvalidOperationException("No text field " + fieldIndex + " was drawn.");
        }

        public static void SetScreenSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
