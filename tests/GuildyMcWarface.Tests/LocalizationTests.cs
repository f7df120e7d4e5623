/*
 * Tests the kit's English words. The game's SetupLanguage clears every added word, so the first
 * test reloads the language and checks that the kit's words, parameter substitution and the hover
 * text all come back. The second test collects every token the kit uses, from its piece
 * definitions and pattern and emblem ids plus string literals scanned in the source files, and
 * requires an English word for each.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace GuildyMcWarface.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void TheKitsWordsComeBackAfterTheGameReloadsItsLanguage()
        {
            World.Up();
            // This reload clears every word added earlier, so the assertions below pass only if
            // the kit adds its words again.
            Localization.instance.SetupLanguage("English");
            Assert.Equal("War Tent", Localization.instance.Localize("$gmw_wartent_name"));
            // "$1" in the word is replaced by the first parameter.
            Assert.Equal("Held by Mira", Localization.instance.Localize("$gmw_outpost_held", "Mira"));
            Assert.Equal("Paint cloth", GmwText.L("gmw_paint_title"));
            GameObject tent = World.Place("OP_WarTent");
            try
            {
                ValheimStandIn.Hover(tent);
                Assert.StartsWith("War Tent", ValheimStandIn.HoverText());
            }
            finally
            {
                World.Remove(tent);
            }
        }

        [Fact]
        public void EveryTokenTheCodeUsesHasAnEnglishWord()
        {
            // Each piece key gives a _name and a _desc token, and each pattern and emblem id gives
            // one token.
            var tokens = Kit.Defs.SelectMany(d => new[] { "gmw_" + d.Key + "_name", "gmw_" + d.Key + "_desc" })
                .Concat(ClothPatterns.Ids.Select(id => "gmw_pattern_" + id))
                .Concat(ClothEmblems.Ids.Select(id => "gmw_emblem_" + id))
                .ToList();
            string src = AppContext.BaseDirectory;
            // Walks up from the build output until src/Kit.cs is found, so this test runs only
            // inside a source tree laid out that way.
            while (!File.Exists(Path.Combine(src, "src", "Kit.cs")))
                src = Path.GetDirectoryName(src);
            foreach (string file in Directory.GetFiles(Path.Combine(src, "src"), "*.cs"))
                tokens.AddRange(Regex.Matches(File.ReadAllText(file), @"gmw_(paint|outpost|hammer)_[a-z_]*[a-z]").Select(m => m.Value));
            // Guards against a scan that found nothing, which would let the last assertion pass
            // trivially.
            Assert.Contains("gmw_paint_hover", tokens);
            Assert.All(tokens, t => Assert.True(GmwText.English.ContainsKey(t), t));
        }
    }
}
