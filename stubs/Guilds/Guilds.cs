// Stand-in for the Guilds mod: the plugin, whose config holds one guild, and the API that answers the local player's guild from it.
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;

namespace Guilds
{
    [BepInPlugin("org.bepinex.plugins.guilds", "Guilds", "1.0.0")]
    public class GuildsPlugin : BaseUnityPlugin
    {
        internal static GuildsPlugin Instance;

        internal ConfigEntry<int> guildId;
        internal ConfigEntry<string> guildName;
        internal ConfigEntry<string> generalColor;
        internal ConfigEntry<string> memberIds;

        private void Awake()
        {
            Instance = this;
            guildId = Config.Bind("Guild", "Id", 0, "The guild's id; 0 means no guild.");
            guildName = Config.Bind("Guild", "Name", "", "The guild's name.");
            generalColor = Config.Bind("Guild", "GeneralColor", "", "The colour of the guild's general, as #RRGGBB.");
            memberIds = Config.Bind("Guild", "Members", "", "Player ids of the guild's members, comma separated.");
        }
    }

    public class Guild
    {
        public string Name;
        public GuildGeneral General;
    }

    public class GuildGeneral
    {
        public int id;
        public string color;
    }

    public static class API
    {
        // The configured guild when the local player is one of its members, null otherwise.
        public static Guild GetOwnGuild()
        {
            GuildsPlugin plugin = GuildsPlugin.Instance;
            if (plugin == null || plugin.guildId.Value == 0 || Player.m_localPlayer == null)
            {
                return null;
            }
            long me = Player.m_localPlayer.GetPlayerID();
            bool member = plugin.memberIds.Value
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(s => long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long id) && id == me);
            if (!member)
            {
                return null;
            }
            return new Guild { Name = plugin.guildName.Value, General = new GuildGeneral { id = plugin.guildId.Value, color = plugin.generalColor.Value } };
        }
    }
}
