using System;

namespace GuildyMcWarface
{
    /// <summary>The field patterns painted on the banner in its two dyes.</summary>
    public static class ClothPatterns
    {
        public static readonly string[] Ids =
            { "solid", "stripes", "bands", "chevron", "quartered", "border", "cross", "saltire", "diagonal", "checker" };

        /// <summary>Which points of a pattern take the second dye; the rest take the main dye.
        /// Coordinates are fractions of the banner.</summary>
        public static Func<float, float, bool> Get(string id)
        {
            switch (id)
            {
                // Five vertical stripes. The odd ones take the second dye.
                case "stripes": return (x, y) => ((int)Math.Floor(x * 5f) & 1) == 1;

                case "bands": return (x, y) => ((int)Math.Floor(y * 5f) & 1) == 1;

                // Four bands, bent into a V by the distance from the middle column.
                case "chevron": return (x, y) => ((int)Math.Floor((y + Math.Abs(x - 0.5f) * 0.9f) * 4f) & 1) == 1;

                // The second dye goes where x and y fall on opposite sides of the middle.
                case "quartered": return (x, y) => (x < 0.5f) != (y < 0.5f);

                case "border": return (x, y) => Math.Min(Math.Min(x, 1f - x), Math.Min(y, 1f - y)) < 0.09f;

                case "cross": return (x, y) => Math.Abs(x - 0.5f) < 0.08f || Math.Abs(y - 0.5f) < 0.08f;

                case "saltire": return (x, y) => Math.Abs(x - y) < 0.11f || Math.Abs(x - (1f - y)) < 0.11f;

                case "diagonal": return (x, y) => y > x;

                // + binds tighter than &, so this is the parity of the sum: a 4 by 4 board.
                case "checker": return (x, y) => ((int)Math.Floor(x * 4f) + (int)Math.Floor(y * 4f) & 1) == 1;

                // Solid and unknown ids paint nothing in the second dye.
                default: return (x, y) => false;
            }
        }
    }
}
