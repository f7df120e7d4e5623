/*
 * Boots one shared game per test process, as a client, and gives the tests their helpers. These
 * place and remove pieces, read the plugin log from a mark, and run the example as a separate
 * process. Parallel tests are turned off because every test uses this static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GuildyMcWarface.Tests
{
    // One game for every test in this process, started as the example starts it (a client).
    public static class World
    {
        static bool _up;
        public static string GameFolder;

        public static void Up()
        {
            // Only the first call boots the game; later calls return at once.
            if (_up)
                return;
            _up = true;
            GameFolder = NewFolder();
            Host.Boot(new[] { "--game", GameFolder });
            // One second of running lets start-up finish before any test places a piece.
            StandIn.RunSeconds(1f);
        }

        public static string NewFolder()
        {
            // A GUID in the folder name keeps each folder new, so nothing is carried over from
            // earlier runs.
            string dir = Path.Combine(Path.GetTempPath(), "gmw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static IReadOnlyList<string> Log => BepInEx.Logging.Logger.Lines;

        public static int Mark => Log.Count;

        public static List<string> Since(int mark) => Log.Skip(mark).ToList();

        public static PieceDef Def(string prefab) => Kit.Defs.First(d => d.Prefab == prefab);

        // Placed by the local player where they stand, as the game places a piece.
        public static GameObject Place(string prefab, float x = 2f, float z = 2f)
        {
            GameObject go = ValheimStandIn.Place(Def(prefab).Clone, new Vector3(x, 0f, z), Quaternion.identity);
            // A frame after placing lets the new piece wake before the caller uses it.
            StandIn.RunFrame();
            return go;
        }

        public static void Remove(GameObject go)
        {
            if (go != null)
                ZNetScene.instance.Destroy(go);
            StandIn.RunFrame();
        }

        // The example run as its own process in a fresh game folder; its whole console output.
        public static string RunExample(string exampleDir, string env, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = NewFolder(), RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            // A null exampleDir runs the example built beside this test assembly.
            start.ArgumentList.Add(Path.Combine(exampleDir ?? AppContext.BaseDirectory, "example.dll"));
            foreach (string a in args)
                start.ArgumentList.Add(a);
            start.Environment["GMW_SELFTEST"] = env;
            using Process p = Process.Start(start);
            // Reading stderr asynchronously while stdout is read in full keeps either pipe from
            // filling up and stalling the child.
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output + err.Result;
        }
    }
}
