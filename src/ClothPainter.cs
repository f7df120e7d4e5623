/*
 * Keeps a design for the local character in the player's custom data and writes it onto pieces the
 * player builds, then lets the builder, the holder of the outpost over a piece, or an admin
 * repaint it. On a client, Use on a ClothPaintable runs TryOpen, which opens PainterPanel only
 * when LocalRefusal finds nothing against it. The panel's choice goes through Request. If this
 * game owns the piece's ZDO, Request calls OnRequest directly; otherwise it sends RpcName to the
 * owner, whose ClothPaintMark routes it to OnRequest. On the owner, OnRequest re-checks the sender
 * with Identify, and WriteDesign re-checks MayPaint before storing the normalised design under
 * Kit.DesignKey. Init creates the PainterHost, which is the only thing here that calls
 * PainterPanel.Tick and PainterPanel.OnGUI.
 */
using System;
using UnityEngine;

namespace GuildyMcWarface
{
    /// Lets a piece's builder, the holder of its outpost or an admin paint a design on its cloth.
    public static class ClothPainter
    {
        /// <summary>
        /// The handler that ClothPaintMark.Start registers and the call that Request sends must use
        /// this same name, or requests from other peers go unanswered.
        /// </summary>
        public const string RpcName = "GuildyMcWarface_PaintCloth";
        public const string OwnDesignKey = "GuildyMcWarface_ClothDesign";
        private static GameObject _host;
        /// <summary>
        /// Cached result of LocalInGuild, together with the time it was taken; -1 means never
        /// asked, so the first call always queries GuildColours.
        /// </summary>
        private static bool _inGuild;
        private static float _guildAt = -1f;

        public static bool Enabled
        {
            // A configuration entry that is still null counts as switched on.
            get { return Configuration.painterEnabled == null || Configuration.painterEnabled.Value; }
        }

        public static void Init()
        {
            try
            {
                // A headless game gets no window, but OnRequest needs no host, so paint requests
                // for pieces this game owns are still handled.
                if (Kit.Headless)
                {
                    Plugin.Log.LogInfo("GuildyMcWarface: cloth painter: no graphics device, so no window here; paint requests for pieces this game owns are still checked.");
                    return;
                }
                // A second call to Init does nothing, so only one host ever exists.
                if (_host != null)
                    return;
                _host = new GameObject("GuildyMcWarface_Painter");
                UnityEngine.Object.DontDestroyOnLoad(_host);
                _host.AddComponent<PainterHost>();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: the cloth painter could not start (pieces keep their colours; nobody can paint this session): " + ex.Message);
            }
        }

        public static void OnPrefab(PieceDef def, GameObject clone)
        {
            try
            {
                // Only prefabs with no Use or hover handler of their own get the full
                // ClothPaintable as their handler. The others get ClothPaintMark, which only
                // registers the RPC, so requests sent to them are still answered.
                if (clone.GetComponent<Interactable>() == null && clone.GetComponent<Hoverable>() == null)
                {
                    clone.AddComponent<ClothPaintable>();
                    return;
                }
                clone.AddComponent<ClothPaintMark>();
                // Bed and Container prefabs are left out of this warning. Any prefab that keeps
                // its own handler gets no ClothPaintable, so nothing here opens the painter for
                // it.
                if (clone.GetComponent<Bed>() == null && clone.GetComponent<Container>() == null)
                    Plugin.Log.LogWarning("GuildyMcWarface: " + def.Prefab + " already answers Use with a component the painter does not know: its cloth can be painted by nobody.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: " + def.Prefab + " gets no cloth painter (it keeps its colour): " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when a design was written. Guild members, players with no design of
        /// their own, and any failure leave the ZDO untouched, and the piece shows the default.
        /// </summary>
        public static bool StampOnBuilt(ZDO zdo)
        {
            try
            {
                if (zdo == null || !Enabled || LocalInGuild())
                    return false;
                string own = OwnText();
                if (own.Length == 0)
                    return false;
                zdo.Set(Kit.DesignKey, own);
                return true;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: could not stamp the builder's own design on a new piece (it shows the default): " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same gating as StampOnBuilt. A parse failure or an exception gives false with
        /// design set to null.
        /// </summary>
        public static bool TryOwnDesign(out ClothDesign design)
        {
            design = null;
            try
            {
                return Enabled && !LocalInGuild() && ClothDesign.TryParseDesign(OwnText(), out design);
            }
            catch
            {
                design = null;
                return false;
            }
        }

        /// <summary>
        /// Returns "" when there is no local player, no custom data or no stored entry. Otherwise
        /// it returns the normalised text, so callers always compare normalised strings.
        /// </summary>
        public static string OwnText()
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.m_customData == null)
                return "";
            if (!player.m_customData.TryGetValue(OwnDesignKey, out string design))
                return "";
            return ClothDesign.Normalise(design);
        }

        public static void SetOwn(string design)
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.m_customData == null)
                return;
            string normalised = ClothDesign.Normalise(design);
            // A design that normalises to empty removes the entry instead of storing "", and
            // OnDesign then returns "" in both cases.
            if (normalised.Length == 0)
            {
                player.m_customData.Remove(OwnDesignKey);
                return;
            }
            player.m_customData[OwnDesignKey] = normalised;
        }

        /// Whether the local player is in a guild; asked at most every two seconds.
        public static bool LocalInGuild()
        {
            // Without GuildColours the player is never in a guild, and nothing is cached.
            if (!GuildColours.Installed)
                return false;
            // Example: a query at 10.0 s is reused at 11.5 s; at 12.0 s the difference is no
            // longer under 2, so GuildColours is asked again.
            if (_guildAt >= 0f && Time.unscaledTime - _guildAt < 2f)
                return _inGuild;
            _guildAt = Time.unscaledTime;
            // A failed lookup and a guild id of 0 both count as not in a guild.
            _inGuild = GuildColours.TryOwn(out int guild, out _, out _) && guild != 0;
            return _inGuild;
        }

        public static long Creator(Component piece)
        {
            Piece built = piece != null ? piece.GetComponent<Piece>() : null;
            // Returns 0 when the component has no Piece, and no real player id matches 0.
            if (built == null)
                return 0L;
            return built.GetCreator();
        }

        public static bool MayPaint(Component piece, long playerId, bool admin)
        {
            if (piece == null)
                return false;
            // Admin is checked before the id, so an admin whose player id could not be found (0)
            // still passes.
            if (admin)
                return true;
            if (playerId == 0L)
                return false;
            // A piece that is itself an outpost standard may be painted only by the outpost's
            // holder, so its builder loses the right while the outpost stands.
            OutpostStandard standard = piece.GetComponent<OutpostStandard>();
            if (standard != null && standard.Facts.IsOutpost)
                return standard.Facts.HolderPlayer == playerId;
            // Any other piece may be painted by its builder or by the holder of the nearest
            // standing standard within the outpost radius.
            return Creator(piece) == playerId || HoldsOutpostOf(piece, playerId);
        }

        public static bool HoldsOutpostOf(Component piece, long playerId)
        {
            if (playerId == 0L)
                return false;
            // StandardOf returns the piece's own standard when it has one, otherwise the nearest
            // one within the radius.
            OutpostStandard standard = OutpostColours.StandardOf(piece);
            if (standard == null)
                return false;
            OutpostFacts facts = standard.Facts;
            return facts.IsOutpost && facts.HolderPlayer == playerId;
        }

        /// <summary>
        /// Returns a localisation token giving the reason, or null when painting is allowed. The
        /// guild check comes before the permission check, so a builder who is in a guild sees the
        /// guild message.
        /// </summary>
        public static string LocalRefusal(Component piece)
        {
            Player player = Player.m_localPlayer;
            if (player == null || ZNet.instance == null || piece == null)
                return "$gmw_paint_msg_not_allowed";
            if (!Enabled)
                return "$gmw_paint_msg_off";
            if (LocalInGuild())
                return "$gmw_paint_msg_guild";
            if (!MayPaint(piece, player.GetPlayerID(), ZNet.instance.LocalPlayerIsAdminOrHost()))
            {
                // When an outpost covers the piece, the refusal names the holder rule instead of
                // the generic one.
                OutpostStandard standard = OutpostColours.StandardOf(piece);
                if (standard == null || !standard.Facts.IsOutpost)
                    return "$gmw_paint_msg_not_allowed";
                return "$gmw_paint_msg_not_holder";
            }
            return null;
        }

        /// <summary>
        /// Depends only on its arguments. Example: painter on, not in a guild, local id 42, outpost
        /// 3 held by 42, stored "" and own "abc" gives true; any stored design, or an empty own
        /// design, gives false.
        /// </summary>
        public static bool WantsAutoDesign(OutpostFacts facts, long localPlayerId, string storedDesign, string ownDesign, bool painterOn, bool inGuild)
        {
            return painterOn && !inGuild && localPlayerId != 0L && facts.IsOutpost && facts.HolderPlayer == localPlayerId
                && string.IsNullOrEmpty(storedDesign) && !string.IsNullOrEmpty(ownDesign);
        }

        public static bool LocalMayPaint(Component piece)
        {
            return LocalRefusal(piece) == null;
        }

        public static void TryOpen(Component piece, Humanoid user)
        {
            try
            {
                Player player = Player.m_localPlayer;
                // Only the local player's own Use opens the panel, and not while it is already
                // open.
                if (player == null || user != player || Kit.Headless || PainterPanel.IsOpen)
                    return;
                string refusal = LocalRefusal(piece);
                if (refusal != null)
                {
                    player.Message(MessageHud.MessageType.Center, refusal);
                    return;
                }
                ClothTint tint = piece.GetComponent<ClothTint>();
                // The panel needs a ClothTint with a network view; without one the Use is silently
                // ignored.
                if (tint == null || tint.View == null)
                    return;
                PainterPanel.Open(tint);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: the cloth painter did not open: " + ex.Message);
            }
        }

        public static void Request(ClothTint tint, string design)
        {
            ZNetView view = tint != null ? tint.View : null;
            if (view == null)
                return;
            // The text is normalised before sending, so the RPC carries the same form that
            // WriteDesign compares.
            string normalised = ClothDesign.Normalise(design);
            if (view.IsOwner())
            {
                // The owner calls OnRequest with its own session id, so Identify takes its local
                // branch.
                OnRequest(tint, view, ZDOMan.GetSessionID(), normalised);
                return;
            }
            view.InvokeRPC(RpcName, normalised);
        }

        internal static void OnRequest(Component piece, ZNetView nview, long sender, string design)
        {
            try
            {
                // Only the current owner of the ZDO acts; a request that reaches any other peer is
                // dropped.
                if (nview == null || !nview.IsValid() || !nview.IsOwner())
                    return;
                // It is the owner's own setting that decides whether painting is allowed, not the
                // sender's.
                if (!Enabled)
                {
                    Plugin.Log.LogInfo("GuildyMcWarface: a paint request for " + piece.name + " was refused: the painter is switched off.");
                    return;
                }
                if (!Identify(sender, out long playerId, out bool admin))
                {
                    Plugin.Log.LogInfo(string.Format("GuildyMcWarface: a paint request for {0} from an unknown peer ({1}) was ignored.", piece.name, sender));
                    return;
                }
                WriteDesign(piece, nview, playerId, admin, design);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: a paint request could not be handled (the piece keeps its cloth): " + ex.Message);
            }
        }

        internal static bool WriteDesign(Component piece, ZNetView nview, long playerId, bool admin, string design)
        {
            // Permission is checked again here with the sender's id, whatever the sender's client
            // decided before sending.
            if (!MayPaint(piece, playerId, admin))
            {
                Plugin.Log.LogInfo(string.Format("GuildyMcWarface: a paint request for {0} from player {1} was refused: not its builder, not the holder of its outpost, not an admin.", piece.name, playerId));
                return false;
            }
            string normalised = ClothDesign.Normalise(design);
            ZDO zdo = nview.GetZDO();
            // An unchanged design returns true without writing or logging. An empty string is
            // stored as it is and means the design was taken off.
            if (zdo.GetString(Kit.DesignKey, "") == normalised)
                return true;
            zdo.Set(Kit.DesignKey, normalised);
            Plugin.Log.LogInfo(string.Format("GuildyMcWarface: {0} painted by player {1}{2}: {3}.",
                Utils.GetPrefabName(piece.gameObject), playerId, admin ? " (admin)" : "", normalised.Length > 0 ? normalised : "design taken off"));
            return true;
        }

        /// The player id and admin standing of the peer that sent a request.
        private static bool Identify(long sender, out long playerId, out bool admin)
        {
            playerId = 0L;
            admin = false;
            if (ZNet.instance == null)
                return false;
            // A request from this game's own session uses the local player directly.
            if (sender == ZDOMan.GetSessionID() && Player.m_localPlayer != null)
            {
                playerId = Player.m_localPlayer.GetPlayerID();
                admin = ZNet.instance.LocalPlayerIsAdminOrHost();
                return true;
            }
            // For a remote peer, the sender is matched against the UserID of each listed
            // character. The player id is read from that character's ZDO, or else taken from a
            // loaded Player whose ZDO the sender owns.
            foreach (ZNet.PlayerInfo info in ZNet.instance.GetPlayerList())
            {
                if (info.m_characterID.UserID != sender)
                    continue;
                ZDO character = ZDOMan.instance.GetZDO(info.m_characterID);
                if (character != null)
                    playerId = character.GetLong(ZDOVars.s_playerID, 0L);
                if (playerId == 0L)
                {
                    foreach (Player player in Player.GetAllPlayers())
                    {
                        ZNetView view = player.GetComponent<ZNetView>();
                        if (view != null && view.IsValid() && view.GetZDO().GetOwner() == sender)
                        {
                            playerId = player.GetPlayerID();
                            break;
                        }
                    }
                }
                admin = ZNet.instance.PlayerIsAdmin(info.m_userInfo.m_id);
                // Known when either the id or admin standing was found, so an admin with no
                // resolvable id still reaches WriteDesign.
                return playerId != 0L || admin;
            }
            // A sender that is in no player list is treated as unknown.
            return false;
        }

        internal static string AltUseKeys()
        {
            // Only gamepad use with the non-classic layout shows the AltKeys token; every other
            // case shows AltPlace.
            if (!ZInput.IsNonClassicFunctionality() || !ZInput.IsGamepadActive())
                return "$KEY_AltPlace + $KEY_Use";
            return "$KEY_AltKeys + $KEY_Use";
        }
    }

    /// <summary>
    /// Registers the paint RPC on the piece's network view, so the owner of the piece can receive
    /// requests.
    /// </summary>
    public class ClothPaintMark : MonoBehaviour
    {
        protected ZNetView _nview;

        protected virtual void Start()
        {
            // _nview is set here, so before Start it is null and ClothPaintable's Interact returns
            // false.
            _nview = GetComponent<ZNetView>();
            if (_nview == null || !_nview.IsValid())
                return;
            try
            {
                // Register can throw ArgumentException, as a Dictionary does for a name already
                // added; it is ignored and the handler that was already there stays.
                _nview.Register<string>(ClothPainter.RpcName, (sender, design) => ClothPainter.OnRequest(this, _nview, sender, design));
            }
            catch (ArgumentException)
            {
            }
        }
    }

    /// <summary>
    /// Serves as the Use and hover handler on prefabs that had neither, and opens the painter on
    /// Use.
    /// </summary>
    public class ClothPaintable : ClothPaintMark, Hoverable, Interactable
    {
        public string GetHoverText()
        {
            try
            {
                Piece piece = GetComponent<Piece>();
                string text = piece != null ? piece.m_name : "";
                bool mayPaint = _nview != null && _nview.IsValid() && ClothPainter.LocalMayPaint(this);
                Localization loc = Localization.instance;
                OutpostStandard standard = GetComponent<OutpostStandard>();
                string outpostLines = standard != null ? standard.HoverLines() : "";
                // Outpost lines come back already localised, so only the name and the prompt go
                // through Localize here.
                if (outpostLines.Length > 0 && loc != null)
                    return loc.Localize(text) + outpostLines + (mayPaint ? loc.Localize("\n[<color=yellow><b>$KEY_Use</b></color>] $gmw_paint_hover") : "");
                if (mayPaint)
                    text += "\n[<color=yellow><b>$KEY_Use</b></color>] $gmw_paint_hover";
                return loc != null ? loc.Localize(text) : text;
            }
            catch
            {
                // Any failure shows an empty hover text instead of throwing every frame.
                return "";
            }
        }

        public string GetHoverName()
        {
            Piece piece = GetComponent<Piece>();
            if (piece == null)
                return "";
            return piece.m_name;
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Holding Use does nothing. The result is false even when the panel opens.
            if (hold || _nview == null || !_nview.IsValid())
                return false;
            ClothPainter.TryOpen(this, user);
            return false;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }

    /// <summary>
    /// The single object created by Init; it drives the painter panel every frame.
    /// </summary>
    public class PainterHost : MonoBehaviour
    {
        private void Update()
        {
            try
            {
                PainterPanel.Tick();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: painter: " + ex.Message);
                // After a failing tick is logged, the panel is closed, so the same error is not
                // raised on every following frame.
                PainterPanel.Close(false);
            }
        }

        private void OnGUI()
        {
            PainterPanel.OnGUI();
        }
    }
}
