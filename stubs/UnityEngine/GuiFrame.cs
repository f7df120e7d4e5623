// Stand-in for the Unity engine: the IMGUI frame driver that the stand-in's frame loop calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class GuiFrame
    {
        internal sealed class QueuedInput
        {
            public EventType Type;
            public KeyCode Key;
            public string Kind;
            public string Text;
            public bool ByTooltip;
            public int Ordinal;
            public string Typed;
            public float MouseX, MouseY;
        }

        internal sealed class Group
        {
            public Group Parent;
            public bool Horizontal;
            public float OriginX, OriginY;
            public float X, Y, Width;
            public float UsedW, UsedH;
        }

        private static readonly Queue<QueuedInput> Pending = new Queue<QueuedInput>();
        private static QueuedInput _frameInput;
        private static QueuedInput _eventInput;
        private static int _matches;
        private static List<DrawnControl> _drawing;
        internal static IReadOnlyList<DrawnControl> Drawn = new List<DrawnControl>();
        internal static float MouseX = -1f, MouseY = -1f;
        internal static Group Current;

        internal static void BeginFrame()
        {
            // Takes at most one queued input per frame, so several queued inputs are spread over
            // that many frames, while Unity hands every pending event to OnGUI within the same
            // frame.
            _frameInput = Pending.Count > 0 ? Pending.Dequeue() : null;
        }

        internal static void Run(List<Action> onGuiCalls)
        {
            Pass(onGuiCalls, new Event(EventType.Layout), null);
            if (_frameInput != null)
            {
                var input = _frameInput;
                _frameInput = null;
                if (input.Kind != null)
                {
                    MouseX = input.MouseX;
                    MouseY = input.MouseY;
                }
                Pass(onGuiCalls, new Event(input.Type) { keyCode = input.Key }, input);
            }
            var drawn = new List<DrawnControl>();
            _drawing = drawn;
            Pass(onGuiCalls, new Event(EventType.Repaint), null);
            _drawing = null;
            Drawn = drawn;
            Event.current = null;
        }

        internal static void Queue(QueuedInput input)
        {
            Pending.Enqueue(input);
        }

        internal static void QueueKey(KeyCode key)
        {
            Pending.Enqueue(new QueuedInput { Type = EventType.KeyDown, Key = key });
        }

        private static void Pass(List<Action> calls, Event e, QueuedInput input)
        {
            _eventInput = input;
            _matches = 0;
            foreach (var call in calls)
            {
                Event.current = e;
                GUI.enabled = true;
                GUI.color = Color.white;
                GUI.tooltip = "";
                Current = new Group { Width = Screen.width };
                try
                {
                    call();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            _eventInput = null;
        }

        // Records a control; true when the running input event is aimed at it and it is enabled.
        internal static bool Control(string kind, Rect r, GUIContent content)
        {
            string text = content?.text ?? "";
            string tip = content?.tooltip ?? "";
            bool enabled = GUI.enabled;
            float ax = Current.OriginX + r.x;
            float ay = Current.OriginY + r.y;
            _drawing?.Add(new DrawnControl { Kind = kind, Text = text, Tooltip = tip, Enabled = enabled, CenterX = ax + r.width * 0.5f, CenterY = ay + r.height * 0.5f });
            if (enabled && tip.Length > 0 && MouseX >= ax && MouseX < ax + r.width && MouseY >= ay && MouseY < ay + r.height)
                GUI.tooltip = tip;
            var input = _eventInput;
            // A queued input finds its control by kind, then by text or tooltip, then by its
            // ordinal among the matches in this pass, and not by the mouse position and control
            // IDs that Unity uses.
            if (input == null || input.Kind != kind || Event.current.type == EventType.Used) return false;
            if (input.Text != null && (input.ByTooltip ? tip : text) != input.Text) return false;
            return _matches++ == input.Ordinal && enabled;
        }

        internal static string Typed => _eventInput?.Typed;

        internal static void BeginGroup(bool horizontal)
        {
            var p = Current;
            Current = new Group
            {
                Parent = p,
                Horizontal = horizontal,
                OriginX = p.OriginX,
                OriginY = p.OriginY,
                X = p.Horizontal ? p.X + p.UsedW : p.X,
                Y = p.Horizontal ? p.Y : p.Y + p.UsedH,
                Width = Free,
            };
        }

        internal static void EndGroup()
        {
            var g = Current;
            Current = g.Parent;
            Place(g.UsedW, g.UsedH);
        }

        // A group with its own origin (window, area, scroll view), at (x, y) of the current coordinates.
        internal static void BeginClip(float x, float y, float width)
        {
            var p = Current;
            Current = new Group { Parent = p, OriginX = p.OriginX + x, OriginY = p.OriginY + y, Width = width };
        }

        internal static float Free => Current.Horizontal ? Math.Max(0f, Current.Width - Current.UsedW) : Current.Width;

        internal static float NextX => Current.Horizontal ? Current.X + Current.UsedW : Current.X;

        internal static float NextY => Current.Horizontal ? Current.Y : Current.Y + Current.UsedH;

        internal static Rect Place(float w, float h)
        {
            var g = Current;
            var r = new Rect(NextX, NextY, w, h);
            if (g.Horizontal)
            {
                g.UsedW += w;
                g.UsedH = Math.Max(g.UsedH, h);
            }
            else
            {
                g.UsedH += h;
                g.UsedW = Math.Max(g.UsedW, w);
            }
            return r;
        }
    }
}
