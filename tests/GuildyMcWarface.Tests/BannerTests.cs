using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GuildyMcWarface.Tests
{
    public class BannerTests
    {
        /// <summary>
        /// The undyed cloth colour the test assumes lies under every dye. Dyed multiplies each of
        /// its channels by the dye.
        /// </summary>
        static readonly byte[] Linen = { 0xF2, 0xE6, 0xC8 };

        // The texture's pixels as the GPU holds them, read back the way the game reads them.
        static byte[] Pixels(Texture tex)
        {
            // The painted texture throws on a direct read (asserted in the first test), so it is
            // blitted into a temporary render target. ReadPixels copies from RenderTexture.active,
            // which is then cleared and the target released, leaving 4 bytes per pixel in RGBA
            // order.
            RenderTexture rt = RenderTexture.GetTemporary(tex.width, tex.height);
            Graphics.Blit(tex, rt);
            RenderTexture.active = rt;
            var read = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
            read.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);
            return read.GetRawTextureData();
        }

        /// <summary>
        /// Gives "r,g,b" for one pixel, skipping alpha. The offset is (y*w+x)*4, so for w=64, x=16,
        /// y=32 it starts at byte 8256.
        /// </summary>
        static string At(byte[] px, int w, int x, int y) => string.Join(",", px.Skip((y * w + x) * 4).Take(3));

        /// <summary>
        /// Scales each under channel by dye/255 and rounds half up. For example, under 200 with dye
        /// 128 gives 200*128/255 = 100.39, plus 0.5, truncated to 100.
        /// </summary>
        static string Dyed(string hex, byte[] under)
        {
            Color32 c = ClothColourTests.Colour(hex);
            byte[] dye = { c.r, c.g, c.b };
            return string.Join(",", Enumerable.Range(0, 3).Select(i => (int)(under[i] * dye[i] / 255f + 0.5f)));
        }

        [Fact]
        public void APaintedStandardWearsItsDesignOnTheBannerTexture()
        {
            ClothColourTests.UseGuilds(false);
            GameObject standard = World.Place("OP_Standard", -3f, 3f);
            try
            {
                var design = new ClothDesign { Pattern = "quartered", Main = ClothColourTests.Colour("1F3A5F"), Second = ClothColourTests.Colour("D4A017"), Emblem = "sunwheel", EmblemColour = ClothColourTests.Colour("B22222"), EmblemSize = 2 }.Seal();
                standard.GetComponent<ZNetView>().GetZDO().Set("OP_design", design.Text);
                StandIn.RunSeconds(1.1f);
                Renderer banner = standard.GetComponentsInChildren<Renderer>().Single(r => r.sharedMaterial.name.StartsWith("OP_Banner"));
                // The painted banner's material is named after the full design text, so each
                // distinct design gets its own material.
                Assert.Equal("OP_Banner#" + design.Text, banner.sharedMaterial.name);
                Texture tex = banner.sharedMaterial.mainTexture;
                // Proves the texture is not CPU-readable, which is why Pixels goes through a
                // render target.
                Assert.Throws<UnityException>(() => ((Texture2D)tex).GetRawTextureData());
                byte[] px = Pixels(tex);
                int w = tex.width, h = tex.height;
                // Quartered keeps the main dye in the lower-left and upper-right quarters and puts
                // the second dye in the other two (ReadPixels row 0 is the bottom). The emblem dye
                // is checked at the centre column, at height ClothRaster.CentreV.
                Assert.Equal(Dyed("1F3A5F", Linen), At(px, w, w / 4, h / 4));
                Assert.Equal(Dyed("D4A017", Linen), At(px, w, w * 3 / 4, h / 4));
                Assert.Equal(Dyed("D4A017", Linen), At(px, w, w / 4, h * 9 / 10));
                Assert.Equal(Dyed("1F3A5F", Linen), At(px, w, w * 3 / 4, h * 9 / 10));
                Assert.Equal(Dyed("B22222", Linen), At(px, w, w / 2, (int)(ClothRaster.CentreV * h)));
                // the rest of the standard keeps its wood
                Assert.All(standard.GetComponentsInChildren<Renderer>().Where(r => r != banner), r => Assert.Equal("OP_Wood", r.sharedMaterial.name));

                // painted materials no longer worn are swept past their bound
                foreach (string hex in new[] { "111111", "222222", "333333", "444444", "555555", "666666", "777777", "888888", "999999", "AAAAAA" })
                {
                    standard.GetComponent<ZNetView>().GetZDO().Set("OP_design", ClothColourTests.Design("stripes", hex));
                    StandIn.RunSeconds(1.05f);
                }
                Assert.InRange(ClothMaterials.LivePainted, 1, ClothMaterials.MaxPainted);
            }
            finally
            {
                // The standard is removed even when an assertion fails, so later tests start
                // without it.
                World.Remove(standard);
            }
        }

        [Fact]
        public void ABannerThatCannotBePaintedShowsTheMainColourAndIsNotTriedAgain()
        {
            World.Up();
            // An 8x8 banner texture is one the painter cannot paint. Prepare rejects even 15x15
            // with an ArgumentException.
            var tiny = new Material((Shader)null) { name = "OP_Banner", mainTexture = new Texture2D(8, 8) };
            ClothDesign design = new ClothDesign { Pattern = "cross", Main = ClothColourTests.Colour("4B2E5C") }.Seal();
            // World.Since(mark) returns only the log lines written after this point.
            int mark = World.Mark;
            Material first = ClothMaterials.For(tiny, design);
            // The second design differs in pattern but shares the main colour. Getting the same
            // material back, named by the colour alone, with a single log line, shows the failure
            // is kept per colour and not retried.
            Material again = ClothMaterials.For(tiny, new ClothDesign { Pattern = "border", Main = ClothColourTests.Colour("4B2E5C") }.Seal());
            Assert.Equal("OP_Banner#4B2E5C", first.name);
            Assert.Same(first, again);
            Assert.Equal("4B2E5C", ClothDesign.Hex(first.color));
            Assert.Single(World.Since(mark), l => l.Contains("could not paint the standard's banner"));
        }

        [Fact]
        public void PrepareLiftsTheRavenOutOfInkedLinenAndPaintRedrawsItInTheEmblemColour()
        {
            // A 64x128 grey cloth (channels 200) with an 11x11 ink square (channels 30) centred on
            // (32,84). Ink covers x 27..37 and y 79..89 because the distance must be under 6.
            int w = 64, h = 128;
            var src = new byte[w * h * 4];
            for (int i = 0; i < w * h; i++)
            {
                int x = i % w, y = i / w;
                bool ink = Math.Abs(x - 32) < 6 && Math.Abs(y - 84) < 6;
                src[i * 4] = src[i * 4 + 1] = src[i * 4 + 2] = (byte)(ink ? 30 : 200);
                src[i * 4 + 3] = 255;
            }
            ClothRaster.Banner b = ClothRaster.Prepare(src, w, h);
            int at = (84 * w + 32) * 4, plain = (20 * w + 10) * 4;
            // Prepare lifts the ink: the linen under it is restored to near the plain 200,
            // untouched cloth stays exactly 200, the raven mask is near 1 on ink and 0 off it, and
            // Restored counts the replaced pixels.
            Assert.InRange(b.Linen[at], 190, 210);
            Assert.Equal(200, b.Linen[plain]);
            Assert.True(b.Raven[84 * w + 32] > 0.9f);
            Assert.Equal(0f, b.Raven[20 * w + 10]);
            Assert.True(b.Restored > 0);

            // Solid blue main, green second, and a red raven at size 2. The ink point turns red,
            // and a plain pixel is the linen 200 times blue, giving 0,0,200 with opaque alpha.
            byte[] px = ClothRaster.Paint(b, "solid", new Dye(0, 0, 255), new Dye(0, 255, 0), "raven", new Dye(255, 0, 0), 2);
            Assert.True(px[at] > 180 && px[at + 1] == 0 && px[at + 2] < 10);
            Assert.Equal(new byte[] { 0, 0, 200, 255 }, px.Skip(plain).Take(4));
            // With emblem "none", the ink point shows the restored linen under the main blue, not
            // red.
            byte[] none = ClothRaster.Paint(b, "solid", new Dye(0, 0, 255), new Dye(0, 255, 0), "none", new Dye(255, 0, 0), 2);
            Assert.True(none[at] < 15 && none[at + 2] > 180);
            Assert.Throws<ArgumentException>(() => ClothRaster.Prepare(new byte[15 * 15 * 4], 15, 15));
        }

        [Fact]
        public void DesignTextIsParsedSealedAndNormalised()
        {
            // A trailing extra field is dropped and a missing '#' is added. An unknown pattern
            // becomes solid, an unknown emblem becomes raven, and size 7 comes down to 3.
            Assert.True(ClothDesign.TryParseDesign("v1|chevron|#112233|445566|wolf|#778899|3|extra", out ClothDesign d));
            Assert.Equal("v1|chevron|#112233|#445566|wolf|#778899|3", d.Text);
            Assert.True(ClothDesign.TryParseDesign("v1|tartan|#112233|#445566|dragon|#778899|7", out d));
            Assert.Equal("v1|solid|#112233|#445566|raven|#778899|3", d.Text);
            // Rejected: a version other than v1, six fields, an 8-digit colour inside a design, a
            // size that is not a number, and an over-long text.
            Assert.False(ClothDesign.TryParseDesign("v2|solid|#112233|#445566|raven|#778899|2", out _));
            Assert.False(ClothDesign.TryParseDesign("v1|solid|#112233|#445566|raven|#778899", out _));
            Assert.False(ClothDesign.TryParseDesign("v1|solid|#11223344|#445566|raven|#778899|2", out _));
            Assert.False(ClothDesign.TryParseDesign("v1|solid|#112233|#445566|raven|#778899|big", out _));
            Assert.False(ClothDesign.TryParseDesign("v1|solid|#112233|#445566|raven|#778899|2|" + new string('x', 60), out _));
            // A bare colour is not design text, so Normalise gives "". A design gets its missing
            // '#' signs added.
            Assert.Equal("", ClothDesign.Normalise("6E1F1C"));
            Assert.Equal("v1|border|#010203|#040506|none|#070809|1", ClothDesign.Normalise("v1|border|010203|#040506|none|070809|1"));

            // a bare colour is a plain design with no text; a design keeps its text
            Assert.True(ClothDesign.TryParse("#6E1F1C", out d));
            Assert.False(d.IsPainted);
            // The cache key of a bare colour is its hex digits without the '#'.
            Assert.Equal("6E1F1C", d.CacheKey);
            Assert.True(ClothDesign.TryParse("v1|solid|#112233|#445566|raven|#778899|2", out d));
            Assert.True(d.IsPainted);
        }

        [Fact]
        public void ColoursTakeSixOrEightHexDigitsAndDropAlpha()
        {
            // Surrounding spaces and lower case are accepted, and alpha is always forced to 255,
            // even when eight digits give one.
            Assert.True(ClothDesign.TryParseColour(" #6e1f1c ", out Color32 c));
            Assert.Equal((110, 31, 28, 255), (c.r, c.g, c.b, c.a));
            Assert.True(ClothDesign.TryParseColour("6E1F1C80", out c));
            Assert.Equal(255, c.a);
            // Three-digit short forms, non-hex digits and the empty string are refused.
            Assert.False(ClothDesign.TryParseColour("#F00", out _));
            Assert.False(ClothDesign.TryParseColour("6E1F1G", out _));
            Assert.False(ClothDesign.TryParseColour("", out _));
        }

        [Fact]
        public void PatternsPutTheSecondDyeWhereTheyShould()
        {
            // Each pattern maps (u,v) in 0..1 to true where the second dye goes. For quartered
            // that is (0.8,0.2) and (0.2,0.8).
            Func<float, float, bool> quartered = ClothPatterns.Get("quartered");
            Assert.Equal(new[] { false, true, true, false }, new[] { quartered(0.2f, 0.2f), quartered(0.8f, 0.2f), quartered(0.2f, 0.8f), quartered(0.8f, 0.8f) });
            // Stripes are five bands of width 0.2 across u, starting with the main dye. Checker
            // alternates every 0.25 along u at v=0.1.
            Assert.Equal(new[] { false, true, false, true, false }, Enumerable.Range(0, 5).Select(i => ClothPatterns.Get("stripes")(i * 0.2f + 0.1f, 0.5f)));
            Assert.Equal(new[] { false, true, false, true }, Enumerable.Range(0, 4).Select(i => ClothPatterns.Get("checker")(i * 0.25f + 0.1f, 0.1f)));
            // Diagonal is second above the u=v line. Border is second only near an edge, and
            // saltire at a corner.
            Assert.True(ClothPatterns.Get("diagonal")(0.2f, 0.8f));
            Assert.False(ClothPatterns.Get("diagonal")(0.8f, 0.2f));
            Assert.True(ClothPatterns.Get("border")(0.05f, 0.5f));
            Assert.False(ClothPatterns.Get("border")(0.5f, 0.5f));
            Assert.True(ClothPatterns.Get("saltire")(0.9f, 0.1f));
            // Solid never uses the second dye, and an unknown id such as tartan behaves the same
            // way.
            Assert.False(ClothPatterns.Get("solid")(0.5f, 0.5f));
            Assert.False(ClothPatterns.Get("tartan")(0.5f, 0.5f));
        }
    }
}
