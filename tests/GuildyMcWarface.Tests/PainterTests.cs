/*
 * Tests the cloth painter window end to end. Use hovers a piece, optionally holds Left Shift for
 * alt-use, presses E and runs a frame. The window's controls are then read from StandIn.Drawn and
 * driven with Click and Type. The results are checked on the piece's ZDO "OP_design", on the
 * player's own design, and on the messages shown. The tests cover painting and resetting a tent,
 * refusing a player who is neither builder nor admin, paint that is never taken, walking away, and
 * an outpost standard taking the holder's design.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace GuildyMcWarface.Tests
{
    public class PainterTests
    {
        /// <summary>
        /// The window is open while a control whose text begins with this title is drawn.
        /// </summary>
        static bool WindowShown => StandIn.Drawn.Any(c => c.Text != null && c.Text.StartsWith("Paint cloth: "));

        static void Use(GameObject piece, bool alt = false)
        {
            ValheimStandIn.Hover(piece);
            // Left Shift is held only for this one frame and released afterwards, so it cannot
            // leak into later input.
            StandIn.HoldKey(KeyCode.LeftShift, alt);
            StandIn.PressKey(KeyCode.E);
            StandIn.RunFrame();
            StandIn.HoldKey(KeyCode.LeftShift, false);
        }

        static void Frame(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                StandIn.RunFrame();
        }

        [Fact]
        public void TheBuilderPaintsATentInThePainterWindow()
        {
            ClothColourTests.UseGuilds(false);
            ClothPainter.SetOwn("");
            GameObject tent = World.Place("OP_WarTent");
            try
            {
                ValheimStandIn.Hover(tent);
                // The key name is looked up through Localization, so the expected text follows
                // whatever word $KEY_Use has.
                Assert.Equal("War Tent\n[<color=yellow><b>$KEY_Use</b></color>] Paint".Replace("$KEY_Use", Localization.instance.Localize("$KEY_Use")), ValheimStandIn.HoverText());
                Use(tent);
                Assert.Contains(StandIn.Drawn, c => c.Text == "Paint cloth: War Tent");
                foreach (string shown in new[] { "Pattern", "Quartered", "Main colour", "Second colour", "Emblem", "Wolf", "Emblem colour", "Emblem size", "Large", "Apply", "Reset", "Cancel" })
                    Assert.Contains(StandIn.Drawn, c => c.Text == shown);
                // Three text fields are drawn, and the second colour is typed into field index 1.
                Assert.Equal(3, StandIn.Drawn.Count(c => c.Kind == "TextField"));
                // while it is open the player takes no input, the cursor is free and the wheel reads 0
                Assert.False(Player.m_localPlayer.TakeInput());
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
                StandIn.Scroll(1f);
                Frame();
                Assert.Equal(0f, ZInput.GetMouseScrollWheel());

                StandIn.Click("Quartered");
                Frame();
                StandIn.Click("#1F3A5F");
                Frame();
                // A value that is not hex is typed first and then corrected. Only the corrected
                // value reaches the design.
                StandIn.Type(1, "#B2222Z");
                Frame();
                StandIn.Type(1, "#B22222");
                Frame();
                // Before Apply, the tent's cloth shows only the chosen main colour.
                StandIn.RunSeconds(0.3f);
                Assert.Equal(new[] { "1F3A5F" }, ClothColourTests.ClothColours(tent));
                StandIn.Click("Apply");
                Frame();

                // Apply saves the sealed design text on the piece, makes it the player's own
                // design, reports success and closes the window.
                string painted = new ClothDesign { Pattern = "quartered", Main = ClothColourTests.Colour("1F3A5F"), Second = ClothColourTests.Colour("B22222") }.Seal().Text;
                Assert.Equal(painted, tent.GetComponent<ZNetView>().GetZDO().GetString("OP_design"));
                Assert.Equal(painted, ClothPainter.OwnText());
                Assert.Equal("Cloth painted.", ValheimStandIn.Messages.Last());
                Assert.False(WindowShown);
                Assert.True(Player.m_localPlayer.TakeInput());

                // Reset takes it off; Esc closes with no change and no game menu
                Use(tent);
                StandIn.Click("Reset");
                Frame();
                Assert.Equal("", tent.GetComponent<ZNetView>().GetZDO().GetString("OP_design"));
                Assert.Equal("", ClothPainter.OwnText());
                Use(tent);
                Assert.True(WindowShown);
                // Esc closes the painter and does not open the game menu.
                StandIn.PressKey(KeyCode.Escape);
                Frame(2);
                Assert.False(WindowShown);
                Assert.False(Menu.IsVisible());
            }
            finally
            {
                World.Remove(tent);
                Frame();
            }
        }

        [Fact]
        public void AStrangerIsRefusedAndGetsNoWindow()
        {
            ClothColourTests.UseGuilds(false);
            GameObject tent = World.Place("OP_CommandTent");
            GameObject bedroll = World.Place("OP_Bedroll", 3f, 1f);
            try
            {
                // With a creator id that is not the local player, the hover text has no Paint
                // prompt and use is refused with no window.
                tent.GetComponent<Piece>().SetCreator(999L);
                bedroll.GetComponent<Piece>().SetCreator(999L);
                ValheimStandIn.Hover(tent);
                Assert.Equal("Command Tent", ValheimStandIn.HoverText());
                Use(tent);
                Assert.Equal("Only its builder or an admin may paint this.", ValheimStandIn.Messages.Last());
                Assert.False(WindowShown);

                // an admin may; alt-use on the bedroll opens it
                ValheimStandIn.AdminIds.Add(ValheimStandIn.LocalUserId);
                ValheimStandIn.Hover(bedroll);
                Assert.Contains("Paint", ValheimStandIn.HoverText());
                Use(bedroll, alt: true);
                Assert.Contains(StandIn.Drawn, c => c.Text == "Paint cloth: Bedroll");
                // the right lost while it is open: Reset is refused there and the own design stays
                string own = ClothColourTests.Design("cross", "1E4D2B");
                ClothPainter.SetOwn(own);
                // Rights are lost while the window is open. Reset is refused inside the window,
                // and the own design is left as it was.
                ValheimStandIn.AdminIds.Remove(ValheimStandIn.LocalUserId);
                StandIn.Click("Reset");
                Frame();
                Assert.Contains(StandIn.Drawn, c => c.Text == "You may not paint this piece any more.");
                Assert.Equal(own, ClothPainter.OwnText());
                StandIn.Click("Cancel");
                Frame();
                Assert.False(WindowShown);
                // Cancel closes without saving anything on the bedroll.
                Assert.Equal("", bedroll.GetComponent<ZNetView>().GetZDO().GetString("OP_design"));
            }
            finally
            {
                ClothPainter.SetOwn("");
                ValheimStandIn.AdminIds.Remove(ValheimStandIn.LocalUserId);
                World.Remove(tent);
                World.Remove(bedroll);
            }
        }

        [Fact]
        public void PaintThatTheOwnerNeverTakesIsReportedAndWalkingAwayCloses()
        {
            ClothColourTests.UseGuilds(false);
            GameObject tent = World.Place("OP_WarTent");
            try
            {
                ZDO zdo = tent.GetComponent<ZNetView>().GetZDO();
                // The ZDO now belongs to another id, so the design never lands. Success is still
                // shown at 5 s, and the failure message appears by 6.5 s.
                zdo.SetOwner(4242L);
                Use(tent);
                StandIn.Click("Stripes");
                Frame();
                StandIn.Click("Apply");
                Frame();
                StandIn.RunSeconds(5f);
                Assert.Equal("Cloth painted.", ValheimStandIn.Messages.Last());
                StandIn.RunSeconds(1.5f);
                Assert.Equal("The paint was not taken. Try again.", ValheimStandIn.Messages.Last());
                Assert.Equal("", zdo.GetString("OP_design"));

                // Ownership is given back so the window can open. Moving 30 units away closes it
                // within two frames.
                zdo.SetOwner(ZDOMan.GetSessionID());
                Use(tent);
                Assert.True(WindowShown);
                Player.m_localPlayer.transform.position = new Vector3(30f, 0f, 0f);
                Frame(2);
                Assert.False(WindowShown);
            }
            finally
            {
                Player.m_localPlayer.transform.position = Vector3.zero;
                ClothPainter.SetOwn("");
                World.Remove(tent);
            }
        }

        [Fact]
        public void TheOutpostHolderSeesTheirOwnDesignGoUpOnTheirStandard()
        {
            ClothColourTests.UseGuilds(false);
            string own = ClothColourTests.Design("cross", "1E4D2B");
            GameObject standard = World.Place("OP_Standard", 1f, -2f);
            try
            {
                ZDO zdo = standard.GetComponent<ZNetView>().GetZDO();
                // The standard is marked as held by the local player with no design. Within 1.5 s
                // it takes the player's own design.
                zdo.Set("OP_design", "");
                zdo.Set("OP_outpost", 3);
                zdo.Set("OP_holderPlayer", Player.m_localPlayer.GetPlayerID());
                ClothPainter.SetOwn(own);
                StandIn.RunSeconds(1.5f);
                Assert.Equal(own, zdo.GetString("OP_design"));
            }
            finally
            {
                ClothPainter.SetOwn("");
                World.Remove(standard);
            }
        }
    }
}
