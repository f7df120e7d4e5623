/*
 * Tests where the kit's pieces sit on the hammer. HammerTab.Apply adds the kit's own tab only once
 * the build menu's Hud exists, and until then each piece stays in its fallback category.
 * Categories reads the category of each definition's cloned Piece, which is what the hammer shows.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace GuildyMcWarface.Tests
{
    public class HammerTabTests
    {
        static Piece.PieceCategory[] Categories => Kit.Defs.Select(d => d.Clone.GetComponent<Piece>().m_category).ToArray();

        [Fact]
        public void OnAClientThePiecesSitUnderTheKitsOwnTabOnceTheBuildMenuComesUp()
        {
            World.Up();
            PieceTable table = Kit.HammerTable();
            // the tab taken out again, and the build menu brought up as the game brings it up
            int at = table.m_categoryLabels.IndexOf(HammerTab.Label);
            if (at >= 0)
            {
                table.m_categoryLabels.RemoveAt(at);
                table.m_categories.RemoveAt(at);
            }
            // With no Hud, Apply cannot finish: the tab is not ready and each piece keeps its
            // fallback category.
            Object.DestroyImmediate(Hud.instance.gameObject);
            HammerTab.Apply();
            Assert.False(HammerTab.Ready);
            Assert.Equal(Kit.Defs.Select(d => d.FallbackCategory), Categories);

            // Creating the Hud alone readies the tab, with no further call to Apply.
            new GameObject("_Hud").AddComponent<Hud>();
            Assert.True(HammerTab.Ready);
            Piece.PieceCategory tab = table.m_categories[table.m_categoryLabels.IndexOf(HammerTab.Label)];
            // The kit's tab gets a category number above the game's own PieceCategory.Max.
            Assert.True((int)tab > (int)Piece.PieceCategory.Max);
            Assert.All(Categories, c => Assert.Equal(tab, c));
            Assert.All(Kit.Defs, d => Assert.Contains(d.Clone, table.m_pieces));
        }

        [Fact]
        public void WhereTheTabIsNotWantedEachPieceSitsInItsFallbackCategory()
        {
            World.Up();
            // Headless runs do not want the tab. The finally block reapplies it so later tests
            // find it ready.
            StandIn.Headless = true;
            try
            {
                HammerTab.Apply();
                Assert.False(HammerTab.Wanted);
                Assert.False(HammerTab.Ready);
                Assert.Equal(Kit.Defs.Select(d => d.FallbackCategory), Categories);
            }
            finally
            {
                StandIn.Headless = false;
                HammerTab.Apply();
            }
            Assert.True(HammerTab.Ready);
        }
    }
}
