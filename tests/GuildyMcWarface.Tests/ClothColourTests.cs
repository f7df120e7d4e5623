/*
 * Tests how cloth pieces choose their colour, and provides helpers the other test classes share.
 * UseGuilds resets the world, puts the Guilds plugin into or out of the loader's table, sets its
 * guild config, and clears the mod's cached lookups by reflection so the next call resolves Guilds
 * again. The tests then place pieces and read back the guild, tint and design saved on each
 * piece's ZDO, along with the colours its cloth renderers actually show. They cover a guild
 * member, a player with no guild, the configured default colour, and the cases where guild colours
 * must give nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

namespace GuildyMcWarface.Tests
{
    // A Guilds build whose API this mod does not know.
    [BepInPlugin(GuildColours.GuildsGuid, "Guilds", "0.1.0")]
    public class OldGuilds : BaseUnityPlugin
    {
    }

    public class ClothColourTests
    {
        /// <summary>
        /// Loaded from Guilds.dll only once. Later calls only put the cached plugin info back into
        /// PluginInfos.
        /// </summary>
        static PluginInfo _guilds;

        // Guilds loaded (or not) as the loader would have it, with the plugin's guild lookups
        // forgotten; the local player is a member when members says so.
        public static void UseGuilds(bool present, string members = "")
        {
            World.Up();
            // Removed first, so Guilds stays absent unless present is set.
            Chainloader.PluginInfos.Remove(GuildColours.GuildsGuid);
            if (present)
            {
                if (_guilds == null)
                {
                    Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "Guilds.dll"));
                    _guilds = Chainloader.PluginInfos[GuildColours.GuildsGuid];
                }
                Chainloader.PluginInfos[GuildColours.GuildsGuid] = _guilds;
                // Config.Bind on a key already bound returns the same entry, so these assignments
                // change the values Guilds itself reads. The members list comes in as given.
                _guilds.Instance.Config.Bind("Guild", "Id", 0, "").Value = 7;
                _guilds.Instance.Config.Bind("Guild", "Name", "", "").Value = "Ravens";
                _guilds.Instance.Config.Bind("Guild", "GeneralColor", "", "").Value = "#3A6EA5";
                _guilds.Instance.Config.Bind("Guild", "Members", "", "").Value = members;
            }
            // The cached guild state is cleared so the next lookup starts over. Any rename of
            // these private static fields makes GetField return null and the test fail here.
            Forget(typeof(GuildColours), "_resolved", false);
            Forget(typeof(GuildColours), "_getOwnGuild", null);
            Forget(typeof(ClothPainter), "_guildAt", -1f);
        }

        /// <summary>
        /// Writes a private static field by reflection. The field must exist under exactly this
        /// name.
        /// </summary>
        static void Forget(Type type, string field, object value) => type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        /// <summary>
        /// Takes inactive renderers too and keeps only cloth materials, matched by name prefix.
        /// Each material's colour becomes hex and duplicates are merged, so a single entry means
        /// all cloth shows one colour.
        /// </summary>
        public static string[] ClothColours(GameObject go) => go.GetComponentsInChildren<Renderer>(true)
            .Where(r => new[] { "OP_Canvas", "OP_ClothTint", "OP_Banner" }.Any(m => r.sharedMaterial.name.StartsWith(m)))
            .Select(r => ClothDesign.Hex(r.sharedMaterial.color)).Distinct().ToArray();

        public static string Design(string pattern, string main) => new ClothDesign { Pattern = pattern, Main = Colour(main) }.Seal().Text;

        /// <summary>
        /// An unparsable hex gives default(Color32) and does not throw.
        /// </summary>
        public static Color32 Colour(string hex) => ClothDesign.TryParseColour(hex, out Color32 c) ? c : default;

        [Fact]
        public void APiecePlacedByAGuildMemberKeepsTheGuildAndShowsItsColour()
        {
            // The local player is listed after another member id, with a space after the comma.
            // The expected guild 7, "Ravens" and tint come from the config UseGuilds sets.
            UseGuilds(true, "5, " + Player.m_localPlayer.GetPlayerID());
            GameObject tent = World.Place("OP_WarTent");
            try
            {
                ZDO zdo = tent.GetComponent<ZNetView>().GetZDO();
                Assert.Equal(7, zdo.GetInt("OP_guild"));
                Assert.Equal("Ravens", zdo.GetString("OP_guildName"));
                // The tint is saved without its '#'.
                Assert.Equal("3A6EA5", zdo.GetString("OP_tint"));
                Assert.Equal(new[] { "3A6EA5" }, ClothColours(tent));
                // Wood renderers keep the plain shared wood material and are never tinted.
                Assert.All(tent.GetComponentsInChildren<Renderer>(true).Where(r => r.sharedMaterial.name.StartsWith("OP_Wood")), r => Assert.Equal("OP_Wood", r.sharedMaterial.name));
            }
            finally
            {
                World.Remove(tent);
                UseGuilds(false);
            }
        }

        [Fact]
        public void APiecePlacedByAPlayerWithNoGuildWearsTheirOwnDesignAndLaterPaint()
        {
            // The list names only another player, so the local player is in no guild and their own
            // design is saved on the piece.
            UseGuilds(true, "5");
            string own = Design("stripes", "224466");
            ClothPainter.SetOwn(own);
            GameObject cache = World.Place("OP_SupplyCache");
            try
            {
                ZDO zdo = cache.GetComponent<ZNetView>().GetZDO();
                Assert.Equal(own, zdo.GetString("OP_design"));
                Assert.Equal(0, zdo.GetInt("OP_guild"));
                Assert.Equal(new[] { "224466" }, ClothColours(cache));
                // a design saved on the piece afterwards shows within about a second
                zdo.Set("OP_design", Design("solid", "A0B0C0"));
                // Just over the one-second pickup time.
                StandIn.RunSeconds(1.1f);
                Assert.Equal(new[] { "A0B0C0" }, ClothColours(cache));
            }
            finally
            {
                ClothPainter.SetOwn("");
                World.Remove(cache);
                UseGuilds(false);
            }
        }

        [Fact]
        public void WithNothingSavedTheConfiguredDefaultColourShows()
        {
            UseGuilds(false);
            GameObject pennants = World.Place("OP_PennantLine");
            try
            {
                // Nothing is saved on the piece, so the configured default shows. A changed
                // setting shows at once, with no time run in between.
                Assert.Equal("", pennants.GetComponent<ZNetView>().GetZDO().GetString("OP_design"));
                Assert.Equal(new[] { "6E1F1C" }, ClothColours(pennants));
                Configuration.defaultClothColour.Value = "335577";
                Assert.Equal(new[] { "335577" }, ClothColours(pennants));
            }
            finally
            {
                // The default is put back so later tests see the usual colour.
                Configuration.defaultClothColour.Value = "6E1F1C";
                World.Remove(pennants);
            }
        }

        [Fact]
        public void GuildColoursFailClosed()
        {
            // Guilds absent
            UseGuilds(false);
            Assert.False(GuildColours.Installed);
            Assert.False(GuildColours.TryOwn(out _, out _, out _));

            // a Guilds whose API is not the one this mod knows
            int mark = World.Mark;
            // Loads a plugin under the Guilds GUID that lacks the API. Asking twice must log the
            // mismatch only once.
            Chainloader.LoadPlugins(typeof(OldGuilds).Assembly.Location);
            Assert.IsType<OldGuilds>(Chainloader.PluginInfos[GuildColours.GuildsGuid].Instance);
            Assert.False(GuildColours.TryOwn(out _, out _, out _));
            Assert.False(GuildColours.TryOwn(out _, out _, out _));
            Assert.Single(World.Since(mark), l => l.Contains("Guilds is installed but its API is not the one this mod knows"));
            // With no usable Guilds, the local player counts as in no guild.
            Assert.False(ClothPainter.LocalInGuild());

            // the guild colours setting off: a member's piece keeps no guild
            UseGuilds(true, Player.m_localPlayer.GetPlayerID().ToString());
            // With the setting off, even a listed member's piece gets no guild and no tint. The
            // setting is restored in finally.
            Configuration.guildColours.Value = false;
            GameObject tent = World.Place("OP_CommandTent");
            try
            {
                Assert.Equal(0, tent.GetComponent<ZNetView>().GetZDO().GetInt("OP_guild"));
                Assert.Equal("", tent.GetComponent<ZNetView>().GetZDO().GetString("OP_tint"));
            }
            finally
            {
                Configuration.guildColours.Value = true;
                World.Remove(tent);
                UseGuilds(false);
            }
        }
    }
}
