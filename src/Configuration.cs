/*
 * Binds every kit setting in the given BepInEx config file and keeps the entries in static fields,
 * plus two dictionaries keyed by prefab name with one health and one cost entry per piece
 * definition from Kit.Defs. Init must run before anything reads these members, since the fields
 * stay null and the dictionaries stay empty until then. Any change made through an entry, and any
 * reload of the file, raises the single Changed event, so a listener needs one subscription rather
 * than one per entry.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace GuildyMcWarface
{
    /// Every setting lives in the BepInEx config file; the server's copy is the one that counts.
    public static class Configuration
    {
        public static ConfigEntry<float> standardHealth;
        public static ConfigEntry<bool> playersMayBuildStandard;
        public static ConfigEntry<float> ladderBoost;
        public static ConfigEntry<bool> guildColours;
        public static ConfigEntry<float> outpostRadius;
        public static ConfigEntry<bool> painterEnabled;
        public static ConfigEntry<string> defaultClothColour;

        /// <summary>Keyed by prefab name; the standard's health is standardHealth instead.</summary>
        public static readonly Dictionary<string, ConfigEntry<float>> HealthMultiplier = new Dictionary<string, ConfigEntry<float>>();
        /// <summary>
        /// Unlike HealthMultiplier, this holds an entry for every definition, the standard
        /// included, so a cost lookup by any kit prefab finds its key once Init has run.
        /// </summary>
        public static readonly Dictionary<string, ConfigEntry<string>> Cost = new Dictionary<string, ConfigEntry<string>>();

        /// <summary>Fires when any setting changes or the file is reloaded.</summary>
        public static event Action Changed;

        public static void Init(ConfigFile config)
        {
            standardHealth = config.Bind("Outpost Standard", "Health", 20000f, "Health of the outpost standard.");
            playersMayBuildStandard = config.Bind("Outpost Standard", "PlayersMayBuildIt", true, "Whether players find the outpost standard in the hammer.");
            outpostRadius = config.Bind("Outpost Standard", "OutpostRadius", 30f, "Cloth within this many metres of a standard wears its design; 0 turns the rule off.");
            ladderBoost = config.Bind("Watch Platform", "LadderBoost", 1f, "Scales the watch platform ladder's jump; 0 switches it off.");
            guildColours = config.Bind("Cloth", "GuildColours", true, "Cloth takes the builder's guild colour from the Guilds mod.");
            painterEnabled = config.Bind("Cloth", "Painter", true, "Builders, outpost holders and admins may paint cloth.");
            defaultClothColour = config.Bind("Cloth", "DefaultColour", "6E1F1C", "Cloth colour (RRGGBB) where nothing else is saved.");
            foreach (PieceDef def in Kit.Defs)
            {
                // Standard definitions are skipped here, so HealthMultiplier has no key for the
                // standard's prefab: its indexer would throw KeyNotFoundException, and TryGetValue
                // returns false.
                if (!def.IsStandard)
                    HealthMultiplier[def.Prefab] = config.Bind("Health", def.Prefab, def.HealthMultiplier, "Health of the " + def.DisplayName + " as a multiple of its vanilla donor's (" + def.Donor + ").");
                Cost[def.Prefab] = config.Bind("Cost", def.Prefab, def.DefaultCost, "Cost of the " + def.DisplayName + ": Name:amount items, comma separated, at most " + Kit.MaxCostEntries + ".");
            }
            // Both handlers only forward to Changed; Init adds them on every call, so calling Init
            // twice on one file would raise Changed twice for each change.
            config.SettingChanged += (sender, args) => Changed?.Invoke();
            config.ConfigReloaded += (sender, args) => Changed?.Invoke();
        }
    }
}
