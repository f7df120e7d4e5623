/*
 * Checks start-up. On a normal boot every piece's clone is registered under its name and its
 * stable hash, sits in the hammer's table and wakes with the right prefab hash. When the art
 * bundle is missing, the error is logged once and no piece registers, but the plugin still loads.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GuildyMcWarface.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheTwelvePiecesRegisterAndWake()
        {
            World.Up();
            Assert.Contains(World.Log, l => l.Contains("GuildyMcWarface v0.2.0 loaded successfully"));
            Assert.Contains(World.Log, l => l.Contains("12 of 12 pieces registered in ZNetScene."));
            PieceTable table = Kit.HammerTable();
            foreach (PieceDef def in Kit.Defs)
            {
                Assert.Same(def.Clone, ZNetScene.instance.GetPrefab(def.Prefab));
                // Both ZNetScene lookups must return the same clone object, not merely an equal
                // one.
                Assert.Same(def.Clone, ZNetScene.instance.GetPrefab(def.Prefab.GetStableHashCode()));
                Assert.Contains(def.Clone, table.m_pieces);
                // Each copy is made high above the ground, and its ZNetView must be valid with a
                // ZDO that names this prefab's hash.
                GameObject copy = Object.Instantiate(def.Clone, new Vector3(0f, 100f, 0f), Quaternion.identity);
                ZNetView view = copy.GetComponent<ZNetView>();
                Assert.True(view.IsValid(), def.Prefab);
                Assert.Equal(def.Hash, view.GetZDO().GetPrefab());
                World.Remove(copy);
            }
        }

        [Fact]
        public void WithoutTheArtBundleTheErrorIsLoggedOnceAndNothingRegisters()
        {
            string dir = World.NewFolder();
            // The example's files are copied into a fresh folder without the bundle, and the
            // example runs from there with the self-test off for one second.
            foreach (string file in Directory.GetFiles(System.AppContext.BaseDirectory))
                if (Path.GetFileName(file) != Kit.BundleFile)
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            string log = World.RunExample(dir, "0", "--seconds", "1");
            Assert.Equal(1, log.Split('\n').Count(l => l.Contains("the art bundle 'guildymcwarface_kit' is not beside the DLL")));
            Assert.DoesNotContain("pieces registered in ZNetScene", log);
            Assert.Contains("loaded successfully", log);
        }
    }
}
