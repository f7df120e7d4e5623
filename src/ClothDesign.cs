using System;
using System.Globalization;
using UnityEngine;

namespace GuildyMcWarface
{
    /// <summary>
    /// What a member's cloak is sewn in: a main colour, and a serialised (version-prefixed)
    /// form the server stores per member. Plain is where we start: existing users already
    /// have bare hex clothes colours stored, and those still mean exactly what they did.
    /// </summary>
    public sealed class ClothDesign
    {
        /// <summary>
        /// The first field of the serialised form; TryParseDesign refuses any text whose first
        /// field differs.
        /// </summary>
        public const string Version = "v1";

        /// <summary>Longer design text is refused locally.</summary>
        public const int MaxLength = 80;

        /// <summary>
        /// The classic sixteen, in the order the wheel reads: the neutral, earth and wood
        /// row, then the bright row. A picker, not a rule - anything else parses fine.
        /// </summary>
        public static readonly Color32[] Palette =
        {
            new Color32(0xF2, 0xE6, 0xC8, 255), new Color32(0xD9, 0xC9, 0xA3, 255), // linen, sandstone
            new Color32(0xFF, 0xFF, 0xFF, 255), new Color32(0x8A, 0x8A, 0x8A, 255), // white, grey
            new Color32(0x2B, 0x2B, 0x2B, 255), new Color32(0x12, 0x12, 0x12, 255), // charcoal, black
            new Color32(0x6B, 0x4F, 0x3A, 255), new Color32(0xC8, 0x64, 0x1E, 255), // oak, ochre
            new Color32(0x6E, 0x1F, 0x1C, 255), new Color32(0xB2, 0x22, 0x22, 255), // tartan red, red
            new Color32(0xD4, 0xA0, 0x17, 255), new Color32(0x55, 0x6B, 0x2F, 255), // saffron, olive
            new Color32(0x2E, 0x4A, 0x2E, 255), new Color32(0x1F, 0x3A, 0x5F, 255), // forest, navy
            new Color32(0x3B, 0x6E, 0x8F, 255), new Color32(0x4B, 0x2E, 0x5C, 255), // teal, purple
        };

        /// <summary>
        /// Same value as the fallback in Default, so a fresh design and the classic clothes colour
        /// agree.
        /// </summary>
        public Color32 Main = new Color32(0x6E, 0x1F, 0x1C, 255);

        /// <summary>The serialised form, or "" for plain (never filled while Plain).</summary>
        public string Text = "";

        /// <summary>
        /// Pattern and Emblem start at the same ids Seal falls back to for unknown ones.
        /// </summary>
        public string Pattern = "solid";
        public Color32 Second = new Color32(0xD9, 0xC9, 0xA3, 255);
        public string Emblem = "raven";
        public Color32 EmblemColour = new Color32(0x12, 0x12, 0x12, 255);
        public int EmblemSize = 2;

        /// <summary>True when the design carries a serialised form rather than a plain colour.</summary>
        public bool IsPainted => Text.Length > 0;

        /// <summary>The serialised form, or the main colour's hex for a plain design.</summary>
        public string CacheKey => Text.Length > 0 ? Text : Hex(Main);

        /// <summary>
        /// Plain keys are six hex digits and painted keys start with the version, so the two kinds
        /// never compare equal; null is never the same.
        /// </summary>
        public bool Same(ClothDesign o) => o != null && CacheKey == o.CacheKey;

        /// <summary>Plain design for a colour; opaque (the banner's alpha is the shader's rim glow).</summary>
        public static ClothDesign Plain(Color32 colour)
        {
            return new ClothDesign { Main = new Color32(colour.r, colour.g, colour.b, 0xFF) };
        }

        /// <summary>
        /// Every field is a string, an int or a Color32 struct, so the shallow copy shares nothing
        /// mutable.
        /// </summary>
        public ClothDesign Clone() => (ClothDesign)MemberwiseClone();

        /// <summary>
        /// Serialise to guildy's designs param: v1|pattern|main|second|emblem|emblemcolour|size,
        /// "#RRGGBB". Normalised by construction, so the local cache key is the server's too.
        /// </summary>
        public string Format()
        {
            return string.Format("{0}|{1}|#{2}|#{3}|{4}|#{5}|{6}",
                Version, Pattern, Hex(Main), Hex(Second), Emblem, Hex(EmblemColour), EmblemSize);
        }

        /// <summary>Clamp to what the renderer can do without crashing; anything valid survives.</summary>
        public ClothDesign Seal()
        {
            if (Array.IndexOf(ClothPatterns.Ids, Pattern) < 0) Pattern = "solid";
            if (Array.IndexOf(ClothEmblems.Ids, Emblem) < 0) Emblem = "raven";
            EmblemSize = Math.Max(1, Math.Min(3, EmblemSize));
            // Alpha plays no part in Format or Hex; forcing it keeps the colours equal to what a
            // round trip through the text gives.
            Main.a = Second.a = EmblemColour.a = 255;
            // Text is built last, from the clamped values, so IsPainted turns true and the cache
            // key matches what is stored; a size of 7 is written as 3.
            Text = Format();
            return this;
        }

        /// <summary>
        /// Six uppercase digits, no '#', alpha dropped: (110, 31, 28) gives "6E1F1C".
        /// </summary>
        public static string Hex(Color32 c) => $"{c.r:X2}{c.g:X2}{c.b:X2}";

        /// <summary>#RRGGBB or #RRGGBBAA (alpha always opaque); the server trims the #, we accept both.</summary>
        public static bool TryParseColour(string hex, out Color32 colour)
        {
            colour = new Color32(0, 0, 0, 255);
            if (string.IsNullOrEmpty(hex)) return false;
            hex = hex.Trim().TrimStart('#');
            // Only six or eight digits; short forms such as "#F00", which Unity would also take,
            // are refused.
            if (hex.Length != 6 && hex.Length != 8) return false;
            if (!ColorUtility.TryParseHtmlString("#" + hex, out var c)) return false;
            colour = (Color32)c;
            // An eight-digit value loses its alpha here, so "6E1F1C80" and "6E1F1C" give the same
            // plain design.
            colour.a = 255;
            return true;
        }

        /// <summary>
        /// Anything Guildy hands back: bare hex (plain; today's clothes colours) or the
        /// serialised v1 form. One colour-shaped choke point: pure hex never falls through
        /// to the design parser, which would otherwise refuse it and lose the colour.
        /// </summary>
        public static bool TryParse(string stored, out ClothDesign design)
        {
            design = null;
            if (string.IsNullOrEmpty(stored)) return false;
            // Colour first: a plain result keeps Text empty, so bare hex stays plain and its cache
            // key is its own hex.
            if (TryParseColour(stored, out var c)) { design = Plain(c); return true; }
            return TryParseDesign(stored, out design);
        }

        /// <summary>
        /// The serialised form: strict shape, and a pattern or emblem we do not know is
        /// clamped down rather than rejected, so a future server's new motif still paints
        /// its colours on clients that have not updated yet.
        /// </summary>
        public static bool TryParseDesign(string s, out ClothDesign design)
        {
            design = null;
            if (string.IsNullOrEmpty(s) || s.Length > MaxLength) return false;
            var p = s.Split('|');
            // Fields beyond the seventh are ignored rather than refused.
            if (p.Length < 7 || p[0] != Version) return false;
            // Unlike TryParseColour, design colours must be exactly six digits; an eight-digit one
            // rejects the whole design.
            if (!ParseHexOnly(p[2], out var main) || !ParseHexOnly(p[3], out var second) || !ParseHexOnly(p[5], out var emblemColour))
                return false;
            // Any integer is accepted here; Seal clamps it to 1..3.
            if (!int.TryParse(p[6], NumberStyles.Integer, CultureInfo.InvariantCulture, out var size)) return false;
            design = new ClothDesign { Pattern = p[1], Main = main, Second = second, Emblem = p[4],
                EmblemColour = emblemColour, EmblemSize = size }.Seal();
            return true;
        }

        /// <summary>The stored form, or "" for an unusable string: the glue publishes through this.</summary>
        public static string Normalise(string s)
        {
            // Only the serialised form passes: a bare hex colour returns "" here, though TryParse
            // would accept it. A kept design comes back in Format's shape.
            return TryParseDesign(s, out var d) ? d.Text : "";
        }

        private static bool ParseHexOnly(string s, out Color32 c)
        {
            c = new Color32(0, 0, 0, 255);
            if (string.IsNullOrEmpty(s)) return false;
            s = s.Trim();
            if (s.StartsWith("#", StringComparison.Ordinal)) s = s.Substring(1);
            // Six hex digits are at most 0xFFFFFF, so the value fits an int and is never negative.
            if (s.Length != 6 || !int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            // Each byte cast keeps the low eight bits: 0x6E1F1C gives r 0x6E, g 0x1F, b 0x1C.
            c = new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, 255);
            return true;
        }

        /// <summary>The working design: the configured default if it parses, else the classic clothes colour.</summary>
        public static ClothDesign Default()
        {
            // A missing configuration entry gives null, which fails the parse and falls through.
            if (TryParseColour(Configuration.defaultClothColour?.Value, out var c)) return Plain(c);
            // This literal always parses, so the result is not checked.
            TryParseColour("6E1F1C", out c);
            return Plain(c);
        }

        internal static Dye ToDye(Color32 c) => new Dye(c.r, c.g, c.b);
    }
}
