using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace GuildyMcWarface
{
    /// <summary>
    /// Cached materials the cloth is worn in: painted banner repaints for designs, and
    /// plain-colour copies everywhere else.
    /// </summary>
    public static class ClothMaterials
    {
        /// <summary>Only material named exactly this is repainted.</summary>
        public const string BannerMaterial = "OP_Banner";

        /// <summary>Past this many painted banner materials, those no renderer wears are swept.</summary>
        public const int MaxPainted = 8;

        /// <summary>The plain-colour fallback's original bound (one material per distinct clothes colour).</summary>
        public const int MaxPlain = 128;

        /// <summary>
        /// Keyed by the source material's instance id and the colour hex, e.g. "1234|6E1F1C"; one
        /// colour on two source materials makes two entries.
        /// </summary>
        private static readonly Dictionary<string, Material> Cache = new Dictionary<string, Material>();
        private static readonly Dictionary<string, Painted> PaintedCache = new Dictionary<string, Painted>();
        private static readonly Dictionary<int, ClothRaster.Banner> Bases = new Dictionary<int, ClothRaster.Banner>();
        /// <summary>
        /// Source textures that threw once; they are skipped for the rest of the session, so each
        /// costs one exception.
        /// </summary>
        private static readonly HashSet<int> Failed = new HashSet<int>();
        private static bool _saidFirst;

        public static int LivePainted => PaintedCache.Count;

        /// <summary>
        /// The material to wear this design on: a cached repaint for a painted banner CLONE,
        /// a cached plain material at the design's main colour everywhere else.
        /// </summary>
        public static Material For(Material original, ClothDesign design)
        {
            // The name must match exactly, so a material built here (named with '#' appended)
            // takes the plain path if passed back in.
            if (design.IsPainted && original.name == BannerMaterial && !Kit.Headless)
            {
                var painted = PaintedFor(original, design);
                // Null means the texture could not be painted; the design then shows in its main
                // colour.
                if (painted != null) return painted;
            }
            return PlainFor(original, design.Main);
        }

        private static Material PlainFor(Material original, Color32 colour)
        {
            var hex = ClothDesign.Hex(colour);
            var key = original.GetInstanceID() + "|" + hex;
            // A destroyed Unity object compares equal to null, so a destroyed entry is rebuilt and
            // overwritten.
            if (Cache.TryGetValue(key, out var m) && m != null) return m;
            // The sweep runs before the new material is added, since nothing renders it yet and it
            // would count as unused. It drops only unused entries, so the cache can stay at or
            // above MaxPlain while all are worn.
            if (Cache.Count >= MaxPlain) Sweep(false);
            m = new Material(original) { name = original.name + "#" + hex };
            m.color = new Color32(colour.r, colour.g, colour.b, 255);
            Cache[key] = m;
            return m;
        }

        /// <summary>
        /// The material's own texture, read back from the GPU and painted per pixel: the
        /// shared banner is never touched, and a texture we cannot paint leaves the design's
        /// main colour to the plain fallback.
        /// </summary>
        private static Material PaintedFor(Material original, ClothDesign design)
        {
            var key = original.GetInstanceID() + "|" + design.Text;
            // Either half may have been destroyed elsewhere; both must be alive to reuse the
            // entry.
            if (PaintedCache.TryGetValue(key, out var have) && have.Material != null && have.Texture != null) return have.Material;
            // Drops a stale entry so it does not count toward MaxPainted; removing a missing key
            // does nothing.
            PaintedCache.Remove(key);

            var src = original.mainTexture;
            // Checked before the try, so a texture that failed once is never read back again.
            if (src == null || Failed.Contains(src.GetInstanceID())) return null;

            try
            {
                var sw = Stopwatch.StartNew();
                var bitmap = Base(src);
                var pixels = ClothRaster.Paint(bitmap, design.Pattern, ClothDesign.ToDye(design.Main),
                    ClothDesign.ToDye(design.Second), design.Emblem, ClothDesign.ToDye(design.EmblemColour), design.EmblemSize);

                // Paint returned a fresh buffer, so the cached base pixels stay untouched for the
                // next design.
                var tex = new Texture2D(bitmap.W, bitmap.H, TextureFormat.RGBA32, true)
                    { name = "GuildyMcWarface " + design.Text };
                tex.wrapMode = src.wrapMode;
                tex.filterMode = FilterMode.Trilinear;
                tex.anisoLevel = Math.Max(1, src.anisoLevel);
                tex.SetPixelData(pixels, 0);
                // Mipmaps are generated once here and the CPU copy is released, so the texture
                // takes no pixel writes afterwards.
                tex.Apply(updateMipmaps: true, makeNoLongerReadable: true);

                var material = new Material(original) { name = original.name + "#" + design.Text };
                // White leaves the painted texture untinted, since the material colour multiplies
                // it.
                material.color = Color.white;
                material.mainTexture = tex;

                // Sweep before inserting: the new material is not on any renderer yet and would be
                // destroyed as unused.
                if (PaintedCache.Count >= MaxPainted) Sweep(true);
                PaintedCache[key] = new Painted { Material = material, Texture = tex };

                var message = $"GuildyMcWarface: painted the standard's banner {design.Text} ({bitmap.W} x {bitmap.H}) in {sw.ElapsedMilliseconds} ms; {PaintedCache.Count} painted banner(s) held.";
                if (!_saidFirst) { _saidFirst = true; Plugin.Log.LogInfo(message); }
                else Plugin.Log.LogDebug(message);
                return material;
            }
            catch (Exception e)
            {
                // Any throw from reading back, preparing or painting marks the source texture for
                // the rest of the session.
                Failed.Add(src.GetInstanceID());
                Plugin.Log.LogWarning("GuildyMcWarface: could not paint the standard's banner (it shows the design's main colour instead, for the rest of this session): " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The banner's own pixels, read back and prepared once per source texture, never
        /// per design change or per frame. The base has the plain emblem lifted back out,
        /// so each design repaints it in its own colour.
        /// </summary>
        private static ClothRaster.Banner Base(Texture src)
        {
            var id = src.GetInstanceID();
            if (Bases.TryGetValue(id, out var have)) return have;
            var bytes = ReadBack(src, out var w, out var h);
            var sw = Stopwatch.StartNew();
            have = ClothRaster.Prepare(bytes, w, h);
            Plugin.Log.LogInfo($"GuildyMcWarface: read the standard's banner ({w} x {h}) and lifted its raven off the linen in {sw.ElapsedMilliseconds} ms ({have.Restored} pixels restored, {have.Fallback} by the fallback).");
            // Stored only after Prepare returns, so a throw leaves no half-built base behind.
            Bases[id] = have;
            return have;
        }

        private static byte[] ReadBack(Texture src, out int w, out int h)
        {
            w = src.width;
            h = src.height;
            // The source is blitted into a temporary render texture and read from there, so its
            // own readability does not matter.
            var rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            // Restored in finally so a failed read leaves the active render target as the caller
            // had it.
            var before = RenderTexture.active;
            try
            {
                Graphics.Blit(src, rt);
                RenderTexture.active = rt;
                var read = new Texture2D(w, h, TextureFormat.RGBA32, false, false);
                read.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                read.Apply(false, false);
                var raw = read.GetRawTextureData();
                UnityEngine.Object.Destroy(read);
                return (byte[])raw.Clone();
            }
            finally
            {
                RenderTexture.active = before;
                RenderTexture.ReleaseTemporary(rt);
            }
        }

        /// <summary>
        /// Destroy materials no live renderer uses any more. Painted ones also free their
        /// GPU texture.
        /// </summary>
        private static void Sweep(bool painted)
        {
            // Materials on any tint's renderers, inactive children included; a material worn only
            // outside these tints counts as unused.
            var used = new HashSet<Material>();
            foreach (var tint in ClothTint.Instances)
            {
                if (tint == null) continue;
                foreach (var r in tint.GetComponentsInChildren<Renderer>(true))
                    if (r != null && r.sharedMaterial != null) used.Add(r.sharedMaterial);
            }
            // Keys are gathered first because a Dictionary cannot be changed while it is
            // enumerated.
            var dead = new List<string>();
            if (painted)
            {
                foreach (var kvp in PaintedCache)
                    if (kvp.Value.Material == null || !used.Contains(kvp.Value.Material)) dead.Add(kvp.Key);
                foreach (var k in dead)
                {
                    var p = PaintedCache[k];
                    PaintedCache.Remove(k);
                    if (p.Material != null) UnityEngine.Object.Destroy(p.Material);
                    // Destroying the material does not destroy its texture, so both are freed.
                    if (p.Texture != null) UnityEngine.Object.Destroy(p.Texture);
                }
            }
            else
            {
                foreach (var kvp in Cache)
                    if (kvp.Value == null || !used.Contains(kvp.Value)) dead.Add(kvp.Key);
                foreach (var k in dead)
                {
                    var m = Cache[k];
                    Cache.Remove(k);
                    if (m != null) UnityEngine.Object.Destroy(m);
                }
            }
            if (dead.Count > 0) Plugin.Log.LogDebug($"GuildyMcWarface: {dead.Count} unused cloth material(s) destroyed.");
        }

        /// <summary>
        /// Keeps each painted material with the texture made for it, so a sweep can free both.
        /// </summary>
        private sealed class Painted
        {
            public Material Material;
            public Texture2D Texture;
        }
    }
}
