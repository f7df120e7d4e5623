/*
 * Keeps a static list of OutpostStandard components: Awake adds each one, OnDestroy removes it,
 * and Nearest drops any that are dead. For a cloth piece, it picks the standing standard that
 * governs it by horizontal distance within Radius. TryFor gives the design a piece should wear;
 * StandardOf gives the standard that ClothPainter uses for permission. Each standard compares its
 * ZDO's data revision once a second. When its shown design changes, or when it starts or is
 * destroyed, it calls Refresh to re-tint nearby cloth. A standard whose holder is the local player
 * and that wears no design gets that player's own design through ClothPainter.Request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace GuildyMcWarface
{
    /// Cloth pieces near an outpost standard wear the standard's design.
    public static class OutpostColours
    {
        private static bool _warned;

        /// <summary>
        /// A missing configuration entry means 30; a value of 0 or less makes TryFor, StandardOf
        /// and Refresh all return early.
        /// </summary>
        public static float Radius
        {
            get
            {
                if (Configuration.outpostRadius == null)
                    return 30f;
                return Configuration.outpostRadius.Value;
            }
        }

        public static IReadOnlyList<OutpostStandard> Standards
        {
            get { return Standing; }
        }

        public static void OnPrefab(PieceDef def, GameObject clone)
        {
            if (def == null || !def.IsStandard || !Kit.IsAlive(clone))
                return;
            // Only standard definitions get the component, and an existing one is kept.
            if (clone.GetComponent<OutpostStandard>() == null)
                clone.AddComponent<OutpostStandard>();
        }

        public static bool TryFor(ClothTint piece, out ClothDesign design)
        {
            return TryFor(piece, Radius, out design);
        }

        public static bool TryFor(ClothTint piece, float radius, out ClothDesign design)
        {
            design = null;
            try
            {
                if (radius <= 0f || Standing.Count == 0 || !Kit.IsAlive(piece))
                    return false;
                // A standard never takes another standard's design; it shows its own.
                if (piece.GetComponent<OutpostStandard>() != null)
                    return false;
                // Tints without a network view are left with their own colour.
                if (piece.View == null)
                    return false;
                OutpostStandard standard = Nearest(piece.transform.position, radius);
                if (standard == null)
                    return false;
                design = standard.Shows();
                return design != null;
            }
            catch (Exception ex)
            {
                Warn(Kit.IsAlive(piece) ? piece.name : "a piece", ex);
                design = null;
                return false;
            }
        }

        /// The nearest standing standard within the radius; on a tie, the one with the lower id.
        public static OutpostStandard Nearest(Vector3 at, float radius)
        {
            OutpostStandard best = null;
            // Distances are squared and horizontal, so height is ignored. Example: radius 30 gives
            // 900, and a standard 20 m east and 25 m north scores 1025 and is skipped.
            float bestDistance = radius * radius;
            ZDOID bestId = default(ZDOID);
            // The loop runs backwards so that RemoveAt on a dead entry skips none of the rest.
            for (int i = Standing.Count - 1; i >= 0; i--)
            {
                OutpostStandard standard = Standing[i];
                if (!Kit.IsAlive(standard))
                {
                    Standing.RemoveAt(i);
                    continue;
                }
                if (!standard.IsStanding)
                    continue;
                Vector3 position = standard.transform.position;
                float dx = position.x - at.x;
                float dz = position.z - at.z;
                float distance = dx * dx + dz * dz;
                if (distance > bestDistance)
                    continue;
                ZDOID id = standard.Id;
                // Because distance is at most bestDistance here, != means strictly closer. An
                // equal distance goes to the lower ZDOID, so the choice does not depend on list
                // order.
                if (best == null || distance != bestDistance || id.CompareTo(bestId) < 0)
                {
                    best = standard;
                    bestDistance = distance;
                    bestId = id;
                }
            }
            return best;
        }

        public static OutpostStandard StandardOf(Component piece)
        {
            try
            {
                if (!Kit.IsAlive(piece))
                    return null;
                OutpostStandard own = piece.GetComponent<OutpostStandard>();
                // A standard answers for itself only while its view is valid and is never given a
                // neighbour's.
                if (own != null)
                    return own.IsStanding ? own : null;
                float radius = Radius;
                if (radius <= 0f || Standing.Count == 0)
                    return null;
                ClothTint tint = piece.GetComponent<ClothTint>();
                if (tint == null || tint.View == null)
                    return null;
                return Nearest(piece.transform.position, radius);
            }
            catch (Exception ex)
            {
                Warn(Kit.IsAlive(piece) ? piece.name : "a piece", ex);
                return null;
            }
        }

        internal static void Add(OutpostStandard s)
        {
            // The Contains check keeps duplicates out of the list.
            if (!Standing.Contains(s))
                Standing.Add(s);
        }

        internal static bool Remove(OutpostStandard s)
        {
            return Standing.Remove(s);
        }

        internal static void Refresh(Vector3 centre, float radius)
        {
            if (Kit.Headless || radius <= 0f)
                return;
            float radiusSquared = radius * radius;
            // Loops over a copy, so the walk is unaffected if Instances changes while Apply runs.
            foreach (ClothTint tint in new List<ClothTint>(ClothTint.Instances))
            {
                if (!Kit.IsAlive(tint) || tint.GetComponent<OutpostStandard>() != null)
                    continue;
                Vector3 position = tint.transform.position;
                float dx = position.x - centre.x;
                float dz = position.z - centre.z;
                // Uses the same horizontal, boundary-inclusive test as Nearest.
                if (dx * dx + dz * dz <= radiusSquared)
                    tint.Apply();
            }
        }

        internal static void Warn(string what, Exception ex)
        {
            // Only the first failure of the session is logged.
            if (_warned)
                return;
            _warned = true;
            Plugin.Log.LogWarning("GuildyMcWarface: could not work out the outpost colour round " + what + " (pieces show their own colour; further such warnings are not logged): " + ex.Message);
        }

        private static readonly List<OutpostStandard> Standing = new List<OutpostStandard>();
    }

    /// <summary>
    /// A snapshot of a standard's outpost data read from its ZDO. The default value means no
    /// outpost (Outpost 0) and no holder (0).
    /// </summary>
    public readonly struct OutpostFacts
    {
        public readonly int Outpost;
        public readonly long HolderPlayer;
        public readonly string HolderName;
        public readonly bool Shielded;
        public readonly int ShieldWhy;

        public OutpostFacts(int outpost, long holderPlayer, string holderName, bool shielded, int shieldWhy)
        {
            Outpost = outpost;
            HolderPlayer = holderPlayer;
            HolderName = holderName ?? "";
            Shielded = shielded;
            ShieldWhy = shieldWhy;
        }

        public bool IsOutpost
        {
            get { return Outpost != 0; }
        }

        public static OutpostFacts Read(ZDO zdo)
        {
            if (zdo == null)
                return default(OutpostFacts);
            // Shielded is true only when the stored value is exactly 1.
            return new OutpostFacts(zdo.GetInt(Kit.OutpostKey, 0), zdo.GetLong(Kit.HolderPlayerKey, 0L), zdo.GetString(Kit.HolderNameKey, ""), zdo.GetInt(Kit.ShieldKey, 0) == 1, zdo.GetInt(Kit.ShieldWhyKey, 0));
        }
    }

    public class OutpostStandard : MonoBehaviour
    {
        private const int AutoDesignTries = 3;
        private const float AutoDesignEvery = 10f;
        private ZNetView _nview;
        private ClothTint _tint;
        private bool _seen;
        private string _shown;
        private int _autoTries;
        /// <summary>
        /// uint.MaxValue stands for no revision recorded yet.
        /// </summary>
        private uint _revision = uint.MaxValue;
        /// <summary>
        /// Starting far in the past means the first AutoDesign attempt is not held back by the 10 s
        /// gap.
        /// </summary>
        private float _autoAt = -1000f;

        public bool IsStanding
        {
            get
            {
                if (_nview == null)
                    _nview = GetComponent<ZNetView>();
                return _nview != null && _nview.IsValid();
            }
        }

        public ZDOID Id
        {
            get
            {
                // A standard that is not standing reports the default ZDOID, which Nearest uses
                // only for ties.
                if (!IsStanding)
                    return default(ZDOID);
                return _nview.GetZDO().m_uid;
            }
        }

        public OutpostFacts Facts
        {
            get
            {
                if (!IsStanding)
                    return default(OutpostFacts);
                return OutpostFacts.Read(_nview.GetZDO());
            }
        }

        /// <summary>
        /// say receives a token and a word, or null when the token takes none. Example: holder
        /// "x&lt;b&gt;y" becomes "xby"; shielded with reason 2 adds the away token.
        /// </summary>
        public static string HoverLines(OutpostFacts facts, Func<string, string, string> say)
        {
            if (!facts.IsOutpost)
                return "";
            StringBuilder lines = new StringBuilder();
            string holder = CleanName(facts.HolderName);
            if (holder.Length > 0)
                lines.Append('\n').Append(say("$gmw_outpost_held", holder));
            if (facts.Shielded)
                lines.Append('\n').Append(say(ShieldToken(facts.ShieldWhy), null));
            return lines.ToString();
        }

        public static string ShieldToken(int why)
        {
            switch (why)
            {
                case 2:
                    return "$gmw_outpost_shield_away";
                case 1:
                    return "$gmw_outpost_shield_taken";
            }
            // Every reason other than 1 and 2, including 0, gets the generic token.
            return "$gmw_outpost_shield_generic";
        }

        /// A holder's name without markup or control characters, at most 40 characters.
        public static string CleanName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "";
            StringBuilder clean = new StringBuilder(name.Length);
            foreach (char ch in name)
            {
                if (ch == '<' || ch == '>' || char.IsControl(ch))
                    continue;
                clean.Append(ch);
                // The cap counts only the characters kept, so 50 letters keep the first 40. Trim
                // can make the result shorter still.
                if (clean.Length >= 40)
                    break;
            }
            return clean.ToString().Trim();
        }

        public string HoverLines()
        {
            Localization loc = Localization.instance;
            if (loc == null || !IsStanding)
                return "";
            return HoverLines(Facts, (token, word) => word == null ? loc.Localize(token) : loc.Localize(token, word));
        }

        private void AutoDesign()
        {
            try
            {
                // At most three tries in all, spaced at least 10 s apart.
                if (_autoTries >= AutoDesignTries || Time.unscaledTime - _autoAt < AutoDesignEvery)
                    return;
                Player player = Player.m_localPlayer;
                if (player == null || !IsStanding)
                    return;
                ZDO zdo = _nview.GetZDO();
                OutpostFacts facts = OutpostFacts.Read(zdo);
                long playerId = player.GetPlayerID();
                if (!facts.IsOutpost || facts.HolderPlayer == 0L || facts.HolderPlayer != playerId)
                    return;
                string own = ClothPainter.OwnText();
                if (!ClothPainter.WantsAutoDesign(facts, playerId, zdo.GetString(Kit.DesignKey, ""), own, ClothPainter.Enabled, ClothPainter.LocalInGuild()))
                    return;
                if (_tint == null)
                    _tint = GetComponent<ClothTint>();
                if (_tint == null || _tint.View == null)
                    return;
                // A try is counted before the request, so writes that are refused or lost still
                // use it up. Later tries happen only while the stored design is still empty.
                _autoTries++;
                _autoAt = Time.unscaledTime;
                Plugin.Log.LogInfo(string.Format("GuildyMcWarface: you hold the outpost this standard marks and it wears no design: putting your own design on it (try {0} of {1}).", _autoTries, AutoDesignTries));
                ClothPainter.Request(_tint, own);
            }
            catch (Exception ex)
            {
                OutpostColours.Warn(name, ex);
            }
        }

        /// <summary>
        /// Returns the standard's own cloth design, or the default if it has none; this is what
        /// cloth within its radius wears.
        /// </summary>
        public ClothDesign Shows()
        {
            if (_tint == null)
                _tint = GetComponent<ClothTint>();
            ClothDesign design = _tint != null ? _tint.Own() : null;
            if (design == null)
                design = ClothDesign.Default();
            return design;
        }

        private void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _tint = GetComponent<ClothTint>();
            // Added in Awake, before the view may be valid; Nearest skips such entries through
            // IsStanding.
            OutpostColours.Add(this);
        }

        private void Start()
        {
            try
            {
                // On a headless game there is no polling, and _seen stays false, so OnDestroy does
                // no refresh.
                if (!IsStanding || Kit.Headless)
                    return;
                _seen = true;
                _revision = _nview.GetZDO().DataRevision;
                // Records the baseline, so that Poll re-tints only after a real change.
                _shown = Shows().CacheKey;
                OutpostColours.Refresh(transform.position, OutpostColours.Radius);
                InvokeRepeating(nameof(Poll), 1f, 1f);
            }
            catch (Exception ex)
            {
                OutpostColours.Warn(name, ex);
            }
        }

        private void Poll()
        {
            try
            {
                if (!IsStanding)
                    return;
                AutoDesign();
                // The revision check skips unchanged ZDOs cheaply. The cache-key check then skips
                // changes that leave the design as it was, such as a new holder or shield.
                uint revision = _nview.GetZDO().DataRevision;
                if (revision == _revision)
                    return;
                _revision = revision;
                string shown = Shows().CacheKey;
                if (shown == _shown)
                    return;
                _shown = shown;
                OutpostColours.Refresh(transform.position, OutpostColours.Radius);
            }
            catch (Exception ex)
            {
                OutpostColours.Warn(name, ex);
            }
        }

        private void OnDestroy()
        {
            try
            {
                // Removed before Refresh runs, so neighbours pick another standard or return to
                // their own colour.
                OutpostColours.Remove(this);
                // No refresh when the scene is gone or disabled.
                if (!_seen || Kit.Headless || ZNetScene.instance == null || !ZNetScene.instance.enabled)
                    return;
                OutpostColours.Refresh(transform.position, OutpostColours.Radius);
            }
            catch (Exception ex)
            {
                OutpostColours.Warn(name, ex);
            }
        }
    }

    [HarmonyPatch]
    public static class OutpostColoursPatches
    {
        [HarmonyPatch(typeof(Piece), "DropResources")]
        [HarmonyPrefix]
        private static bool DropResourcesPrefix(Piece __instance)
        {
            try
            {
                if (__instance == null)
                    return true;
                OutpostStandard standard = __instance.GetComponent<OutpostStandard>();
                if (standard == null)
                    return true;
                // Returning false skips the original DropResources, so no cost is refunded.
                return !SpendsItsCost(standard.Facts, __instance.GetCreator());
            }
            catch (Exception ex)
            {
                OutpostColours.Warn("a standard's drop", ex);
                return true;
            }
        }

        public static bool SpendsItsCost(OutpostFacts facts, long creator)
        {
            // Example: a standard marking outpost 5, or one with creator 0, gives back nothing
            // when removed; an ordinary standard with a builder refunds normally.
            return facts.IsOutpost || creator == 0L;
        }
    }
}
