/*
 * Drives the paint palette for one piece at a time; a non-null piece means the panel is open.
 * OnGUI draws the window, and every click only stores a deferred action, which runs at the start
 * of a later Repaint event. Colour and pattern edits change the working design and mark it dirty.
 * Tick closes the panel when the player or piece becomes unusable, and pushes a sealed copy to the
 * piece's preview once edits have paused. Apply and Reset send a request, record the expected
 * string in Applied and close while keeping the preview. TickApplied then clears that preview on
 * confirmation or timeout.
 */
using System;
using System.Collections.Generic;
using GuildyUI;
using UnityEngine;

using GUI = UnityEngine.GUI;
using GUILayout = UnityEngine.GUILayout;

namespace GuildyMcWarface
{
    /// <summary>The palette window: pattern, colours and emblem for one piece,
    /// previewed locally after a short delay. Applying sends the design to the
    /// server and keeps the preview until the piece's replicated string confirms
    /// it or the request times out.</summary>
    internal static class PainterPanel
    {
        private const float Width = 660f;
        private const float Height = 720f;
        /// <summary>
        /// Largest player-to-piece distance, in world units, before Tick closes the panel.
        /// </summary>
        private const float CloseDistance = 10f;
        /// <summary>
        /// Seconds of unscaled time after the last edit before the preview refreshes. For example,
        /// an edit at 10.0 s previews at 10.2 s or later, and each further edit restarts the wait.
        /// </summary>
        private const float PreviewDelay = 0.2f;
        /// <summary>
        /// Seconds a sent request may go unconfirmed before TickApplied drops it and tells the
        /// player.
        /// </summary>
        private const float ApplyTimeout = 6f;

        /// <summary>
        /// The piece being edited; IsOpen and every draw depend on it being non-null.
        /// </summary>
        private static ClothTint _tint;
        private static ClothDesign _design;
        private static readonly PainterWindow Window = new PainterWindow("ClothPainter", Width, Height);
        /// <summary>
        /// Text of each hex field as typed, keyed by slot ("main", "second", "emblem"), so partial
        /// input survives between frames; Open clears it.
        /// </summary>
        private static readonly Dictionary<string, string> HexBuffers = new Dictionary<string, string>();
        private static string _title;
        private static string _message;
        private static bool _dirty;
        /// <summary>
        /// Cached at Open; only decides whether the outpost note is shown.
        /// </summary>
        private static bool _inOutpost;
        private static float _dirtyAt;
        /// <summary>
        /// At most one deferred click action; a later click before the next Repaint replaces an
        /// earlier one.
        /// </summary>
        private static Action _pending;
        /// <summary>
        /// Frame count of the Esc press that closed the panel, -1 before any; the Menu.Show prefix
        /// compares it with the current frame.
        /// </summary>
        internal static int ClosedByEscFrame = -1;

        /// <summary>Keeps the last request per piece until the replicated string
        /// confirms it or it times out.</summary>
        private static readonly List<(ClothTint tint, string text, float timeout)> Applied = new List<(ClothTint, string, float)>();

        public static bool IsOpen => _tint != null;
        public static ClothTint Piece => _tint;
        public static ClothDesign Design => _design;

        internal static void Open(ClothTint tint)
        {
            _tint = tint;
            _design = StartingDesign(tint);
            // The piece's localized name, or the object's name when there is none.
            var piece = tint.GetComponent<Piece>();
            string kind = piece != null && Localization.instance != null ? Localization.instance.Localize(piece.m_name) : tint.name;
            _title = GmwText.L("gmw_paint_title") + ": " + kind;
            // Only whether outpost colours exist matters here; the colours themselves are
            // discarded.
            _inOutpost = OutpostColours.TryFor(tint, out _);
            HexBuffers.Clear();
            _message = null;
            _dirty = false;
            _pending = null;
            // Forgets any request for this piece still awaiting confirmation, so no timeout
            // message comes from it while it is edited again.
            Applied.RemoveAll(a => a.tint == tint);
            Window.Open();
        }

        /// <summary>Starts from the piece's own paint when it has one. A piece with
        /// no design of its own offers the local player's own design when there is
        /// one; otherwise a fresh design keeps only the main colour.</summary>
        private static ClothDesign StartingDesign(ClothTint tint)
        {
            var own = tint.Own();
            if (own != null && own.IsPainted) return own.Clone();
            // Only a piece with no design at all takes the player's design; a piece whose design
            // exists but is unpainted falls through to the fresh design.
            if (own == null && ClothPainter.TryOwnDesign(out var mine)) return mine.Clone();
            return new ClothDesign { Main = (own ?? ClothDesign.Default()).Main }.Seal();
        }

        public static void Close(bool keepPreview = false)
        {
            // Apply and Reset pass true so the sent design stays visible until TickApplied
            // confirms it or it times out.
            if (_tint != null && !keepPreview) _tint.SetPreview(null);
            _tint = null;
            // Drops a queued click so it cannot act after the panel has closed.
            _pending = null;
        }

        /// <summary>Unlocks and shows the cursor while the palette is open.</summary>
        internal static void FreeCursor()
        {
            if (!IsOpen) return;
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            if (!Cursor.visible) Cursor.visible = true;
        }

        public static void Tick()
        {
            // Runs before the IsOpen check, so requests are still confirmed or timed out after the
            // panel has closed.
            TickApplied();
            if (!IsOpen) return;
            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead() || player.InCutscene() || _tint == null || _tint.View == null
                || !ClothPainter.Enabled || Vector3.Distance(player.transform.position, _tint.transform.position) > CloseDistance
                || PainterWindow.VanillaMenuOpen())
            {
                Close();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Recorded so the Menu.Show prefix can also refuse the pause menu in this same
                // frame, after the panel is already closed.
                ClosedByEscFrame = Time.frameCount;
                Close();
                return;
            }

            // Debounce: the preview is rebuilt only once no edit has come for PreviewDelay
            // seconds.
            if (_dirty && Time.unscaledTime - _dirtyAt >= PreviewDelay)
            {
                _dirty = false;
                // A sealed clone, so further edits to the working design do not change the preview
                // until the next refresh.
                _tint.SetPreview(_design.Clone().Seal());
            }
        }

        /// <summary>Every request keeps its preview until the piece's own string
        /// confirms it or it times out; a timeout is reported to the player. The
        /// preview of the piece whose panel is open is left alone.</summary>
        private static void TickApplied()
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited.
            for (int i = Applied.Count - 1; i >= 0; i--)
            {
                var (tint, text, timeout) = Applied[i];
                if (tint == null || tint.View == null) { Applied.RemoveAt(i); continue; }

                // Confirmed when the replicated design string equals what was sent. For a Reset
                // the text is "", so a missing key also counts as confirmed.
                if (tint.View.GetZDO().GetString(Kit.DesignKey, "") == text)
                {
                    // The open piece's preview belongs to the panel and is left as it is.
                    if (tint != _tint) tint.SetPreview(null);
                    Applied.RemoveAt(i);
                    continue;
                }
                // For example, a request sent at 100 s times out once unscaled time passes 106 s.
                if (Time.unscaledTime > timeout)
                {
                    if (tint != _tint) tint.SetPreview(null);
                    Applied.RemoveAt(i);
                    Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "$gmw_paint_msg_not_taken");
                }
            }
        }

        private static void MarkDirty()
        {
            _dirty = true;
            _dirtyAt = Time.unscaledTime;
        }

        public static void OnGUI()
        {
            // Clicks are applied only at Repaint, after the Layout pass has run, so the controls
            // laid out and painted in one event pair stay the same.
            if (_pending != null && Event.current.type == EventType.Repaint)
            {
                var act = _pending;
                // Cleared before running, so an action that throws is not retried every frame.
                _pending = null;
                try { act(); }
                catch (Exception e) { Plugin.Log.LogWarning($"GuildyMcWarface: painter: {e.Message}"); }
            }
            // The deferred action may have closed the panel.
            if (!IsOpen) return;
            FreeCursor();
            Window.Draw(_title, DrawBody, _message, DrawButtons, T("gmw_paint_footer"));
        }

        private static string T(string key) => GmwText.L(key);

        private static void DrawBody()
        {
            GUILayout.Label(T("gmw_paint_hint"), PainterWindow.WrappedNote);
            GUILayout.Label(T("gmw_paint_where"), PainterWindow.WrappedNote);
            if (_inOutpost) GUILayout.Label(T("gmw_paint_outpost"), PainterWindow.WrappedNote);

            Section("gmw_paint_sec_pattern");
            Grid(ClothPatterns.Ids, _design.Pattern, 5,
                id => { _design.Pattern = id; MarkDirty(); },
                id => T("gmw_pattern_" + id));

            Section("gmw_paint_sec_main");
            ColourRow("main", _design.Main, c => { _design.Main = c; MarkDirty(); }, true);

            Section("gmw_paint_sec_second");
            // The second colour is editable only when the pattern is not "solid".
            ColourRow("second", _design.Second, c => { _design.Second = c; MarkDirty(); }, _design.Pattern != "solid");

            Section("gmw_paint_sec_emblem");
            Grid(ClothEmblems.Ids, _design.Emblem, 4,
                id => { _design.Emblem = id; MarkDirty(); },
                id => T("gmw_emblem_" + id));

            bool hasEmblem = _design.Emblem != "none";
            Section("gmw_paint_sec_emblem_colour");
            ColourRow("emblem", _design.EmblemColour, c => { _design.EmblemColour = c; MarkDirty(); }, hasEmblem);

            Section("gmw_paint_sec_emblem_size");
            GUI.enabled = hasEmblem;
            string[] sizeKeys = { "gmw_paint_size_small", "gmw_paint_size_medium", "gmw_paint_size_large" };
            float sw = 110f;
            // All three size buttons share the widest label's width, at least 110.
            foreach (string k in sizeKeys) sw = Math.Max(sw, Fit(new GUIContent(T(k)), SharedUI.GiltFrameTheme.Primary, 110f));
            GUILayout.BeginHorizontal();
            for (int i = 0; i < 3; i++)
            {
                // A per-iteration local is captured, because the loop's i is one shared variable
                // that ends at 3.
                int size = i + 1;
                if (GUILayout.Button(T(sizeKeys[i]), _design.EmblemSize == size ? SharedUI.GiltFrameTheme.Primary : SharedUI.GiltFrameTheme.Button, GUILayout.Width(sw)))
                    _pending = () => { _design.EmblemSize = size; MarkDirty(); };
                GUILayout.Space(4f);
            }
            GUILayout.EndHorizontal();
            // Re-enables GUI after the emblem-size row, which was disabled without an emblem.
            GUI.enabled = true;
        }

        private static void DrawButtons()
        {
            var applyContent = new GUIContent(T("gmw_paint_apply"), T("gmw_paint_apply_tip"));
            var resetContent = new GUIContent(T("gmw_paint_reset"), T("gmw_paint_reset_tip"));
            var cancelContent = new GUIContent(T("gmw_paint_cancel"), T("gmw_paint_cancel_tip"));
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(applyContent, SharedUI.GiltFrameTheme.Primary, GUILayout.Width(Fit(applyContent, SharedUI.GiltFrameTheme.Primary, 150f)))) _pending = Apply;
            GUILayout.Space(4f);
            if (GUILayout.Button(resetContent, SharedUI.GiltFrameTheme.Button, GUILayout.Width(Fit(resetContent, SharedUI.GiltFrameTheme.Button, 150f)))) _pending = Reset;
            GUILayout.FlexibleSpace();
            // Wrapped in a lambda because Close's optional parameter keeps it from matching
            // Action.
            if (GUILayout.Button(cancelContent, SharedUI.GiltFrameTheme.Button, GUILayout.Width(Fit(cancelContent, SharedUI.GiltFrameTheme.Button, 150f)))) _pending = () => Close();
            GUILayout.EndHorizontal();
        }

        private static void Section(string key)
        {
            GUILayout.Space(8f);
            GUILayout.Label(T(key), SharedUI.GiltFrameTheme.Header);
        }

        /// <summary>Width for a button label: the given floor or the style's own
        /// requirement, whichever is larger, with room for its padding and border.</summary>
        private static float Fit(GUIContent content, GUIStyle style, float min) => Math.Max(min, style.CalcSize(content).x + 20f);

        /// <summary>Inner width of the body's grid, from the window's own rect.</summary>
        private static float BodyWidth()
        {
            var win = Window.Rect;
            // The body rect is computed for a window at the origin, minus 20 px, so only its size
            // matters.
            return SharedUI.GiltFrameTheme.Body(new Rect(0f, 0f, win.width, win.height)).width - 20f;
        }

        /// <summary>Fixed-width grid of toggle buttons, so nothing relies on the
        /// layout's inner width, and the column count follows the window's own width.</summary>
        private static void Grid(string[] ids, string selected, int maxColumns, Action<string> pick, Func<string, string> label)
        {
            float cell = 104f;
            // Every cell takes the widest label's width, at least 104, so all rows line up.
            foreach (string i in ids) cell = Math.Max(cell, Fit(new GUIContent(label(i)), SharedUI.GiltFrameTheme.Primary, 104f));
            // Each cell uses cell + 4 px with its trailing space. For example, a body 600 wide
            // with 104-px cells gives floor(604 / 108) = 5, then clamped to 1..maxColumns.
            int cols = Mathf.Clamp(Mathf.FloorToInt((BodyWidth() + 4f) / (cell + 4f)), 1, maxColumns);
            // Each row starts cols entries after the previous one; the last row may be short.
            for (int row = 0; row < ids.Length; row += cols)
            {
                GUILayout.BeginHorizontal();
                for (int i = row; i < Math.Min(ids.Length, row + cols); i++)
                {
                    string id = ids[i];
                    if (GUILayout.Button(label(id), id == selected ? SharedUI.GiltFrameTheme.Primary : SharedUI.GiltFrameTheme.Button, GUILayout.Width(cell)))
                        _pending = () => pick(id);
                    GUILayout.Space(4f);
                }
                GUILayout.EndHorizontal();
                GUILayout.Space(2f);
            }
        }

        /// <summary>Two rows of eight palette swatches, with a free hex field on the
        /// first row. Hex entry only takes effect once it holds exactly six hex
        /// digits.</summary>
        private static void ColourRow(string slot, Color32 current, Action<Color32> pick, bool enabled)
        {
            // GUI.enabled greys out and blocks the swatches and the hex field of a slot that does
            // not apply.
            GUI.enabled = enabled;
            var palette = ClothDesign.Palette;
            for (int row = 0; row < 2; row++)
            {
                GUILayout.BeginHorizontal();
                // Up to 16 swatches, eight per row, fewer if the palette is shorter.
                for (int col = row * 8; col < row * 8 + 8 && col < palette.Length; col++)
                {
                    Color32 c = palette[col];
                    string hex = "#" + ClothDesign.Hex(c);
                    var rect = GUILayoutUtility.GetRect(34f, 26f, GUILayout.Width(34f), GUILayout.Height(26f));
                    // Disabled swatches are drawn at 35% alpha.
                    SharedUI.GiltFrameTheme.DrawFill(rect, new Color(c.r / 255f, c.g / 255f, c.b / 255f, enabled ? 1f : 0.35f));
                    if (SameColour(c, current)) SharedUI.GiltFrameTheme.DrawOutline(rect, SharedUI.GiltFrameTheme.GoldBright, 3f);
                    else SharedUI.GiltFrameTheme.DrawOutline(rect, SharedUI.GiltFrameTheme.MetalDeep(0.9f), 1f);
                    if (GUI.Button(rect, new GUIContent("", hex), GUIStyle.none))
                        _pending = () => { pick(c); HexBuffers[slot] = hex; };
                    GUILayout.Space(4f);
                }
                if (row == 0)
                {
                    GUILayout.Space(10f);
                    // With no buffer yet, the field shows the current colour.
                    if (!HexBuffers.TryGetValue(slot, out string buffer)) buffer = "#" + ClothDesign.Hex(current);
                    var rect = GUILayoutUtility.GetRect(96f, 26f, SharedUI.GiltFrameTheme.Field, GUILayout.Width(96f));
                    // Seven characters: a '#' plus six hex digits.
                    string typed = GUI.TextField(rect, buffer, 7, SharedUI.GiltFrameTheme.Field);
                    // An empty, unstyled label over the field carries its tooltip.
                    GUI.Label(rect, new GUIContent("", T("gmw_paint_hex_tip")), GUIStyle.none);
                    if (typed != buffer)
                    {
                        // Stored even when invalid, so a half-typed value stays in the field.
                        HexBuffers[slot] = typed;
                        // For example, " #a1b2c3" trims to "a1b2c3"; its six digits are then
                        // parsed.
                        string h = typed.Trim().TrimStart('#');
                        if (h.Length == 6 && ClothDesign.TryParseColour(h, out Color32 parsed))
                            _pending = () => pick(parsed);
                    }
                }
                GUILayout.EndHorizontal();
                GUILayout.Space(3f);
            }
            GUI.enabled = true;
        }

        /// <summary>
        /// Alpha is ignored, so a swatch is marked whatever the stored colour's alpha.
        /// </summary>
        private static bool SameColour(Color32 a, Color32 b) => a.r == b.r && a.g == b.g && a.b == b.b;

        internal static void Apply()
        {
            if (_tint == null) return;
            // Refused locally: report it and keep the panel open.
            if (ClothPainter.LocalRefusal(_tint) != null) { _message = T("gmw_paint_no_keeper_guild"); return; }
            // Sealed clone, so the preview and the sent text come from one snapshot.
            var design = _design.Clone().Seal();
            _tint.SetPreview(design);
            ClothPainter.Request(_tint, design.Text);
            ClothPainter.SetOwn(design.Text);
            // Only the latest request per piece is tracked; an earlier entry is replaced.
            Applied.RemoveAll(a => a.tint == _tint);
            Applied.Add((_tint, design.Text, Time.unscaledTime + ApplyTimeout));
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, "$gmw_paint_msg_painted");
            Close(true);
        }

        internal static void Reset()
        {
            if (_tint == null) return;
            // Refused locally, as Apply is: the own design stays and the panel stays open.
            if (ClothPainter.LocalRefusal(_tint) != null) { _message = T("gmw_paint_no_keeper_guild"); return; }
            // Kept in a local, since Close at the end clears _tint.
            var tint = _tint;
            ClothPainter.Request(tint, "");
            ClothPainter.SetOwn("");
            // Previews the piece's stored tint when it parses as unpainted,
            // otherwise the default design.
            string stored = tint.View != null ? tint.View.GetZDO().GetString(Kit.TintKey, "") : "";
            tint.SetPreview(ClothDesign.TryParse(stored, out var own) && !own.IsPainted ? own : ClothDesign.Default());
            Applied.RemoveAll(a => a.tint == tint);
            // "" is the expected text, matching the empty request sent above.
            Applied.Add((tint, "", Time.unscaledTime + ApplyTimeout));
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, "$gmw_paint_msg_reset");
            Close(true);
        }
    }
}
