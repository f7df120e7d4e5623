using System;
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace GuildyMcWarface
{
    /// <summary>Per-instance cloth colour on a piece.<br/>
    /// Keys on the ZDO: <c>OP_design</c>, the design string; <c>OP_tint</c>, a colour, which is
    /// what the builder's guild colour is saved as; and <c>OP_guild</c> (+ <c>OP_guildName</c>),
    /// the builder's guild, saved once when the piece is built.</summary>
    public class ClothTint : MonoBehaviour
    {
        /// <summary>The materials a design is drawn onto; everything else a piece is made of keeps
        /// the material it shipped with.</summary>
        private static readonly HashSet<string> TintedMaterials = new HashSet<string> { "OP_Canvas", "OP_ClothTint", "OP_Banner" };

        private ZNetView _nview;
        /// <summary>
        /// Matches no real revision at first, so the first Poll always rereads.
        /// </summary>
        private uint _revision = uint.MaxValue;
        private Renderer[] _renderers;
        private Material[] _originals;
        private ClothDesign _shown;

        public static IReadOnlyList<ClothTint> Instances => All;

        private static readonly List<ClothTint> All = new List<ClothTint>();

        /// <summary>Shown as-is without touching the stored one, so the editor can preview a
        /// colour before it is committed.</summary>
        private ClothDesign _preview;

        /// <summary>The piece's network view, or null where it has none or it is not valid.</summary>
        public ZNetView View => NView != null && NView.IsValid() ? NView : null;

        private ZNetView NView
        {
            get
            {
                // Unity's bool test treats a destroyed component as missing, so it is looked up
                // again.
                if (!_nview)
                {
                    _nview = GetComponent<ZNetView>();
                }

                return _nview;
            }
        }

        private void Start()
        {
            // Registered here and removed in OnDestroy, so Instances holds only live pieces.
            All.Add(this);
            _nview = GetComponent<ZNetView>();
            Apply();
            // Rechecking the ZDO once a second is how a design saved after the piece loaded
            // reaches it.
            if (_nview && _nview.IsValid())
            {
                // A piece with no valid view never polls and shows what Resolve gives without a
                // ZDO.
                InvokeRepeating(nameof(Poll), 1f, 1f);
            }
        }

        private void OnDestroy() => All.Remove(this);

        private void Poll()
        {
            if (!_nview || !_nview.IsValid())
            {
                return;
            }

            // ZDO revisions change only on an actual write, so an unchanged piece is not
            // recoloured.
            uint revision = _nview.GetZDO().DataRevision;
            if (revision == _revision)
            {
                return;
            }

            _revision = revision;
            Apply();
        }

        private void Collect()
        {
            // Runs once, before any material is swapped. _originals thus keeps the materials the
            // piece shipped with, and every design is built from those rather than from a previous
            // tint.
            if (_renderers != null)
            {
                return;
            }

            var rs = new List<Renderer>();
            var mats = new List<Material>();
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                Material m = r.sharedMaterial;
                // Matched on the exact material name.
                if (m == null || !TintedMaterials.Contains(m.name))
                {
                    continue;
                }

                rs.Add(r);
                mats.Add(m);
            }

            _renderers = rs.ToArray();
            _originals = mats.ToArray();
        }

        /// <summary>Re-reads the design and retints the cloth materials where it changed. Called
        /// from Start, from the periodic Poll, and whenever the design may have changed.</summary>
        [UsedImplicitly]
        public void Apply()
        {
            try
            {
                if (Kit.Headless)
                {
                    return;
                }

                Collect();
                ClothDesign c = Resolve();
                // SetPreview and RefreshAll clear _shown before calling here, to have the design
                // drawn again.
                if (c.Same(_shown))
                {
                    return;
                }

                for (int i = 0; i < _renderers.Length; i++)
                {
                    // Skips renderers destroyed since Collect.
                    if (_renderers[i] != null)
                    {
                        _renderers[i].sharedMaterial = ClothMaterials.For(_originals[i], c);
                    }
                }

                // Set only once every renderer is done. After an exception, _shown keeps the old
                // design and the next call tries again.
                _shown = c;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: could not colour the cloth of " + name +
                    " (it keeps the colour it had): " + e.Message);
            }
        }

        /// <summary>The design to show: a preview, then the outpost's colours, then the design
        /// saved on the piece, and the default where there is none.</summary>
        public ClothDesign Resolve()
        {
            if (_preview != null)
            {
                return _preview;
            }
            // The outpost's colours come before anything saved on the piece.
            if (OutpostColours.TryFor(this, out var house))
            {
                return house;
            }
            // The design this piece carries is the one to draw with, and the colour saved on it
            // after that.
            if (NView != null && NView.IsValid())
            {
                ZDO z = NView.GetZDO();
                // A saved design wins over a saved tint.
                if (ClothDesign.TryParse(z.GetString(Kit.DesignKey), out var d))
                {
                    return d;
                }

                if (ClothDesign.TryParse(z.GetString(Kit.TintKey), out var c))
                {
                    return c;
                }
            }
            else
            {
                // No ZDO: the local player's guild colour.
                if (GuildColours.Enabled && GuildColours.TryOwn(out _, out _, out string buildTint) &&
                    ClothDesign.TryParse(buildTint, out var guildDesign))
                {
                    return guildDesign;
                }

                // Not in a guild, or it is unknown: the local player's own saved design.
                if (ClothPainter.TryOwnDesign(out var own))
                {
                    return own;
                }
            }

            return ClothDesign.Default();
        }

        /// <summary>Shows a design before it is committed. null hands the object back to the
        /// colour behind it.</summary>
        public void SetPreview(ClothDesign design)
        {
            _preview = design;
            // Clearing _shown makes Apply redraw even when the preview equals what is shown.
            _shown = null;
            Apply();
        }

        /// <summary>This piece's own saved design, for offering it back as a starting point;
        /// null where it has none.</summary>
        public ClothDesign Own()
        {
            if (NView == null || !NView.IsValid())
            {
                return null;
            }

            ZDO z = NView.GetZDO();
            if (ClothDesign.TryParse(z.GetString(Kit.DesignKey), out var d))
            {
                return d;
            }

            return ClothDesign.TryParse(z.GetString(Kit.TintKey), out var c) ? c : null;
        }

        /// <summary>What a piece saves of itself at the moment it is built, on the owning client:
        /// the builder's guild (<c>OP_guild</c>/<c>OP_guildName</c>) and its colour
        /// (<c>OP_tint</c>), or, where there is no guild colour, the builder's own design. Banner
        /// edits after that do not change pieces already out in the world.</summary>
        public void OnBuilt()
        {
            try
            {
                ZNetView z = GetComponent<ZNetView>();
                // Only the owner writes the ZDO, so the values are set once, by one client.
                if (z == null || !z.IsValid() || !z.IsOwner())
                {
                    return;
                }

                ZDO zdo = z.GetZDO();
                bool saved = false;
                if (GuildColours.Enabled && GuildColours.TryOwn(out int gid, out string gname, out string gTint))
                {
                    zdo.Set(Kit.GuildIdKey, gid);
                    // An empty string stands in for a missing name.
                    zdo.Set(Kit.GuildNameKey, gname ?? "");
                    // The guild is saved even when its colour does not parse. Only a usable colour
                    // counts as saved.
                    if (ClothDesign.TryParseColour(gTint, out Color32 _))
                    {
                        zdo.Set(Kit.TintKey, gTint);
                        saved = true;
                    }
                }

                if (!saved)
                {
                    // With no guild colour saved, the builder's own design goes on the piece
                    // instead.
                    ClothPainter.StampOnBuilt(zdo);
                }

                _nview = z;
                Apply();
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: could not save the builder's colour on " + name +
                    " (it shows the default colour): " + e.Message);
            }
        }

        /// <summary>Reapplies the design to every piece already out in the world.</summary>
        public static void RefreshAll()
        {
            // An object's Start can add one mid-walk, so the walk is over a copy.
            foreach (ClothTint t in All.ToArray())
            {
                // Unity's bool test skips pieces destroyed without OnDestroy having run yet.
                if (t)
                {
                    t._shown = null;
                    t.Apply();
                }
            }
        }

        public static bool TryParse(string hex, out Color32 colour) => ClothDesign.TryParseColour(hex, out colour);
    }

    /// <summary>Saves the builder's colour on a piece the moment it is built.</summary>
    [HarmonyPatch]
    public static class ClothTintPatches
    {
        /// <summary>Runs after <c>Piece.SetCreator</c>, which is called when a piece is placed.
        /// [UsedImplicitly]: patched onto the game by Harmony, so nothing calls it directly.</summary>
        [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
        [HarmonyPostfix]
        [UsedImplicitly]
        public static void Piece_SetCreator_Postfix(Piece __instance)
        {
            var tint = __instance != null ? __instance.GetComponent<ClothTint>() : null;
            if (tint != null)
            {
                tint.OnBuilt();
            }
        }
    }
}
