using System;
using GuildyUI;
using UnityEngine;

using GUI = UnityEngine.GUI;
using GUILayout = UnityEngine.GUILayout;

namespace GuildyMcWarface
{
    /// <summary>An IMGUI window with three fixed zones: a header with a solid
    /// title plate, a bounded vertical scroll body (fill flexibly, scroll
    /// vertically only) and a pinned foot holding the action row. Whatever cannot
    /// fit once the screen is smaller than the design size scrolls inside the body
    /// instead of painting over the panel.</summary>
    internal sealed class PainterWindow
    {
        private readonly int _id;
        private readonly float _width, _designHeight;
        private Rect _rect;
        private bool _placed;
        private Vector2 _bodyScroll;
        private Action _body, _buttons;
        private string _title, _status, _footer;
        private static GUIStyle _wrappedNote, _tooltipStyle;
        private static Texture2D _tooltipBg;

        public static GUIStyle WrappedNote
        {
            get
            {
                if (_wrappedNote == null || _wrappedNote.font != SharedUI.GiltFrameTheme.Note.font || _wrappedNote.fontSize != SharedUI.GiltFrameTheme.Note.fontSize)
                    _wrappedNote = new GUIStyle(SharedUI.GiltFrameTheme.Note) { wordWrap = true };
                return _wrappedNote;
            }
        }

        public PainterWindow(string name, float width, float designHeight)
        {
            _id = ("GuildyMcWarface_" + name).GetStableHashCode();
            _width = width;
            _designHeight = designHeight;
            _rect = new Rect(0, 0, width, designHeight);
        }

        /// <summary>The window's actual rect as laid out, which matches what
        /// <see cref="Draw"/> paints: the composition reads its real width to size
        /// the grids.</summary>
        public Rect Rect => _rect;

        public void Open()
        {
            _bodyScroll = Vector2.zero;
            _rect.width = Mathf.Min(_width, Mathf.Max(200f, Screen.width));
            _rect.height = Mathf.Min(_designHeight, Mathf.Max(200f, Screen.height));
            if (!_placed)
            {
                _rect.x = (Screen.width - _rect.width) * 0.5f;
                _rect.y = (Screen.height - _rect.height) * 0.5f;
            }
            FitToScreen();
        }

        /// <summary>True while any vanilla panel is up that would contend with
        /// this window for the click button or the cursor: the inventory, the
        /// pause menu, the minimap.</summary>
        public static bool VanillaMenuOpen()
        {
            try { return InventoryGui.IsVisible() || Menu.IsVisible() || Minimap.IsOpen(); }
            catch { return false; }
        }

        public void Draw(string title, Action body, string status, Action buttons, string footer)
        {
            SharedUI.GiltFrameTheme.EnsureBuilt(SharedUI.GiltFrameTheme.Gold, 1f, 0, 0);
            _title = title;
            _body = body;
            _status = status;
            _buttons = buttons;
            _footer = footer;
            FitToScreen();
            // Only a real move by dragging marks the window as placed.
            var rect = _rect;
            _rect = GUI.Window(_id, _rect, DrawWindow, GUIContent.none, GUIStyle.none);
            if (_rect.x != rect.x || _rect.y != rect.y)
            {
                FitToScreen();
                _placed = true;
            }
        }

        private void DrawWindow(int id)
        {
            var win = new Rect(0, 0, _rect.width, _rect.height);
            SharedUI.GiltFrameTheme.DrawWindow(win, _title);

            GUILayout.BeginArea(SharedUI.GiltFrameTheme.Body(win));
            GUILayout.BeginVertical();
            _bodyScroll = GUILayout.BeginScrollView(
                _bodyScroll, false, false,
                GUIStyle.none, GUI.skin.verticalScrollbar, GUIStyle.none,
                GUILayout.ExpandHeight(true));
            try { _body?.Invoke(); }
            catch (Exception e) { Plugin.Log.LogWarning($"GuildyMcWarface: painter window: {e.Message}"); }
            GUILayout.EndScrollView();
            GUI.enabled = true; // a body left disabled would grey out everything drawn after it
            if (!string.IsNullOrEmpty(_status))
            {
                GUILayout.Space(4f);
                GUILayout.Label(_status, WrappedNote);
            }
            GUILayout.Space(6f);
            try { _buttons?.Invoke(); }
            catch (Exception e) { Plugin.Log.LogWarning($"GuildyMcWarface: painter window: {e.Message}"); }
            GUILayout.EndVertical();
            GUILayout.EndArea();

            if (!string.IsNullOrEmpty(_footer))
                GUI.Label(SharedUI.GiltFrameTheme.FooterLine(win), _footer, SharedUI.GiltFrameTheme.Footer);
            DrawFloatingTooltip(win);

            GUI.DragWindow(new Rect(0, 0, win.width, win.height));
        }

        private void FitToScreen()
        {
            _rect.width = Mathf.Min(_width, Mathf.Max(200f, Screen.width));
            _rect.height = Mathf.Min(_designHeight, Mathf.Max(200f, Screen.height));
            _rect.x = Mathf.Clamp(_rect.x, 0f, Mathf.Max(0f, Screen.width - _rect.width));
            _rect.y = Mathf.Clamp(_rect.y, 0f, Mathf.Max(0f, Screen.height - _rect.height));
        }

        /// <summary>Draws the hovered element's tooltip next to the mouse, after the
        /// body and kept inside the window, flipping above the mouse near the
        /// bottom edge.</summary>
        private static void DrawFloatingTooltip(Rect win)
        {
            if (string.IsNullOrEmpty(GUI.tooltip)) return;
            if (_tooltipStyle == null || _tooltipBg == null)
            {
                _tooltipBg = new Texture2D(1, 1);
                _tooltipBg.SetPixel(0, 0, new Color(0.1f, 0.08f, 0.05f, 0.97f));
                _tooltipBg.Apply();
                _tooltipStyle = new GUIStyle(SharedUI.GiltFrameTheme.Note)
                {
                    wordWrap = true,
                    padding = new RectOffset(9, 9, 7, 7),
                    normal = { background = _tooltipBg, textColor = new Color(0.92f, 0.87f, 0.74f, 1f) },
                };
            }
            var content = new GUIContent(GUI.tooltip);
            float maxW = Mathf.Min(300f, win.width - 24f);
            float height = _tooltipStyle.CalcHeight(content, maxW);
            var m = Event.current.mousePosition;
            var r = new Rect(m.x + 16f, m.y + 24f, maxW, height);
            if (r.xMax > win.width - 8f) r.x = Mathf.Max(8f, win.width - 8f - maxW);
            if (r.yMax > win.height - 8f) r.y = m.y - height - 10f;
            GUI.Label(r, content, _tooltipStyle);
        }
    }
}
