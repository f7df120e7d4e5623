/*
 * Entry point for the BepInEx plugin. Awake sets the static Instance and Log first, then sets up
 * configuration and localization, applies each patch class and finally initialises the painter.
 * Each settings change afterwards reaches Kit.ApplySettings through the Changed event.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace GuildyMcWarface
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(GuildColours.GuildsGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "weldevex.guildymcwarface";
        public const string PluginName = "GuildyMcWarface";
        public const string PluginVersion = "0.2.0";

        public static Plugin Instance;
        public static ManualLogSource Log;
        private readonly Harmony _harmony = new Harmony(PluginGUID);

        /// <summary>Each patch class is applied on its own, so one that fails
        /// leaves the others working.</summary>
        private static readonly Type[] PatchTypes = { typeof(KitRegistrationPatch), typeof(ClothTintPatches), typeof(GmwLocalizationPatches), typeof(HammerTabPatches), typeof(OutpostColoursPatches), typeof(PainterPatches) };

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            Configuration.Init(Config);
            // Subscribed once in Awake, so later configuration changes are passed on to
            // Kit.ApplySettings.
            Configuration.Changed += Kit.ApplySettings;
            GmwLocalization.Setup();
            ApplyPatches();
            ClothPainter.Init();
            Log.LogInfo("GuildyMcWarface v" + PluginVersion + " loaded successfully. Twelve war-camp pieces; every setting is the server's.");
        }

        private void ApplyPatches()
        {
            foreach (var type in PatchTypes)
            {
                try
                {
                    // PatchAll with a type patches only that class's Harmony attributes, so a
                    // failure here is caught and logged for that class alone.
                    _harmony.PatchAll(type);
                    Log.LogInfo($"GuildyMcWarface: patched {type.Name} successfully.");
                }
                catch (Exception e)
                {
                    Log.LogError($"GuildyMcWarface: failed to patch {type.Name} - related feature(s) will be disabled. Reason: {e}");
                }
            }
        }
    }
}
