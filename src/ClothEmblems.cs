using System;
using System.Collections.Generic;

namespace GuildyMcWarface
{
    /// <summary>The emblems the banner is raised with, each a test of a point on its unit
    /// square.</summary>
    public static class ClothEmblems
    {
        /// <summary>The emblem ids. "raven" is drawn from the banner's own ink and "none" draws
        /// nothing; the rest are the shapes below.</summary>
        public static readonly string[] Ids =
            { "raven", "none", "wolf", "serpent", "sunwheel", "valknut", "hammer" };

        /// <summary>The test for an emblem, or null where the emblem is not drawn from one.</summary>
        public static Func<float, float, bool> Get(string id)
        {
            // null for "raven", "none" and any unknown id. Paint then draws no shape.
            switch (id)
            {
                case "wolf": return Wolf;
                case "serpent": return Serpent;
                case "sunwheel": return SunWheel;
                case "valknut": return Valknut;
                case "hammer": return Hammer;
                default: return null;
            }
        }

        /// <summary>The outline of the wolf's head.</summary>
        private static readonly float[] WolfHead =
        {
            0.22f, 0.06f, 0.24f, 0.40f, 0.30f, 0.62f, 0.31f, 0.92f, 0.43f, 0.74f,
            0.47f, 0.94f, 0.55f, 0.70f, 0.66f, 0.66f, 0.90f, 0.60f, 0.95f, 0.55f,
            0.92f, 0.50f, 0.74f, 0.47f, 0.86f, 0.42f, 0.84f, 0.38f, 0.66f, 0.36f,
            0.58f, 0.24f, 0.56f, 0.06f
        };

        /// <summary>
        /// The ear is a triangle cut out of the head.
        /// </summary>
        private static readonly float[] WolfEar = { 0.36f, 0.80f, 0.40f, 0.72f, 0.33f, 0.68f };

        private static bool Wolf(float x, float y)
        {
            if (!Poly(x, y, WolfHead))
            {
                return false;
            }

            // The eye and the ear are holes in the head.
            if (Ellipse(x, y, 0.58f, 0.60f, 0.035f, 0.016f, -0.25f))
            {
                return false;
            }

            return !Poly(x, y, WolfEar);
        }

        private static bool Serpent(float x, float y)
        {
            // A ring whose band tapers toward the tail, left open over a short arc, with the head
            // an ellipse that has a hole for the eye.
            float dx = x - 0.5f, dy = y - 0.5f;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
            // Atan2(dx, dy) measures from the +y axis. Shifted into 0..2π, around runs from 0 to 1
            // once round the ring.
            double theta = Math.Atan2(dx, dy);

            if (theta < 0)
            {
                theta += 2 * Math.PI;
            }

            float around = (float)(theta / (2 * Math.PI));
            // Outside 0.06..0.97 the ring is open: 9% of the turn, where the head sits.
            if (around > 0.06f && around < 0.97f)
            {
                // The band narrows from 0.17 to 0.05 going round, centred on a radius of 0.37.
                float width = ClothRaster.Lerp(0.17f, 0.05f, (around - 0.06f) / 0.91f);
                if (Math.Abs(dist - 0.37f) < width * 0.5f)
                {
                    return true;
                }
            }

            return Ellipse(x, y, 0.45f, 0.87f, 0.14f, 0.095f, 0.15f)
                && !Circle(x, y, 0.42f, 0.91f, 0.022f);
        }

        private static bool SunWheel(float x, float y)
        {
            float dx = x - 0.5f, dy = y - 0.5f;
            float r = (float)Math.Sqrt(dx * dx + dy * dy);
            // The outer ring runs from 0.38 to 0.47. Spokes reach to 0.40 so they meet it without
            // a gap.
            if (r > 0.38f && r < 0.47f)
            {
                return true;
            }

            if (r < 0.40f)
            {
                if (Math.Abs(dx) < 0.045f || Math.Abs(dy) < 0.045f)
                {
                    return true;
                }
            }

            return r < 0.09f;
        }

        private static bool Valknut(float x, float y)
        {
            for (int k = 0; k < 3; k++)
            {
                // Three triangles with centres 0.13 from (0.5, 0.47), at 90°, 210° and 330°.
                double a = Math.PI / 2 + k * 2 * Math.PI / 3;
                float cx = 0.5f + 0.13f * (float)Math.Cos(a), cy = 0.47f + 0.13f * (float)Math.Sin(a);
                if (TriangleOutline(x, y, cx, cy, 0.30f, 0.05f))
                {
                    return true;
                }
            }

            return false;
        }

        // Hammer: a head, a haft down its middle and a ring pommel.
        private static readonly float[] HammerHead =
        {
            0.12f, 0.58f, 0.88f, 0.58f, 0.78f, 0.38f, 0.96f, 0.04f, 0.64f, 0.17f,
            0.50f, 0.12f, 0.36f, 0.17f, 0.04f, 0.04f, 0.22f, 0.38f
        };

        private static bool Hammer(float x, float y)
        {
            if (Poly(x, y, HammerHead))
            {
                return true;
            }

            // The haft spans x 0.43..0.57 and y 0.56..0.84, reaching into the pommel ring.
            if (Math.Abs(x - 0.5f) < 0.07f && y > 0.56f && y < 0.84f)
            {
                return true;
            }

            return Circle(x, y, 0.5f, 0.89f, 0.075f) && !Circle(x, y, 0.5f, 0.89f, 0.03f);
        }

        private static bool Circle(float x, float y, float cx, float cy, float r)
        {
            // Strictly less than, so points on the rim are outside.
            return (x - cx) * (x - cx) + (y - cy) * (y - cy) < r * r;
        }

        /// <summary>A rotated ellipse test, since these are not axis aligned.</summary>
        private static bool Ellipse(float x, float y, float cx, float cy,
            float rx, float ry, float rot)
        {
            float dx = x - cx, dy = y - cy;
            float cos = (float)Math.Cos(rot), sin = (float)Math.Sin(rot);
            // The offset is turned into the ellipse's own axes before the usual unit test.
            float u = dx * cos + dy * sin, w = -dx * sin + dy * cos;
            return u * u / (rx * rx) + w * w / (ry * ry) < 1f;
        }

        // The odd-crossings fill: count how many edges a horizontal ray from the point crosses;
        // an odd number is inside. The table holds the polygon's corners as x, y pairs.
        private static bool Poly(float x, float y, float[] p)
        {
            bool inside = false;
            int count = p.Length / 2;
            // j trails i, so the first edge joins the last corner back to the first.
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                float xi = p[i * 2], yi = p[i * 2 + 1];
                float xj = p[j * 2], yj = p[j * 2 + 1];
                // The half-open test counts a corner on the ray once and never picks a horizontal
                // edge. That keeps yj - yi from being zero in the division.
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        /// <summary>The outline of an upright triangle around a centre, as a stroke of the given
        /// width.</summary>
        private static bool TriangleOutline(float x, float y, float cx, float cy, float r, float width)
        {
            var corners = new List<(float X, float Y)>(3);
            for (int k = 0; k < 3; k++)
            {
                double a = Math.PI / 2 + k * 2 * Math.PI / 3;
                corners.Add((cx + r * (float)Math.Cos(a), cy + r * (float)Math.Sin(a)));
            }

            for (int k = 0; k < 3; k++)
            {
                var from = corners[k];
                var to = corners[(k + 1) % 3];
                if (SegmentDistance(x, y, from.X, from.Y, to.X, to.Y) < width * 0.5f)
                {
                    return true;
                }
            }

            return false;
        }

        private static float SegmentDistance(float px, float py, float ax, float ay, float bx, float by)
        {
            float dx = bx - ax, dy = by - ay;
            // a and b must differ. The corners here always do. t is then clamped to the segment
            // itself.
            float t = ((px - ax) * dx + (py - ay) * dy) / (dx * dx + dy * dy);
            t = t < 0f ? 0f : t > 1f ? 1f : t;
            float ex = px - (ax + t * dx), ey = py - (ay + t * dy);
            return (float)Math.Sqrt(ex * ex + ey * ey);
        }
    }
}
