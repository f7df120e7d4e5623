using System;

namespace GuildyMcWarface
{
    /// <summary>The pure-pixel half of the cloth painter: preparing a banner buffer and putting
    /// it under a design's colours.
    ///
    /// A recolor is <c>linen * tint / 255</c>, with alpha untouched, so the colour lives in the
    /// texture rather than in a material property.
    ///
    /// <para>The raster here is <b>pure pixels with no Unity types in it</b>, so the geometry can
    /// be tested without the engine.</para></summary>
    public static class ClothRaster
    {
        /// <summary>The emblem's centre, as a fraction of the banner.</summary>
        public const float CentreU = 0.5f, CentreV = 0.66f;

        /// <summary>The banner's own proportion. <see cref="Paint"/> scales the emblem's height by
        /// it so an emblem drawn on a square keeps its shape.</summary>
        public const float Aspect = 0.44609666f;

        /// <summary>
        /// The band of the banner, as fractions of its width and height, where ink is painted out
        /// and the raven is taken from. For w = 256, the columns run from (int)26.88 = 26 up to,
        /// but not including, ceil(229.12) = 230.
        /// </summary>
        private const float RegionU0 = 0.105f, RegionU1 = 0.895f;
        private const float RegionV0 = 0.505f, RegionV1 = 0.815f;

        private const float InkToLinen = 0.16f;

        /// <summary>Interprets a freshly-rendered banner into a <see cref="Banner"/>: the ink inside
        /// the banner's region is painted out of the linen, and its strength is kept for the raven
        /// emblem.</summary>
        public static Banner Prepare(byte[] src, int w, int h)
        {
            // The buffer is 4 bytes per pixel, read as R, G, B then alpha. Bytes past w * h * 4
            // are carried into Linen unchanged by the clone below.
            if (src == null || w < 16 || h < 16 || src.Length < w * h * 4)
            {
                throw new ArgumentException("banner buffer too small");
            }

            int n = w * h;
            var lum = new float[n];
            var keep = new float[n];
            for (int i = 0; i < n; i++)
            {
                // Brightness is the plain mean of R, G and B on 0..1 (765 = 3 * 255). Alpha plays
                // no part.
                lum[i] = (src[i * 4] + src[i * 4 + 1] + src[i * 4 + 2]) / 765f;
                // The first guess counts any pixel brighter than 0.30 as linen.
                keep[i] = lum[i] > 0.30f ? 1f : 0f;
            }

            // A second pass leaves the linen next to the ink out of the estimate, so the ink does
            // not darken the level it is measured against.
            var level = Level(lum, keep, w, h);
            var ink = Ink(lum, level);
            // Two dilations grow the ink by two pixels. The two more on the next line make four.
            var grown = Dilate(Dilate(ink, w, h), w, h);
            var grown2 = Dilate(Dilate(grown, w, h), w, h);
            for (int i = 0; i < n; i++)
            {
                // The second pass keeps only pixels that are bright and more than four pixels from
                // any ink.
                keep[i] = lum[i] > 0.30f && grown2[i] <= 0f ? 1f : 0f;
            }

            // The second estimate replaces the first. From here on, level, ink and grown are all
            // from this pass.
            level = Level(lum, keep, w, h);
            ink = Ink(lum, level);
            // This time the ink grows by two pixels only. These are the pixels that get repainted.
            grown = Dilate(Dilate(ink, w, h), w, h);
            var inner = new float[n];
            var mask = new float[n];
            int u0 = (int)(RegionU0 * w), u1 = (int)Math.Ceiling(RegionU1 * w);
            int v0 = (int)(RegionV0 * h), v1 = (int)Math.Ceiling(RegionV1 * h);
            // Upper bounds are capped at the buffer's size. Ceiling on the far edge keeps a partly
            // covered pixel inside the band.
            for (int y = v0; y < Math.Min(h, v1); y++)
            for (int x = u0; x < Math.Min(w, u1); x++)
            {
                int i = y * w + x;
                // Raven stays zero outside the band, so the emblem can only come from ink inside
                // it.
                inner[i] = ink[i];
                // Ink strength of 0.25 or more, after growing, replaces the linen fully. Weaker
                // values blend in part of it.
                mask[i] = Clamp(grown[i] * 4f, 0f, 1f);
            }

            // Under the ink the linen is restored from the nearest clean pixel a quarter, half or
            // three quarters of the height above or below it in the same column, scaled by the
            // local level.
            var linen = (byte[])src.Clone();
            int filled = 0, fell = 0;
            // Sources are tried nearest first, below before above (rows count up from the bottom).
            // For h = 64 the offsets are -16, 16, -32, 32, -48, 48.
            int lag = h / 4;
            int[] steps = { -lag, lag, -2 * lag, 2 * lag, -3 * lag, 3 * lag };
            // The average clean linen colour per unit of brightness, for pixels with no clean
            // source in reach; white where there is no clean linen at all.
            float linenR = 0f, linenG = 0f, linenB = 0f;
            // The sums are doubles so that adding up every pixel does not lose precision.
            double rs = 0, gs = 0, bs = 0, tt = 0;
            for (int i = 0; i < n; i++)
            {
                // A clean pixel is kept linen more than two pixels from the ink. The column search
                // below uses nearly the same test: it lets grown ink up to 0.02 pass.
                if (keep[i] > 0f && grown[i] <= 0f)
                {
                    rs += src[i * 4]; gs += src[i * 4 + 1]; bs += src[i * 4 + 2]; tt += lum[i];
                }
            }

            if (tt > 0)
            {
                // Colour per unit of brightness. A pixel of R = 200 at brightness 0.8 gives 250,
                // which at a level of 0.6 draws R = 150.
                linenR = (float)(rs / tt); linenG = (float)(gs / tt); linenB = (float)(bs / tt);
            }
            else
            {
                linenR = linenG = linenB = 255f;
            }

            for (int y = v0; y < Math.Min(h, v1); y++)
            for (int x = u0; x < Math.Min(w, u1); x++)
            {
                int i = y * w + x;
                float g = mask[i];
                if (g <= 0f)
                {
                    continue;
                }

                float r, gr, b;
                int source = -1;
                foreach (int s in steps)
                {
                    int p = y + s;
                    if (p < 0 || p >= h)
                    {
                        continue;
                    }

                    int j = p * w + x;
                    if (grown[j] > 0.02f)
                    {
                        continue;
                    }

                    if (keep[j] <= 0f)
                    {
                        continue;
                    }

                    source = j;
                    break;
                }

                if (source >= 0)
                {
                    // Level is never below 0.05, so this cannot divide by zero. A source at
                    // level 0.8 with R = 200, for a pixel at level 0.6, gives k = 0.75 and R =
                    // 150.
                    float k = level[i] / level[source];
                    r = src[source * 4] * k; gr = src[source * 4 + 1] * k; b = src[source * 4 + 2] * k;
                    filled++;
                }
                else
                {
                    // The average linen colour at this pixel's own level.
                    r = linenR * level[i]; gr = linenG * level[i]; b = linenB * level[i];
                    fell++;
                }

                // The mask weights the blend, so the edges of the ink fade into the untouched
                // linen.
                linen[i * 4 + 0] = ToByte(Lerp(src[i * 4 + 0], r, g));
                linen[i * 4 + 1] = ToByte(Lerp(src[i * 4 + 1], gr, g));
                linen[i * 4 + 2] = ToByte(Lerp(src[i * 4 + 2], b, g));
            }

            // Restored and Fallback count the pixels filled from a column source and from the
            // average colour.
            return new Banner
            {
                W = w,
                H = h,
                Linen = linen,
                Raven = inner,
                Restored = filled,
                Fallback = fell
            };
        }

        /// <summary>The tinted buffer: the pattern in the two dyes, the emblem on top of it in its
        /// own colour, both multiplied into the linen. Alpha is the linen's as it stands.
        /// <paramref name="size"/> is 1, 2 or 3 and scales the emblem.</summary>
        public static byte[] Paint(Banner b, string pattern, Dye main, Dye second, string emblem, Dye emblemColour, int size)
        {
            int w = b.W, h = b.H;
            // A fresh buffer, so one Banner can be painted with any number of designs.
            var px = new byte[w * h * 4];
            // Sizes outside 1..3 take the nearest end.
            size = Math.Max(1, Math.Min(3, size));
            var pat = ClothPatterns.Get(pattern);
            // Only a known id other than "solid" is sampled. Any other id would paint nothing in
            // the second dye anyway, and this saves four calls per pixel.
            bool patterned = pattern != null && pattern != "solid" && Array.IndexOf(ClothPatterns.Ids, pattern) >= 0;
            var sym = ClothEmblems.Get(emblem);
            bool raven = emblem == "raven";
            float box = EmblemBox[size - 1], scale = RavenScale[size - 1];
            // Emblems are drawn on a square, so the box is squashed by the banner's proportion.
            float boxV = box * Aspect;
            // A 2x2 grid of sub-samples at a quarter and three quarters of each pixel. Every hit
            // adds 0.25, so edges come out anti-aliased.
            var off = new[] { 0.25f, 0.75f };

            for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int i = y * w + x;
                float u = (x + 0.5f) / w, v = (y + 0.5f) / h;

                float ground = 0f;
                if (patterned)
                {
                    foreach (var oy in off)
                    foreach (var ox in off)
                    {
                        if (pat((x + ox) / w, (y + oy) / h))
                        {
                            ground += 0.25f;
                        }
                    }
                }

                float emb = 0f;
                if (raven)
                {
                    // The raven is scaled about (CentreU, CentreV). At size 3 (1.08) it is drawn 8%
                    // larger, and at size 1 (0.8) smaller. Samples off the buffer read as 0.
                    emb = Sample(b.Raven, w, h, CentreU + (u - CentreU) / scale, CentreV + (v - CentreV) / scale);
                }
                else if (sym != null && Math.Abs(u - CentreU) <= box * 0.5f + 1f / w && Math.Abs(v - CentreV) <= boxV * 0.5f + 1f / h)
                {
                    foreach (var oy in off)
                    foreach (var ox in off)
                    {
                        // This maps the box onto the emblem's unit square. At size 1 (box 0.5), u
                        // from 0.25 to 0.75 gives eu from 0 to 1.
                        float eu = (u - CentreU + (ox - 0.5f) / w) / box + 0.5f;
                        float ev = (v - CentreV + (oy - 0.5f) / h) / boxV + 0.5f;
                        if (eu >= 0f && eu <= 1f && ev >= 0f && ev <= 1f && sym(eu, ev))
                        {
                            emb += 0.25f;
                        }
                    }
                }

                // A ground of 0 is all main dye and 1 is all second dye.
                float pr = Lerp(main.R, second.R, ground), pg = Lerp(main.G, second.G, ground), pb = Lerp(main.B, second.B, ground);
                if (emb > 0f)
                {
                    pr = Lerp(pr, emblemColour.R, emb);
                    pg = Lerp(pg, emblemColour.G, emb);
                    pb = Lerp(pb, emblemColour.B, emb);
                }

                // Linen 200 under a tint of 128 gives 200 * 128 / 255 = 100.4, stored as 100.
                px[i * 4 + 0] = ToByte(b.Linen[i * 4 + 0] * pr / 255f);
                px[i * 4 + 1] = ToByte(b.Linen[i * 4 + 1] * pg / 255f);
                px[i * 4 + 2] = ToByte(b.Linen[i * 4 + 2] * pb / 255f);
                px[i * 4 + 3] = b.Linen[i * 4 + 3];
            }
            return px;
        }

        /// <summary>
        /// The emblem box width as a fraction of the banner, indexed by size - 1.
        /// </summary>
        private static readonly float[] EmblemBox = { 0.5f, 0.64f, 0.76f };

        private static readonly float[] RavenScale = { 0.8f, 1f, 1.08f };

        /// <summary>The banner, interpreted: the linen with the ink painted out, and how strong the
        /// ink was at each pixel, from which <see cref="Paint"/> draws the raven.</summary>
        public sealed class Banner
        {
            public int W, H;
            public byte[] Linen;
            public float[] Raven;
            public int Restored, Fallback;
        }

        /// <summary>The local linen brightness around each pixel, from the kept pixels.</summary>
        private static float[] Level(float[] lum, float[] keep, int w, int h)
        {
            int n = w * h;
            var kept = new float[n];
            double sum = 0d;
            int count = 0;
            for (int i = 0; i < n; i++)
            {
                kept[i] = lum[i] * keep[i];
                if (keep[i] > 0f)
                {
                    sum += lum[i];
                    count++;
                }
            }

            // With no kept pixel at all, 0.75 stands in for the mean.
            float overall = count > 0 ? (float)(sum / count) : 0.75f;

            // Two scales: the fine estimate where there is enough kept linen near the pixel,
            // blended back to the coarse one, and to the overall mean, where there is not.
            int rf = Math.Max(4, w / 32);
            int rc = Math.Max(16, w / 4);
            var nf = Blur(keep, w, h, rf);
            var sf = Blur(kept, w, h, rf);
            var nc = Blur(keep, w, h, rc);
            var sc = Blur(kept, w, h, rc);
            var levels = new float[n];
            for (int i = 0; i < n; i++)
            {
                // Blurring the kept brightness and the keep mask and dividing gives the mean of
                // the kept pixels only. Under 2% of a window kept is treated as none.
                float fall = nc[i] > 0.02f ? sc[i] / nc[i] : overall;
                float local = nf[i] > 0.02f ? sf[i] / nf[i] : fall;
                // The fine estimate is fully trusted once 35% of its window is kept. The 0.05
                // floor keeps every later division by level away from zero.
                levels[i] = Math.Max(0.05f, Lerp(fall, local, Clamp(nf[i] / 0.35f, 0f, 1f)));
            }
            return levels;
        }

        /// <summary>How strongly a pixel reads as ink against its local level, from 0 (the cloth)
        /// to 1 (the ink).</summary>
        private static float[] Ink(float[] lum, float[] level)
        {
            var ink = new float[lum.Length];
            for (int i = 0; i < lum.Length; i++)
            {
                // Darkness below the local level, scaled by 1 / 0.84, ramps from 0 at 0.25 to 1 at
                // 0.75. At brightness 0.4 against a level of 0.8, bleed is 0.595 and ink is 0.69.
                // Pixels brighter than the level give 0.
                float bleed = (1f - lum[i] / level[i]) / (1f - InkToLinen);
                ink[i] = Clamp((bleed - 0.25f) / 0.5f, 0f, 1f);
            }
            return ink;
        }

        private static float Sample(float[] m, int w, int h, float u, float v)
        {
            // Reads off the buffer are 0, so the emblem fades out at the buffer's edge rather than
            // smearing.
            float At(int x, int y) => x < 0 || y < 0 || x >= w || y >= h ? 0f : m[y * w + x];
            // Pixel centres sit at +0.5, matching the u and v that Paint computes.
            float x0 = u * w - 0.5f, y0 = v * h - 0.5f;
            if (x0 < -1 || y0 < -1 || x0 > w || y0 > h)
            {
                return 0f;
            }

            int ix = (int)Math.Floor(x0), iy = (int)Math.Floor(y0);
            float tx = x0 - ix, ty = y0 - iy;
            return Lerp(
                Lerp(At(ix, iy), At(ix + 1, iy), tx),
                Lerp(At(ix, iy + 1), At(ix + 1, iy + 1), tx), ty);
        }

        /// <summary>Separable running mean of radius <paramref name="r"/>, edges clamped.</summary>
        private static float[] Blur(float[] src, int w, int h, int r)
        {
            var tmp = new float[w * h];
            var dst = new float[w * h];
            // The window is 2r + 1 wide. Near an edge, the edge pixel is counted again for each
            // missing neighbour.
            float scale = 1f / (2 * r + 1);
            for (int y = 0; y < h; y++)
            {
                float acc = 0f;
                for (int k = -r; k <= r; k++)
                {
                    // The window for the first pixel, from -r to r, clamped.
                    acc += src[y * w + Math.Min(w - 1, Math.Max(0, k))];
                }

                for (int x = 0; x < w; x++)
                {
                    tmp[y * w + x] = acc * scale;
                    // The window slides by adding the pixel entering at x + r + 1 and dropping the
                    // one leaving at x - r.
                    acc += src[y * w + Math.Min(w - 1, x + r + 1)] - src[y * w + Math.Max(0, x - r)];
                }
            }

            for (int x = 0; x < w; x++)
            {
                float acc = 0f;
                for (int k = -r; k <= r; k++)
                {
                    acc += tmp[Math.Min(h - 1, Math.Max(0, k)) * w + x];
                }

                for (int y = 0; y < h; y++)
                {
                    dst[y * w + x] = acc * scale;
                    acc += tmp[Math.Min(h - 1, y + r + 1) * w + x] - tmp[Math.Max(0, y - r) * w + x];
                }
            }

            return dst;
        }

        /// <summary>Maximum over each pixel's 3x3 neighbourhood.</summary>
        private static float[] Dilate(float[] src, int w, int h)
        {
            var dst = new float[w * h];
            for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                // Starting from 0 makes any negative value come out as 0.
                float m = 0;
                for (int dy = -1; dy <= 1; dy++)
                {
                    int yy = y + dy;
                    if (yy < 0 || yy >= h)
                    {
                        continue;
                    }

                    for (int dx = -1; dx <= 1; dx++)
                    {
                        int xx = x + dx;
                        if (xx < 0 || xx >= w)
                        {
                            continue;
                        }

                        float v = src[yy * w + xx];
                        if (v > m)
                        {
                            m = v;
                        }
                    }
                }

                dst[y * w + x] = m;
            }

            return dst;
        }

        /// <summary>
        /// Rounds half up and clamps to 0..255.
        /// </summary>
        private static byte ToByte(float v) => (byte)(v <= 0 ? 0 : v >= 255 ? 255 : (int)(v + 0.5f));

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;

        internal static float Clamp(float v, float lo, float hi) => v < lo ? lo : v > hi ? hi : v;
    }
}
