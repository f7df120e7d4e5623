/*
 * Drives the placed pieces as a player would and checks what happens. Each test places pieces
 * through World.Place and works them with Use or with frames and seconds. It then checks the
 * synced ZDO values, transforms or component fields. The pieces are removed in a finally block,
 * and any setting or player position a test changed is put back there. This matters because every
 * test in the process shares one running game, so leftovers would change later results.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace GuildyMcWarface.Tests
{
    public class PieceFunctionTests
    {
        /// <summary>
        /// Hovering first makes the E press act on this piece, and the one frame lets the
        /// interaction run before the caller reads any state.
        /// </summary>
        static void Use(GameObject piece)
        {
            ValheimStandIn.Hover(piece);
            StandIn.PressKey(KeyCode.E);
            StandIn.RunFrame();
        }

        [Fact]
        public void TheGateSwingsOpenEitherWayAndShutsAgain()
        {
            World.Up();
            GameObject gate = World.Place("OP_PalisadeGate", 0f, 2f);
            try
            {
                // The ZDO state is the synced value that the leaf rotation follows. Checking it
                // separates "the command took" from "the animation finished".
                ZDO zdo = gate.GetComponent<ZNetView>().GetZDO();
                Transform left = gate.transform.Find("OP/model/LeafL"), right = gate.transform.Find("OP/model/LeafR");
                // The player stands at the origin and the gate at z = 2, so this first opening is
                // from the near side and stores -1.
                Use(gate);
                Assert.Equal(-1, zdo.GetInt(ZDOVars.s_state));
                StandIn.RunSeconds(1f);
                // 260 is how localEulerAngles reports -100, so the two leaves turn 100 degrees in
                // opposite directions.
                Assert.Equal(260f, left.localEulerAngles.y, 1);
                Assert.Equal(100f, right.localEulerAngles.y, 1);
                // A second use while the gate is open shuts it (state 0), whichever way it had
                // opened.
                Use(gate);
                Assert.Equal(0, zdo.GetInt(ZDOVars.s_state));
                StandIn.RunSeconds(1f);
                // Closing is checked as the angle to identity, so a leaf reading 0 or 360 degrees
                // passes alike.
                Assert.Equal(0f, Quaternion.Angle(left.localRotation, Quaternion.identity), 1);
                Assert.Equal(0f, Quaternion.Angle(right.localRotation, Quaternion.identity), 1);

                // At z = 4 the player is past the gate at z = 2, so the next opening takes the
                // other sign (1) and the leaf angles are mirrored.
                Player.m_localPlayer.transform.position = new Vector3(0f, 0f, 4f);
                Use(gate);
                Assert.Equal(1, zdo.GetInt(ZDOVars.s_state));
                StandIn.RunSeconds(1f);
                Assert.Equal(100f, left.localEulerAngles.y, 1);
                Assert.Equal(260f, right.localEulerAngles.y, 1);
            }
            finally
            {
                // The player is put back at the origin because later tests share this game.
                Player.m_localPlayer.transform.position = Vector3.zero;
                World.Remove(gate);
            }
        }

        [Fact]
        public void ThePlatformsLadderJumpClearsItsRiseAndRun()
        {
            World.Up();
            PieceDef def = World.Def("OP_WatchPlatform");
            // The markers are read from the registered clone, which has the same local layout as
            // the placed copy.
            Transform foot = def.Clone.transform.Find("OP/markers/jump_foot"), top = def.Clone.transform.Find("OP/markers/jump_top");
            // rise is the height from foot to top; run is the flat distance between them, with y
            // zeroed.
            float rise = top.localPosition.y - foot.localPosition.y;
            Vector3 run = top.localPosition - foot.localPosition;
            run.y = 0f;
            float g = -Physics.gravity.y;
            GameObject platform = World.Place(def.Prefab, 8f, 8f);
            try
            {
                AutoJumpLedge ledge = platform.GetComponentInChildren<AutoJumpLedge>();
                Assert.True(ledge.enabled);
                Assert.True(ledge.m_forwardOnly);
                // it peaks 0.45 above the top and comes down on it
                Assert.Equal(rise + 0.45f, ledge.m_upVel * ledge.m_upVel / (2f * g), 3);
                // Flight time is the climb to the apex (upVel / g) plus the fall of 0.45 back onto
                // the top, sqrt(2 * 0.45 / g) = sqrt(0.9 / g). For g = 9.81 that fall is about
                // 0.303 s.
                Assert.Equal(run.magnitude, ledge.m_forwardVel * (ledge.m_upVel / g + Mathf.Sqrt(0.9f / g)), 3);

                // Setting ladderBoost to 0 must turn the ledge off on the clone, so it is looked
                // up with includeInactive.
                Configuration.ladderBoost.Value = 0f;
                Assert.False(def.Clone.GetComponentInChildren<AutoJumpLedge>(true).enabled);
                // the platform already standing follows the setting too
                Assert.False(ledge.enabled);
            }
            finally
            {
                Configuration.ladderBoost.Value = 1f;
                World.Remove(platform);
            }
            // Checked after the finally so it confirms that restoring ladderBoost to 1 turns the
            // clone's ledge back on.
            Assert.True(def.Clone.GetComponentInChildren<AutoJumpLedge>(true).enabled);
        }

        [Fact]
        public void TheBedrollCacheAndBrazierWorkFromTheBundlesMarkers()
        {
            World.Up();
            GameObject bedroll = World.Place("OP_Bedroll", 4f, -4f);
            GameObject cache = World.Place("OP_SupplyCache", 2f, 1f);
            GameObject brazier = World.Place("OP_SignalBrazier", -4f, -4f);
            try
            {
                // The bed's spawn point is the world position of the sleep marker.
                Assert.Equal(bedroll.transform.Find("OP/markers/sleep").position, bedroll.GetComponent<Bed>().GetSpawnPoint());

                Container container = cache.GetComponent<Container>();
                Assert.NotNull(container.GetInventory());
                Use(cache);
                Assert.True(InventoryGui.IsVisible());
                // The panel is hidden so it does not stay open in the shared game.
                InventoryGui.instance.Hide();

                Fireplace fire = brazier.GetComponent<Fireplace>();
                Transform point = brazier.transform.Find("OP/markers/fire");
                // The brazier burns as soon as it is placed. Its _enabled child sits at the fire
                // marker, and the cover check is offset 0.3 above that marker.
                Assert.True(fire.IsBurning());
                Assert.Equal(point.localPosition, brazier.transform.Find("_enabled").localPosition);
                Assert.True(brazier.transform.Find("_enabled").gameObject.activeSelf);
                Assert.Equal(point.localPosition.y + 0.3f, fire.m_coverCheckOffset, 3);
            }
            finally
            {
                World.Remove(bedroll);
                World.Remove(cache);
                World.Remove(brazier);
            }
        }

        [Fact]
        public void TakingAStandardDownGivesItsCostBackOnlyWhenItMarksNoOutpostAndHasABuilder()
        {
            World.Up();
            // Places a standard, lets setUp change its ZDO or Piece, and takes it down. It returns
            // the total stack size of the items left lying around. Existing drops are destroyed
            // first, with a frame to let the destroy happen, so only this take-down's drops are
            // counted.
            int Dropped(System.Action<ZDO, Piece> setUp)
            {
                GameObject standard = World.Place("OP_Standard", 20f, -20f);
                setUp(standard.GetComponent<ZNetView>().GetZDO(), standard.GetComponent<Piece>());
                foreach (ItemDrop item in ItemDrop.s_instances.ToArray())
                    Object.Destroy(item.gameObject);
                StandIn.RunFrame();
                ValheimStandIn.TakeDown(standard);
                StandIn.RunFrame();
                return ItemDrop.s_instances.Sum(i => i.m_itemData.m_stack);
            }
            // An untouched standard has a creator and no OP_outpost value, so its full cost of 41
            // items comes back.
            Assert.Equal(41, Dropped((zdo, piece) => { }));
            // With OP_outpost set the standard marks an outpost, and nothing drops.
            Assert.Equal(0, Dropped((zdo, piece) => zdo.Set("OP_outpost", 2)));
            // A creator of 0 counts as no builder, and nothing drops.
            Assert.Equal(0, Dropped((zdo, piece) => piece.SetCreator(0L)));
        }

        [Fact]
        public void TheStandardsCardAndColoursCoverTheOutpost()
        {
            ClothColourTests.UseGuilds(false);
            GameObject standard = World.Place("OP_Standard", 50f, 50f);
            GameObject near = World.Place("OP_WarTent", 70f, 60f);
            GameObject far = World.Place("OP_PennantLine", 90f, 50f);
            try
            {
                ZDO zdo = standard.GetComponent<ZNetView>().GetZDO();
                // The ZDO keys are written directly so the hover text can be checked without
                // holding a real outpost.
                zdo.Set("OP_outpost", 4);
                zdo.Set("OP_holderName", "<b>Mira</b>");
                zdo.Set("OP_shield", 1);
                zdo.Set("OP_shieldWhy", 2);
                ValheimStandIn.Hover(standard);
                // The angle brackets are stripped from the holder name, so "<b>…</b>" shows as
                // "b…/b" and is never read as markup.
                Assert.Equal("Outpost Standard\nHeld by bMira/b\nShielded: the holder is away", ValheimStandIn.HoverText());

                zdo.Set("OP_design", ClothColourTests.Design("bands", "D4A017"));
                // The tent at (70, 60) is about 22.4 from the standard at (50, 50) and takes the
                // design's colour. The pennant at (90, 50) is 40 away and keeps the default
                // colour.
                StandIn.RunSeconds(1.1f);
                Assert.Equal(new[] { "D4A017" }, ClothColourTests.ClothColours(near));
                Assert.Equal(new[] { "6E1F1C" }, ClothColourTests.ClothColours(far));

                // The reference is nulled after removal, so the finally's World.Remove skips it;
                // Remove ignores null.
                World.Remove(standard);
                standard = null;
                Assert.Equal(new[] { "6E1F1C" }, ClothColourTests.ClothColours(near));
            }
            finally
            {
                World.Remove(standard);
                World.Remove(near);
                World.Remove(far);
            }
        }
    }
}
