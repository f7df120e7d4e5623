// Stand-in for the game Valheim: Localization, the words for the game's $tokens.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// The language argument is ignored here: every call refills the same short fixed English table.
/// The game instead loads the chosen language's full word list. Both drop words that were added
/// with AddWord.
/// </summary>
public class Localization
{
    // The game's own words (English) for the tokens the stand-in's content uses.
    private static readonly Dictionary<string, string> GameWords = new Dictionary<string, string>
    {
        { "KEY_Use", "E" },
        { "KEY_AltPlace", "Left Shift" },
        { "KEY_AltKeys", "LB" },
        { "piece_workbench", "Workbench" },
        { "piece_stakewall", "Stake wall" },
        { "piece_woodfloor", "Wood floor" },
        { "piece_woodroof", "Wood roof" },
        { "piece_woodgate", "Wood gate" },
        { "piece_bed", "Bed" },
        { "piece_chest", "Chest" },
        { "piece_sign", "Sign" },
        { "piece_brazierfloor01", "Standing brazier" },
        { "piece_banner01", "Banner" },
        { "piece_container_open", "Open" },
        { "piece_door_open", "Open" },
        { "piece_door_close", "Close" },
        { "piece_bed_unclaimed", "Unclaimed" },
        { "piece_bed_setspawn", "Set spawn" },
        { "msg_spawnpointset", "Spawn point set" },
    };

    public static Localization instance { get; private set; }

    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public static void Initialize()
    {
        instance = new Localization();
        instance.SetupLanguage("English");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLanguage(string language)
    {
        m_words.Clear();
        foreach (KeyValuePair<string, string> word in GameWords)
        {
            m_words[word.Key] = word.Value;
        }
    }

    public void AddWord(string key, string value)
    {
        m_words[key] = value;
    }

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        StringBuilder result = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            int end = i + 1;
            if (text[i] == '$' && end < text.Length && (char.IsLetter(text[end]) || text[end] == '_'))
            {
                while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                {
                    end++;
                }
                string token = text.Substring(i + 1, end - i - 1);
                result.Append(m_words.TryGetValue(token, out string word) ? word : "[" + token + "]");
                i = end;
                continue;
            }
            result.Append(text[i]);
            i++;
        }
        return result.ToString();
    }

    public string Localize(string text, params string[] words)
    {
        string result = Localize(text);
        for (int n = words.Length; n >= 1; n--)
        {
            result = result.Replace("$" + n, words[n - 1]);
        }
        return result;
    }
}
