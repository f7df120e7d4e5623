/*
 * Checks the plugin's configuration. It covers the defaults written on first start, the parsing of
 * cost strings, and changes made while running. A change can come from the file being edited and
 * reloaded or from an entry being set. Either way it must reach the registered clone and the
 * copies already standing. Every changed entry is reset in finally because the game is shared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GuildyMcWarface.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The config file sits in the game folder that World.Up created.
        /// </summary>
        static string ConfigFile => Path.Combine(World.GameFolder, "BepInEx", "config", "weldevex.guildymcwarface.cfg");

        [Fact]
        public void SettingsChangedWhileRunningReachTheCloneAndTheStandingCopies()
        {
            World.Up();
            PieceDef wall = World.Def("OP_PalisadeWall");
            GameObject standing = World.Place(wall.Prefab, 60f, 60f);
            // Only log lines written after this mark are searched, so earlier tests' warnings
            // cannot match.
            int mark = World.Mark;
            string file = File.ReadAllText(ConfigFile);
            try
            {
                // the file edited, then reloaded
                File.WriteAllText(ConfigFile, file.Replace("OP_PalisadeWall = 1.25", "OP_PalisadeWall = 2"));
                // The reload applies the edited multiplier, changing it from 1.25 to 2.
                Plugin.Instance.Config.Reload();
                // an entry set, as a config manager does
                Configuration.Cost[wall.Prefab].Value = "Wood:3,Bogus:2";
                Configuration.outpostRadius.Value = 31f;

                foreach (GameObject go in new[] { wall.Clone, standing })
                {
                    // The health is the donor's health times the new multiplier of 2, on the clone
                    // and on the standing copy alike.
                    Assert.Equal(wall.DonorHealth * 2f, go.GetComponent<WearNTear>().m_health);
                    // The unknown Bogus entry is dropped, leaving only the Wood.
                    Assert.Equal("3 Wood", Kit.DescribeCost(go.GetComponent<Piece>().m_resources));
                }
                // Checking two objects must still give exactly one warning for the bad item.
                Assert.Single(World.Since(mark), l => l.Contains("[Warning") && l.Contains("'Bogus' is not an item this game knows"));
                // The new health is printed with the "0.#" format, so 2000 reads "2000" and 1250.5
                // reads "1250.5".
                Assert.Contains(World.Since(mark), l => l.Contains("OP_PalisadeWall: health " + (wall.DonorHealth * 2f).ToString("0.#")) && l.Contains("1 standing updated"));

                // at world level 2 a standing copy keeps the health the level raised it to
                Game.m_worldLevel = 2;
                GameObject raised = World.Place(wall.Prefab, 64f, 60f);
                Configuration.ladderBoost.Value = 0.8f;
                GameObject later = World.Place(wall.Prefab, 68f, 60f);
                // At world level 2 the health is donor × 2 × (1 + 2 × the level multiplier).
                Assert.Equal(wall.DonorHealth * 2f * (1f + 2f * Game.instance.m_worldLevelPieceHPMultiplier), raised.GetComponent<WearNTear>().m_health);
                // Changing another setting after the raised copy was placed must not reset it to
                // the unraised health.
                Assert.Equal(later.GetComponent<WearNTear>().m_health, raised.GetComponent<WearNTear>().m_health);
                World.Remove(raised);
                World.Remove(later);
            }
            finally
            {
                Game.m_worldLevel = 0;
                Configuration.ladderBoost.Value = 1f;
                Configuration.HealthMultiplier[wall.Prefab].Value = wall.HealthMultiplier;
                Configuration.Cost[wall.Prefab].Value = wall.DefaultCost;
                Configuration.outpostRadius.Value = 30f;
                World.Remove(standing);
            }
        }

        [Fact]
        public void TheFirstStartWritesEverySettingWithItsDefault()
        {
            World.Up();
            string file = File.ReadAllText(ConfigFile);
            foreach (PieceDef def in Kit.Defs)
                Assert.Contains(def.Prefab + " = " + def.DefaultCost, file);
            Assert.Contains("Health = 20000", file);
            Assert.Contains("DefaultColour = 6E1F1C", file);
            // Carriage returns are removed so the comparison holds with either line ending.
            Assert.Contains("## Health of the Palisade Gate as a multiple of its vanilla donor's (wood_gate).\n# Setting type: Single\n# Default value: 3.125\nOP_PalisadeGate = 3.125", file.Replace("\r", ""));
        }

        [Fact]
        public void ParseCostReadsNameAmountItemsAndReportsEachBadOne()
        {
            var problems = new List<string>();
            Assert.Empty(Kit.ParseCost("  ", problems));
            // Items are trimmed and blank items skipped. The name is everything before the last
            // colon, so "A:B:3" gives ("A:B", 3), and "+3" reads as 3.
            Assert.Equal(new[] { ("Wood", 5), ("A:B", 3), ("Resin", 3) }, Kit.ParseCost(" Wood:5, ,A:B:3,Resin:+3,", problems).Select(i => (i.Key, i.Value)));
            Assert.Empty(problems);

            // Reading left to right: ":3" has no name, "Wood" has no colon, "x" and 99999999999
            // are not a usable int, and 0 and -2 are below 1. Wood:1 is the first Wood and is
            // kept, so Wood:2 is a duplicate. Stone is capped at 999, Tin and Flint fill the
            // fourth slot, and Copper is the fifth item, so it is dropped.
            var items = Kit.ParseCost(":3,Wood,Wood:x,Iron:99999999999,Resin:0,Coal:-2,Wood:1,Wood:2,Stone:5000,Tin:1,Flint:1,Copper:1", problems);
            Assert.Equal(new[] { ("Wood", 1), ("Stone", 999), ("Tin", 1), ("Flint", 1) }, items.Select(i => (i.Key, i.Value)));
            Assert.Equal(new[]
            {
                "':3' is not written Name:amount", "'Wood' is not written Name:amount", "'Wood:x' is not written Name:amount",
                "'Iron:99999999999' is not written Name:amount", "'Resin:0' has an amount below 1", "'Coal:-2' has an amount below 1",
                "'Wood' is listed twice (the first one counts)", "'Stone:5000' is over 999 (charged as 999)", "'Copper:1' is past the 4 items the build panel can show",
            }, problems);
        }

        [Fact]
        public void ACostWithNoUsableItemChargesTheDefaultAndTheStandardCanBeWithheld()
        {
            World.Up();
            PieceDef rack = World.Def("OP_WeaponRack");
            PieceDef standard = World.Def("OP_Standard");
            int mark = World.Mark;
            try
            {
                Configuration.Cost[rack.Prefab].Value = "Nothing:1,broken";
                Configuration.playersMayBuildStandard.Value = false;
                // Neither entry is usable, so the rack charges its default cost in full.
                Assert.Equal("8 Wood, 2 RoundLog, 2 LeatherScraps, 4 IronNails", Kit.DescribeCost(rack.Clone.GetComponent<Piece>().m_resources));
                Assert.Contains(World.Since(mark), l => l.Contains("Weapon Rack cost 'Nothing:1,broken' has no usable entry - charging the default instead"));
                // Withholding the standard disables the Piece on its clone.
                Assert.False(standard.Clone.GetComponent<Piece>().m_enabled);
            }
            finally
            {
                Configuration.Cost[rack.Prefab].Value = rack.DefaultCost;
                Configuration.playersMayBuildStandard.Value = true;
            }
            // Checked after the restore, so it confirms that the standard becomes buildable again.
            Assert.True(standard.Clone.GetComponent<Piece>().m_enabled);
        }
    }
}
