using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace GuildyMcWarface
{
    /// <summary>The cloth pieces take the Guilds mod's colours when the player is in one, and the
    /// player's own banner colours when they are not.<br/>
    /// Guilds is only ever reached through reflection, and every route into it fails closed: with
    /// it absent, incompatible or simply not in a guild, <see cref="TryOwn"/> answers false
    /// and the piece takes the player's own <see cref="ClothDesign"/> exactly as it would with
    /// Guilds not there at all.</summary>
    public static class GuildColours
    {
        /// <summary>The Guilds plugin's GUID.</summary>
        public const string GuildsGuid = "org.bepinex.plugins.guilds";

        /// <summary>False only when the guild colours setting is turned off.</summary>
        public static bool Enabled => Configuration.guildColours == null || Configuration.guildColours.Value;

        /// <summary>Whether Guilds is loaded.</summary>
        public static bool Installed => Chainloader.PluginInfos.ContainsKey(GuildsGuid);

        /// <summary>
        /// Set only once Guilds is found. Before that, every call looks again, so a Guilds that
        /// loads later is still picked up.
        /// </summary>
        private static bool _resolved;
        private static MethodInfo _getOwnGuild;
        private static FieldInfo _guildName, _guildGeneral, _generalId, _generalColor;

        /// <summary>The player's own guild and its general's colour, as hex RRGGBB (no alpha).<br/>
        /// The colour is re-encoded through TryParse, so "#6e1f1c" and "6E1F1C" give the same
        /// hex; a short form such as "FFF" gives none.</summary>
        public static bool TryOwn(out int id, out string name, out string hex)
        {
            id = 0;
            name = null;
            // hex stays empty when the general has no colour that parses. The answer can still be
            // true.
            hex = "";
            try
            {
                if (!Resolve())
                {
                    return false;
                }

                object guild = _getOwnGuild.Invoke(null, null);
                if (guild == null)
                {
                    return false;
                }

                // name is null when Guilds has no Name field.
                name = _guildName?.GetValue(guild) as string;
                object general = _guildGeneral.GetValue(guild);
                if (general == null)
                {
                    return false;
                }

                // Unboxing throws if id is not an int. The catch below turns that into false.
                id = (int)_generalId.GetValue(general);
                if (ClothTint.TryParse(_generalColor?.GetValue(general) as string, out Color32 c))
                {
                    // Always six uppercase hex digits, alpha dropped, whatever form Guilds stored.
                    hex = $"{c.r:X2}{c.g:X2}{c.b:X2}";
                }

                // An id of 0 counts as not being in a guild.
                return id != 0;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: could not read the player's guild from Guilds " +
                    "(non-fatal, the default cloth colour is used): " + e.Message);
                return false;
            }
        }

        private static bool Resolve()
        {
            if (_resolved)
            {
                return _getOwnGuild != null;
            }

            // Not marked resolved here, so an absent or not yet started Guilds is checked again on
            // the next call.
            if (!Chainloader.PluginInfos.TryGetValue(GuildsGuid, out PluginInfo info) || info.Instance == null)
            {
                return false;
            }

            _resolved = true;
            Assembly a = info.Instance.GetType().Assembly;
            Type api = a.GetType("Guilds.API");
            Type guild = a.GetType("Guilds.Guild");
            Type general = a.GetType("Guilds.GuildGeneral");
            _getOwnGuild = api?.GetMethod("GetOwnGuild", BindingFlags.Static | BindingFlags.Public,
                null, Type.EmptyTypes, null);
            _guildName = guild?.GetField("Name");
            _guildGeneral = guild?.GetField("General");
            _generalId = general?.GetField("id");
            _generalColor = general?.GetField("color");
            // Name and color are optional. Only these three are needed to read a guild at all.
            if (_getOwnGuild == null || _guildGeneral == null || _generalId == null)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: Guilds is installed but its API is not the one this mod " +
                    "knows (Guilds.API.GetOwnGuild, Guild.General.id): cloth takes the default colour.");
                // Clearing it makes every later call answer false through the _resolved check,
                // without searching again.
                _getOwnGuild = null;
                return false;
            }

            if (_generalColor == null)
            {
                Plugin.Log.LogWarning("GuildyMcWarface: this Guilds has no GuildGeneral.color: the builder's " +
                    "guild is saved on a piece, but cloth takes the default colour.");
            }

            Plugin.Log.LogInfo($"GuildyMcWarface: Guilds {info.Metadata.Version} found: cloth takes the builder's guild colour.");
            return true;
        }
    }
}
