using System;

namespace GuildyMcWarface
{
    /// <summary>An opaque RGB colour the raster passes dye the banner in.</summary>
    public struct Dye : IEquatable<Dye>
    {
        public byte R, G, B;

        public Dye(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// With a leading '#', unlike ClothDesign.Hex.
        /// </summary>
        public string Hex => $"#{R:X2}{G:X2}{B:X2}";

        public bool Equals(Dye o) => R == o.R && G == o.G && B == o.B;

        public override bool Equals(object o) => o is Dye d && Equals(d);

        /// <summary>
        /// The three bytes fill 24 bits, so distinct dyes never share a hash code.
        /// </summary>
        public override int GetHashCode() => (R << 16) | (G << 8) | B;
    }
}
