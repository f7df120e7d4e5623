/*
 * Holds the kit's English words and answers a token by asking the game's Localization first, then
 * this table, and last returning the bare key itself. Callers pass keys without the '$'; L adds it
 * only when it asks the game. L fills in no parameters itself, so the English fallback for
 * gmw_outpost_held comes back with its "$1" exactly as written.
 */
using System.Collections.Generic;

namespace GuildyMcWarface
{
    /// The kit's words, keyed by token without the leading '$'.
    public static class GmwText
    {
        /// <summary>
        /// Built once, when the class is first used. A collection initialiser calls Add, so a
        /// duplicated key here would throw when the type initialises, and every later use of
        /// GmwText would then fail too. The entries only serve as the fallback wherever the game's
        /// own tables have no word for a token.
        /// </summary>
        public static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "gmw_hammer_tab", "War Camp" },

            { "gmw_standard_name", "Outpost Standard" },
            { "gmw_standard_desc", "Raises an outpost: cloth nearby wears its colours, and its holder rules what is painted here." },
            { "gmw_wall_name", "Palisade Wall" },
            { "gmw_wall_desc", "A wall of sharpened logs, lashed with leather." },
            { "gmw_gate_name", "Palisade Gate" },
            { "gmw_gate_desc", "Two heavy leaves that swing open either way." },
            { "gmw_platform_name", "Watch Platform" },
            { "gmw_platform_desc", "A raised deck with a ladder that lifts you to the top." },
            { "gmw_barricade_name", "Spike Barricade" },
            { "gmw_barricade_desc", "Sharpened stakes that keep raiders at a distance." },
            { "gmw_wartent_name", "War Tent" },
            { "gmw_wartent_desc", "A canvas tent in your colours. Keeps the rain off." },
            { "gmw_commandtent_name", "Command Tent" },
            { "gmw_commandtent_desc", "A large canvas tent for the camp's leaders." },
            { "gmw_bedroll_name", "Bedroll" },
            { "gmw_bedroll_desc", "A hide bedroll to sleep on and rise from." },
            { "gmw_cache_name", "Supply Cache" },
            { "gmw_cache_desc", "A covered chest for the camp's supplies." },
            { "gmw_rack_name", "Weapon Rack" },
            { "gmw_rack_desc", "A rack of spears and shields by the gate." },
            { "gmw_brazier_name", "Signal Brazier" },
            { "gmw_brazier_desc", "A tall fire seen from far away." },
            { "gmw_pennants_name", "Pennant Line" },
            { "gmw_pennants_desc", "A line of small flags in your colours." },

            { "gmw_pattern_solid", "Solid" },
            { "gmw_pattern_stripes", "Stripes" },
            { "gmw_pattern_bands", "Bands" },
            { "gmw_pattern_chevron", "Chevron" },
            { "gmw_pattern_quartered", "Quartered" },
            { "gmw_pattern_border", "Border" },
            { "gmw_pattern_cross", "Cross" },
            { "gmw_pattern_saltire", "Saltire" },
            { "gmw_pattern_diagonal", "Diagonal" },
            { "gmw_pattern_checker", "Checker" },

            { "gmw_emblem_raven", "Raven" },
            { "gmw_emblem_none", "None" },
            { "gmw_emblem_wolf", "Wolf" },
            { "gmw_emblem_serpent", "Serpent" },
            { "gmw_emblem_sunwheel", "Sun wheel" },
            { "gmw_emblem_valknut", "Valknut" },
            { "gmw_emblem_hammer", "Hammer" },

            { "gmw_outpost_held", "Held by $1" },
            { "gmw_outpost_shield_taken", "Shielded: just taken" },
            { "gmw_outpost_shield_away", "Shielded: the holder is away" },
            { "gmw_outpost_shield_generic", "Shielded" },

            { "gmw_paint_title", "Paint cloth" },
            { "gmw_paint_hover", "Paint" },
            { "gmw_paint_hint", "Pick a pattern, colours and an emblem; the piece shows your choice." },
            { "gmw_paint_where", "The design is kept on this piece and becomes your own design." },
            { "gmw_paint_outpost", "This piece stands in an outpost: the standard's colours may cover it." },
            { "gmw_paint_sec_pattern", "Pattern" },
            { "gmw_paint_sec_main", "Main colour" },
            { "gmw_paint_sec_second", "Second colour" },
            { "gmw_paint_sec_emblem", "Emblem" },
            { "gmw_paint_sec_emblem_colour", "Emblem colour" },
            { "gmw_paint_sec_emblem_size", "Emblem size" },
            { "gmw_paint_size_small", "Small" },
            { "gmw_paint_size_medium", "Medium" },
            { "gmw_paint_size_large", "Large" },
            { "gmw_paint_hex_tip", "Six hex digits, e.g. 6E1F1C" },
            { "gmw_paint_apply", "Apply" },
            { "gmw_paint_apply_tip", "Paint the piece with this design" },
            { "gmw_paint_reset", "Reset" },
            { "gmw_paint_reset_tip", "Take the painted design off" },
            { "gmw_paint_cancel", "Cancel" },
            { "gmw_paint_cancel_tip", "Close without changes" },
            { "gmw_paint_footer", "Esc closes the painter" },
            { "gmw_paint_no_keeper_guild", "You may not paint this piece any more." },
            { "gmw_paint_msg_not_allowed", "Only its builder or an admin may paint this." },
            { "gmw_paint_msg_not_holder", "Only the outpost's holder may paint here." },
            { "gmw_paint_msg_off", "The cloth painter is switched off on this server." },
            { "gmw_paint_msg_guild", "Your guild's colours are on your cloth." },
            { "gmw_paint_msg_painted", "Cloth painted." },
            { "gmw_paint_msg_reset", "Painted design taken off." },
            { "gmw_paint_msg_not_taken", "The paint was not taken. Try again." },
        };

        /// <summary>The word for the player's language through the game's Localization, or the
        /// English word where the game has none.</summary>
        public static string L(string key)
        {
            // When Localization.instance is null the game is not asked at all, word stays null,
            // and the English table answers.
            Localization loc = Localization.instance;
            // The game is asked for "$" + key, for example "$gmw_wall_name" for
            // L("gmw_wall_name"), because the keys in this table carry no leading '$'.
            string word = loc != null ? loc.Localize("$" + key) : null;
            // A null answer, or the key wrapped in square brackets, counts as a miss. For example,
            // "[gmw_wall_name]" gives way to "Palisade Wall" from the table. A key found nowhere,
            // such as "gmw_foo", comes back as "gmw_foo" itself.
            if (word == null || word == "[" + key + "]")
                return English.TryGetValue(key, out string english) ? english : key;
            // Any other answer is taken as the game's translation and wins over the English table.
            return word;
        }
    }
}
