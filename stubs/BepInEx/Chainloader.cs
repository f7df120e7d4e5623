// Stand-in for the BepInEx loader: the chainloader that loads plugin assemblies onto one kept manager object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
        private static GameObject _manager;

        // A new start: paths under the game folder, a fresh LogOutput.log, no plugins yet.
        public static void Initialize(string gameFolder)
        {
            Paths.SetPaths(gameFolder);
            Logging.Logger.Start(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"));
            PluginInfos.Clear();
            _manager = null;
            Log.LogMessage("Chainloader ready");
        }

        public static void LoadPlugins(params string[] dllPaths)
        {
            var found = new List<(Type Type, PluginInfo Info, BepInDependency[] Deps)>();
            foreach (string dll in dllPaths)
            {
                string path = Path.GetFullPath(dll);
                string name = AssemblyName.GetAssemblyName(path).Name;
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(path);
                foreach (Type type in assembly.GetTypes())
                {
                    var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                    if (metadata == null || type.IsAbstract || !type.IsSubclassOf(typeof(BaseUnityPlugin)))
                    {
                        continue;
                    }
                    var deps = (BepInDependency[])Attribute.GetCustomAttributes(type, typeof(BepInDependency));
                    found.Add((type, new PluginInfo { Metadata = metadata, Location = path }, deps));
                }
            }

            // Dependencies that are present load first.
            var ordered = new List<(Type Type, PluginInfo Info, BepInDependency[] Deps)>();
            var seen = new HashSet<PluginInfo>();
            void Visit((Type Type, PluginInfo Info, BepInDependency[] Deps) p)
            {
                if (!seen.Add(p.Info))
                {
                    return;
                }
                foreach (BepInDependency d in p.Deps)
                {
                    foreach (var q in found.Where(q => q.Info.Metadata.GUID == d.DependencyGUID))
                    {
                        Visit(q);
                    }
                }
                ordered.Add(p);
            }
            foreach (var p in found)
            {
                Visit(p);
            }

            if (_manager == null)
            {
                _manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(_manager);
            }
            foreach (var p in ordered)
            {
                BepInPlugin m = p.Info.Metadata;
                if (PluginInfos.ContainsKey(m.GUID))
                {
                    Log.LogWarning($"Skipping [{m.Name} {m.Version}]: a plugin with GUID {m.GUID} is already loaded");
                    continue;
                }
                BepInDependency missing = p.Deps.FirstOrDefault(d => d.Flags == BepInDependency.DependencyFlags.HardDependency && !PluginInfos.ContainsKey(d.DependencyGUID));
                if (missing != null)
                {
                    Log.LogError($"Could not load [{m.Name} {m.Version}]: it needs {missing.DependencyGUID}, which is not loaded");
                    continue;
                }
                Log.LogInfo($"Loading [{m.Name} {m.Version}]");
                // The plugin is recorded before AddComponent so that its constructor can find its
                // PluginInfo. It stays recorded even when AddComponent throws, whereas BepInEx
                // removes a plugin that fails to load from PluginInfos.
                PluginInfos[m.GUID] = p.Info;
                try
                {
                    _manager.AddComponent(p.Type);
                }
                catch (Exception e)
                {
                    Log.LogError($"Error loading [{m.Name} {m.Version}]: {e}");
                }
            }
        }
    }
}
