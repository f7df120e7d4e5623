using HarmonyLib;

namespace GuildyMcWarface
{
    /// Puts the kit's words into the game's Localization.
    public static class GmwLocalization
    {
        public static void Setup()
        {
            Localization loc = Localization.instance;
            if (loc == null)
                return;
            foreach (var word in GmwText.English)
                loc.AddWord(word.Key, word.Value);
        }
    }

    /// A language change reloads the game's words, so the kit's go back in after it.
    [HarmonyPatch]
    public static class GmwLocalizationPatches
    {
        [HarmonyPatch(typeof(Localization), nameof(Localization.SetupLanguage))]
        [HarmonyPostfix]
        public static void Localization_SetupLanguage_Postfix()
        {
            GmwLocalization.Setup();
        }
    }
}
