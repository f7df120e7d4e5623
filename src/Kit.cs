/*
 * Builds a kit of custom build pieces at runtime and keeps their health and cost in line with the
 * server's settings. Each piece starts as a copy of a vanilla prefab, loses its visual children
 * and root colliders, gets a model from an asset bundle parented under it, and is then registered
 * in ZNetScene and the Hammer's piece table. TryRegister drives the whole path: it waits for
 * ZNetScene and ObjectDB, opens the bundle once, runs EnsureClone, RegisterInZNetScene,
 * ApplySettings and AddToHammer in that order. ApplySettings turns the config cost text into
 * requirements through ParseCost and BuildCost, then writes health and cost to each clone and to
 * every placed copy. The PieceDef entries carry state between these steps (Clone, Hash,
 * DonorHealth, DonorCost), so EnsureClone must run before ApplySettings can work on a piece.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace GuildyMcWarface
{
    // The whole building kit: twelve pieces, each a clone of a vanilla
    // piece with the look taken off and an original from the art bundle
    // attached under it.
    //
    // Each piece is built donor first, original parented inside. The clones
    // live under an inactive holder object that survives scene loads.
    // Vanilla pieces are reached only through ZNetScene.GetPrefab, after
    // ZNetScene and ObjectDB are up.
    public static class Kit
    {
        // The art bundle, shipped beside the DLL: the twelve pieces as
        // prefabs plus an icon sprite per piece.
        public const string BundleFile = "guildymcwarface_kit";
        /// <summary>
        /// EnsureClone renames the instantiated bundle prefab to this, so each clone's art sits in
        /// a direct child with this name.
        /// </summary>
        public const string ArtChild = "OP";        // the art sits here, under the donor
        /// <summary>
        /// Name given to the container object that the Holder property creates.
        /// </summary>
        public const string HolderName = "GuildyMcWarface_PrefabContainer";

        /// <summary>
        /// These key strings are declared here for shared use; nothing in this class reads or
        /// writes them.
        /// </summary>
        public const string TintKey = "OP_tint";
        public const string DesignKey = "OP_design";

        public const string GuildIdKey = "OP_guild";
        public const string GuildNameKey = "OP_guildName";
        public const string OutpostKey = "OP_outpost";
        public const string HolderPlayerKey = "OP_holderPlayer";
        public const string HolderNameKey = "OP_holderName";

        public const string ShieldKey = "OP_shield";
        public const string ShieldWhyKey = "OP_shieldWhy";

        // Costs are plain text a server admin can type in the config:
        // items as `Name:amount` separated by commas, e.g.
        //   Wood:6,RoundLog:2,LeatherScraps:1
        public static readonly PieceDef[] Defs = new PieceDef[]
        {
            new PieceDef
            {
                // The only def with IsStandard set: ApplySettings takes its health from the
                // standardHealth setting instead of donor health times a multiplier, and ties its
                // m_enabled to playersMayBuildStandard.
                Prefab = "OP_Standard", Key = "standard", DisplayName = "Outpost Standard",
                Donor = "stake_wall", IsStandard = true, Tinted = true,
                DefaultCost = "RoundLog:20,Iron:10,LeatherScraps:10,TrophyDraugrElite:1",
                Usage = Piece.UsageTagFlags.Defense | Piece.UsageTagFlags.Decoration,
                Wire = WireStandard,
                Place = p => { p.m_clipGround = true; p.m_noInWater = true; },
            },
            new PieceDef
            {
                Prefab = "OP_PalisadeWall", Key = "wall", DisplayName = "Palisade Wall",
                Donor = "stake_wall", HealthMultiplier = 1.25f,
                DefaultCost = "Wood:6,RoundLog:2,LeatherScraps:1",
                Usage = Piece.UsageTagFlags.Defense | Piece.UsageTagFlags.Wall,
                Place = p => p.m_clipGround = true,
            },
            new PieceDef
            {
                Prefab = "OP_PalisadeGate", Key = "gate", DisplayName = "Palisade Gate",
                Donor = "wood_gate", HealthMultiplier = 3.125f,
                DefaultCost = "Wood:16,RoundLog:6,IronNails:8,LeatherScraps:2",
                Usage = Piece.UsageTagFlags.Defense | Piece.UsageTagFlags.Door,
                Wire = WireGate,
                Place = p => p.m_clipGround = true,
            },
            new PieceDef
            {
                Prefab = "OP_WatchPlatform", Key = "platform", DisplayName = "Watch Platform",
                Donor = "wood_floor", HealthMultiplier = 2.5f,
                DefaultCost = "Wood:12,RoundLog:8,LeatherScraps:4,Resin:2",
                Usage = Piece.UsageTagFlags.Defense | Piece.UsageTagFlags.Structure,
                Wire = WirePlatform,
                Place = p => p.m_clipGround = true,
            },
            new PieceDef
            {
                Prefab = "OP_SpikeBarricade", Key = "barricade", DisplayName = "Spike Barricade",
                Donor = "stake_wall", HealthMultiplier = 0.625f,
                DefaultCost = "Wood:6,RoundLog:3,LeatherScraps:2",
                Usage = Piece.UsageTagFlags.Defense,
                Place = p => p.m_clipGround = true,
            },
            new PieceDef
            {
                Prefab = "OP_WarTent", Key = "wartent", DisplayName = "War Tent",
                Donor = "wood_roof", HealthMultiplier = 1.875f, Tinted = true, Roof = true,
                DefaultCost = "Wood:10,RoundLog:4,DeerHide:10,Resin:4",
                Usage = Piece.UsageTagFlags.Structure | Piece.UsageTagFlags.Roof,
                FallbackCategory = Piece.PieceCategory.BuildingWorkbench,
                Place = p => { p.m_clipGround = true; p.m_noInWater = true; },
            },
            new PieceDef
            {
                Prefab = "OP_CommandTent", Key = "commandtent", DisplayName = "Command Tent",
                Donor = "wood_roof", HealthMultiplier = 3.125f, Tinted = true, Roof = true,
                DefaultCost = "Wood:16,RoundLog:8,DeerHide:20,IronNails:10",
                Usage = Piece.UsageTagFlags.Structure | Piece.UsageTagFlags.Roof,
                FallbackCategory = Piece.PieceCategory.BuildingWorkbench,
                Place = p => { p.m_clipGround = true; p.m_noInWater = true; },
            },
            new PieceDef
            {
                Prefab = "OP_Bedroll", Key = "bedroll", DisplayName = "Bedroll",
                Donor = "bed", Tinted = true,
                KeepComfort = true,
                DefaultCost = "DeerHide:4,LeatherScraps:4,Wood:2",
                Usage = Piece.UsageTagFlags.Furniture,
                FallbackCategory = Piece.PieceCategory.Furniture,
                KeepChildren = new[] { "spawnpoint", "PlayerBase" },
                Wire = WireBedroll,
            },
            new PieceDef
            {
                Prefab = "OP_SupplyCache", Key = "cache", DisplayName = "Supply Cache",
                Donor = "piece_chest", Tinted = true,
                DefaultCost = "Wood:12,RoundLog:4,IronNails:8,DeerHide:2",
                Usage = Piece.UsageTagFlags.Furniture | Piece.UsageTagFlags.Storage,
                FallbackCategory = Piece.PieceCategory.Furniture,
                Wire = WireCache,
            },
            new PieceDef
            {
                Prefab = "OP_WeaponRack", Key = "rack", DisplayName = "Weapon Rack",
                Donor = "sign_notext", HealthMultiplier = 2.5f,
                DefaultCost = "Wood:8,RoundLog:2,LeatherScraps:2,IronNails:4",
                Usage = Piece.UsageTagFlags.Decoration,
                FallbackCategory = Piece.PieceCategory.Furniture,
                Place = p => p.m_noInWater = true,
            },
            new PieceDef
            {
                Prefab = "OP_SignalBrazier", Key = "brazier", DisplayName = "Signal Brazier",
                Donor = "piece_brazierfloor01", HealthMultiplier = 2.5f, KeepComfort = true,
                DefaultCost = "RoundLog:3,IronNails:10,Resin:4,Wood:2",
                Usage = Piece.UsageTagFlags.Fire,
                FallbackCategory = Piece.PieceCategory.Furniture,
                KeepChildren = new[] { "_enabled", "_enabled_high", "_enabled_low", "PlayerBase" },
                Wire = WireBrazier,
            },
            new PieceDef
            {
                Prefab = "OP_PennantLine", Key = "pennants", DisplayName = "Pennant Line",
                Donor = "piece_banner01", Tinted = true,
                DefaultCost = "LeatherScraps:4,Resin:1",
                Usage = Piece.UsageTagFlags.Decoration,
                FallbackCategory = Piece.PieceCategory.Furniture,
            },
        };

        /// <summary>
        /// EnsureClone looks this prefab up and makes its CraftingStation the crafting station of
        /// every piece.
        /// </summary>
        public const string WorkbenchPrefab = "piece_workbench";
        public const string LadderDonor = "wood_stepladder";

        // Piece / ZNetView may be Unity fake-null.
        public static bool IsAlive(UnityEngine.Object o)
        {
            // Both checks are needed: ReferenceEquals catches a true null, while Unity's
            // overloaded != also reports a destroyed object as null.
            return !ReferenceEquals(o, null) && o != null;
        }

        /// <summary>
        /// Created on first use by Holder, and created again if it has been destroyed.
        /// </summary>
        static GameObject _holder;
        /// <summary>
        /// Stays null until LoadBundle succeeds, and then stays open for the rest of the session.
        /// </summary>
        static AssetBundle _bundle;
        /// <summary>
        /// Once set, LoadBundle fails at once without touching the file again, so a missing or
        /// broken bundle is reported a single time.
        /// </summary>
        static bool _bundleFailed;
        /// <summary>
        /// The ZNetScene instance the registration verdict was last logged for. A different
        /// instance triggers the log and SelfTest.OnRegistered once more.
        /// </summary>
        static ZNetScene _saidFor;
        // the once-per-change log for the costs, keyed by prefab
        static readonly Dictionary<string, string> CostSaid = new Dictionary<string, string>();

        // the build panel shows at most this many cost items
        public const int MaxCostEntries = 4;
        /// <summary>
        /// Caps a single cost amount: for example, "Iron:1500" is charged as 999.
        /// </summary>
        const int MaxCostAmount = 999;

        // Treat a missing graphics device as a headless server.
        public static bool Headless
        {
            // Reads true when Unity runs with the Null graphics device type.
            get { return SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null; }
        }

        /// <summary>
        /// Null until TryRegister has opened the bundle.
        /// </summary>
        public static AssetBundle Bundle { get { return _bundle; } }

        static GameObject Holder
        {
            // Because the holder is inactive, clones instantiated under it are inactive in the
            // hierarchy, so their scripts do not wake while they serve as templates.
            // DontDestroyOnLoad keeps them across scene changes.
            get
            {
                if (IsAlive(_holder)) return _holder;
                _holder = new GameObject(HolderName);
                _holder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_holder);
                return _holder;
            }
        }

        // Open the art bundle; false (once) if the file is absent or unreadable.
        static bool LoadBundle()
        {
            // A bundle that is already open wins over the failure flag, so a success is never
            // undone.
            if (IsAlive(_bundle)) return true;
            if (_bundleFailed) return false;
            try
            {
                // The bundle file name is resolved against the folder of the loaded plugin DLL.
                string path = Path.Combine(Path.GetDirectoryName(Plugin.Instance.Info.Location), BundleFile);
                if (!File.Exists(path))
                {
                    _bundleFailed = true;
                    Plugin.Log.LogError("GuildyMcWarface: the art bundle 'guildymcwarface_kit' is not beside the DLL (" + path + "). None of the twelve pieces can be registered. Reinstall the mod: the bundle ships in the same folder.");
                    return false;
                }
                var loading = System.Diagnostics.Stopwatch.StartNew();
                _bundle = AssetBundle.LoadFromFile(path);
                if (!IsAlive(_bundle))
                {
                    _bundleFailed = true;
                    Plugin.Log.LogError("GuildyMcWarface: the art bundle '" + path + "' did not load. None of the twelve pieces can be registered.");
                    return false;
                }
                // The size is shown in megabytes, as bytes divided by 1048576: for example,
                // 31457280 bytes shows as 30.0 MB.
                Plugin.Log.LogInfo(string.Format("GuildyMcWarface: art bundle opened in {0} ms ({1:0.0} MB, {2} assets).", loading.ElapsedMilliseconds, new FileInfo(path).Length / 1048576f, _bundle.GetAllAssetNames().Length));
                return true;
            }
            catch (Exception ex)
            {
                _bundleFailed = true;
                Plugin.Log.LogError(string.Format(CultureInfo.InvariantCulture, "GuildyMcWarface: opening the art bundle failed. None of the twelve pieces can be registered. Reason: {0}", ex));
                return false;
            }
        }

        // ObjectDB is ready once it knows vanilla Wood.
        static bool ObjectDbReady()
        {
            // An ObjectDB that exists but cannot yet resolve "Wood" counts as not ready.
            return ObjectDB.instance != null && ObjectDB.instance.GetItemPrefab("Wood") != null;
        }

        // Builds and registers every piece once ZNetScene and ObjectDB are
        // ready; safe to call again, pieces already built are reused.
        public static void TryRegister()
        {
            try
            {
                // An early return changes nothing, so a later call can try again once both
                // singletons are up.
                if (ZNetScene.instance == null || !ObjectDbReady())
                    return;
                if (!LoadBundle())
                    return;
                // Counts the pieces that both built and registered. It feeds the "x of 12" verdict
                // below.
                int ok = 0;
                foreach (PieceDef d in Defs)
                {
                    // Each piece has its own try, so one throwing def leaves the others to be
                    // built and registered.
                    try
                    {
                        if (!EnsureClone(d)) continue;
                        if (RegisterInZNetScene(d)) ok++;
                    }
                    catch (Exception e)
                    {
                        Plugin.Log.LogError(string.Format(CultureInfo.InvariantCulture, "GuildyMcWarface: building {0} failed (the other pieces carry on, this one will be missing). Reason: {1}", d.Prefab, e));
                    }
                }
                // Runs even when some pieces failed. ApplySettings and AddToHammer each skip defs
                // without a live Clone.
                ApplySettings();
                AddToHammer();
                // The verdict is logged once per ZNetScene instance, so repeated calls within one
                // scene stay quiet.
                if (_saidFor != ZNetScene.instance)
                {
                    _saidFor = ZNetScene.instance;
                    string verdict = string.Format(CultureInfo.InvariantCulture, "GuildyMcWarface: {0} of {1} pieces registered in ZNetScene.", ok, Defs.Length);
                    // Any shortfall, even one piece, is logged as an error rather than as info.
                    if (ok == Defs.Length)
                        Plugin.Log.LogInfo(verdict);
                    else
                        Plugin.Log.LogError(verdict);
                    SelfTest.OnRegistered();
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(string.Format(CultureInfo.InvariantCulture, "GuildyMcWarface: registering the kit failed (the pieces will be missing). Reason: {0}", e));
            }
        }

        // Clone the donor under the holder, strip its look, attach the
        // bundle's art and rewire the donor's components to it.
        static bool EnsureClone(PieceDef def)
        {
            // A live clone from an earlier call is reused as it is. Its donor health and cost were
            // captured then and are not read again.
            if (IsAlive(def.Clone))
                return true;
            // The check comes before anything is instantiated, so refusing here leaves nothing to
            // clean up.
            if (def.Prefab.IndexOf('(') >= 0 || def.Prefab.IndexOf(' ') >= 0)
            {
                Plugin.Log.LogError("GuildyMcWarface: prefab name '" + def.Prefab + "' contains '(' or a space - refusing to register.");
                return false;
            }
            GameObject donor = ZNetScene.instance.GetPrefab(def.Donor);
            if (!IsAlive(donor))
            {
                Plugin.Log.LogError("GuildyMcWarface: vanilla piece '" + def.Donor + "' not found - cannot build " + def.Prefab + ".");
                return false;
            }
            // The bundle prefab must have exactly the def's Prefab name. Its icon is looked up
            // under "icon_" plus that name.
            GameObject template = _bundle.LoadAsset<GameObject>(def.Prefab);
            if (!IsAlive(template))
            {
                Plugin.Log.LogError("GuildyMcWarface: '" + def.Prefab + "' is not in the art bundle - cannot build it. The bundle and the DLL are from different builds.");
                return false;
            }

            // worldPositionStays is false and the transform is reset next, so the clone sits at
            // the holder's origin with unit scale, whatever the donor prefab carried.
            GameObject clone = UnityEngine.Object.Instantiate(donor, Holder.transform, false);
            clone.name = def.Prefab;
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localRotation = Quaternion.identity;
            clone.transform.localScale = Vector3.one;
            // This hash becomes the clone's key in ZNetScene.m_namedPrefabs in
            // RegisterInZNetScene.
            def.Hash = def.Prefab.GetStableHashCode();

            Piece piece = clone.GetComponent<Piece>();
            WearNTear wear = clone.GetComponent<WearNTear>();
            // A half-built clone is destroyed here, and on the later failure path, so no broken
            // template is left under the holder.
            if (!IsAlive(piece) || !IsAlive(wear) || !IsAlive(clone.GetComponent<ZNetView>()))
            {
                Plugin.Log.LogError("GuildyMcWarface: vanilla '" + def.Donor + "' has no Piece, WearNTear or ZNetView any more - cannot build " + def.Prefab + ".");
                UnityEngine.Object.DestroyImmediate(clone);
                return false;
            }
            // Both are read from the untouched donor copy before any stripping. ApplySettings
            // multiplies DonorHealth and shows both values in its log.
            def.DonorHealth = wear.m_health;
            def.DonorCost = DescribeCost(piece.m_resources);

            // the donor's look goes: every child not kept, and its own colliders
            List<GameObject> stripped = new List<GameObject>();
            // Children are collected first and destroyed afterwards, because destroying while
            // iterating the transform would change the enumeration.
            foreach (Transform child in clone.transform)
            {
                if (Array.IndexOf(def.KeepChildren, child.name) < 0)
                    stripped.Add(child.gameObject);
            }
            foreach (GameObject gone in stripped)
                UnityEngine.Object.DestroyImmediate(gone);
            // Only colliders on the root are removed here. The colliders the piece ends up with
            // come from the bundle art.
            foreach (Collider own in clone.GetComponents<Collider>())
                UnityEngine.Object.DestroyImmediate(own);

            GameObject art = UnityEngine.Object.Instantiate(template, clone.transform, false);
            art.name = ArtChild;
            art.transform.localPosition = Vector3.zero;
            art.transform.localRotation = Quaternion.identity;
            // The bundle prefab must have direct children named model, colliders and markers.
            // Without any one of them the clone is discarded.
            Transform model = art.transform.Find("model");
            Transform colliders = art.transform.Find("colliders");
            Transform markers = art.transform.Find("markers");
            if (model == null || colliders == null || markers == null)
            {
                Plugin.Log.LogError("GuildyMcWarface: '" + def.Prefab + "' in the bundle lacks model, colliders or markers - cannot build it.");
                UnityEngine.Object.DestroyImmediate(clone);
                return false;
            }

            // The true argument includes inactive parts, so every object in the art ends up on the
            // piece layer.
            int pieceLayer = LayerMask.NameToLayer("piece");
            foreach (Transform part in art.GetComponentsInChildren<Transform>(true))
                part.gameObject.layer = pieceLayer;
            // Roof pieces keep their colliders untagged. Every other piece tags each collider
            // object under the art "leaky".
            if (!def.Roof)
            {
                foreach (Collider hull in art.GetComponentsInChildren<Collider>(true))
                    hull.gameObject.tag = "leaky";
            }

            // markers named "snap:<name>" become the piece's snap points
            foreach (Transform marker in markers)
            {
                // The prefix is five characters long: a marker named "snap:top_left" yields an
                // inactive child "top_left". Its local position is copied as it was relative to
                // markers, so markers is expected at the art's origin.
                if (!marker.name.StartsWith("snap:", StringComparison.Ordinal))
                    continue;
                GameObject snap = new GameObject(marker.name.Substring(5));
                snap.transform.SetParent(clone.transform, false);
                snap.transform.localPosition = marker.localPosition;
                snap.layer = pieceLayer;
                snap.tag = "snappoint";
                snap.SetActive(false);
            }

            // All three wear states point at one model, so damage never swaps the mesh. The wet
            // and snow fields are cleared because the donor children they referred to may have
            // been destroyed above.
            wear.m_new = model.gameObject;
            wear.m_worn = model.gameObject;
            wear.m_broken = model.gameObject;
            wear.m_wet = null;
            wear.m_snow = null;
            wear.m_snowWorn = null;
            wear.m_snowBroken = null;
            wear.m_fragmentRoots = null;
            // An empty list rather than null, so no donor renderer is still referenced.
            wear.m_nonSolidRenderers = new List<Renderer>();
            wear.m_comOffset = Vector3.zero;
            wear.m_roofCheckOffset = 0f;
            wear.m_noRoofWear = false;

            // Localisation tokens are built from the def's Key: for example, "wall" gives
            // "$gmw_wall_name" and "$gmw_wall_desc".
            piece.m_name = "$gmw_" + def.Key + "_name";
            piece.m_description = "$gmw_" + def.Key + "_desc";
            piece.m_enabled = true;
            piece.m_dlc = "";
            piece.m_category = def.FallbackCategory;
            piece.m_usage = def.Usage;
            piece.m_isUpgrade = false;
            piece.m_canRotate = true;
            // Cleared here; ApplySettings fills in the configured cost afterwards.
            piece.m_resources = new Piece.Requirement[0];
            // Only the bedroll and the brazier set KeepComfort. Every other piece loses the
            // donor's comfort value, group and object.
            if (!def.KeepComfort)
            {
                piece.m_comfort = 0;
                piece.m_comfortGroup = Piece.ComfortGroup.None;
                piece.m_comfortObject = null;
            }
            GameObject workbench = ZNetScene.instance.GetPrefab(WorkbenchPrefab);
            // If the workbench prefab cannot be found, the donor's own crafting station is kept.
            piece.m_craftingStation = IsAlive(workbench) ? workbench.GetComponent<CraftingStation>() : piece.m_craftingStation;

            Sprite icon = _bundle.LoadAsset<Sprite>("icon_" + def.Prefab);
            if (IsAlive(icon))
                piece.m_icon = icon;
            else
                Plugin.Log.LogWarning("GuildyMcWarface: no icon for " + def.Prefab + " in the bundle - it wears " + def.Donor + "'s.");

            // Place runs before Wire, and Clone is assigned before Wire runs. Tinted pieces get
            // their components only after wiring.
            def.Place?.Invoke(piece);
            def.Clone = clone;
            def.Wire?.Invoke(def, clone, art.transform);
            if (def.Tinted)
            {
                clone.AddComponent<ClothTint>();
                OutpostColours.OnPrefab(def, clone);
                ClothPainter.OnPrefab(def, clone);
            }
            return true;
        }

        // The standard shrugs off blunt, slash and chop no better than
        // vanilla, resists the rest and neither burns nor supports.
        static void WireStandard(PieceDef def, GameObject clone, Transform art)
        {
            // The modifiers are read into a local, changed there, and assigned back in full to
            // m_damages.
            WearNTear wear = clone.GetComponent<WearNTear>();
            HitData.DamageModifiers mods = wear.m_damages;
            mods.m_blunt = HitData.DamageModifier.Normal;
            mods.m_slash = HitData.DamageModifier.Normal;
            mods.m_chop = HitData.DamageModifier.Normal;
            mods.m_pierce = HitData.DamageModifier.Resistant;
            mods.m_pickaxe = HitData.DamageModifier.Resistant;
            mods.m_fire = HitData.DamageModifier.Resistant;
            mods.m_frost = HitData.DamageModifier.Resistant;
            wear.m_damages = mods;
            wear.m_burnable = false;
            wear.m_supports = false;
        }

        static void WireGate(PieceDef def, GameObject clone, Transform art)
        {
            // The door takes the same localisation token as the piece.
            Door door = clone.GetComponent<Door>();
            if (IsAlive(door))
                door.m_name = "$gmw_" + def.Key + "_name";
            // The true argument also searches inactive children. AlwaysAnimate keeps the animator
            // updating even when no renderer is visible.
            Animator animator = clone.GetComponentInChildren<Animator>(true);
            if (IsAlive(animator))
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            else
                Plugin.Log.LogError("GuildyMcWarface: vanilla wood_gate has no Animator any more - the palisade gate cannot open.");
            // Each leaf gets a kinematic Rigidbody without gravity. A missing leaf is logged, and
            // the other leaf is still handled.
            foreach (string leaf in new[] { "LeafL", "LeafR" })
            {
                Transform leafPart = art.Find("model/" + leaf);
                if (leafPart == null)
                {
                    Plugin.Log.LogError("GuildyMcWarface: the gate's " + leaf + " is missing from the bundle.");
                    continue;
                }
                Rigidbody body = leafPart.gameObject.AddComponent<Rigidbody>();
                body.isKinematic = true;
                body.useGravity = false;
            }
            // Added last, after the animator and both leaves have been set up.
            clone.AddComponent<GateSwing>();
        }

        // A trigger at the foot of the platform's ladder lifts the player
        // to the top.
        static void WirePlatform(PieceDef def, GameObject clone, Transform art)
        {
            // Both markers are required. Without either one, the platform is built with no lift
            // and nothing is logged.
            Transform foot = art.Find("markers/jump_foot");
            Transform top = art.Find("markers/jump_top");
            if (foot == null || top == null)
                return;
            GameObject trigger = new GameObject("jump_trigger");
            trigger.transform.SetParent(clone.transform, false);
            // The trigger sits 0.6 units above the ladder foot.
            trigger.transform.localPosition = foot.localPosition + Vector3.up * 0.6f;
            // Only the horizontal run sets the facing. For example, with foot (0,0,0) and top
            // (0,3,2), run is (0,0,2), the trigger faces +z, and LadderLift.Set receives height 3
            // and reach 2.
            Vector3 run = top.localPosition - foot.localPosition;
            run.y = 0f;
            trigger.transform.localRotation = Quaternion.LookRotation(run.normalized, Vector3.up);
            trigger.layer = LayerMask.NameToLayer("character_trigger");
            BoxCollider box = trigger.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // Size in local units (width, height, depth) along the trigger's rotated axes.
            box.size = new Vector3(0.9f, 1.2f, 0.7f);
            AutoJumpLedge ledge = trigger.AddComponent<AutoJumpLedge>();
            ledge.m_forwardOnly = true;
            LadderLift.Set(ledge, top.localPosition.y - foot.localPosition.y, run.magnitude);
        }

        static void WireBedroll(PieceDef def, GameObject clone, Transform art)
        {
            Bed bed = clone.GetComponent<Bed>();
            Transform sleep = art.Find("markers/sleep");
            if (!IsAlive(bed) || sleep == null)
            {
                Plugin.Log.LogError("GuildyMcWarface: the bedroll has no Bed or no sleep point - it cannot be slept in.");
                return;
            }
            // The donor's spawnpoint survives stripping through KeepChildren and is reused here. A
            // new one is made only if it is absent.
            Transform spawn = clone.transform.Find("spawnpoint");
            if (spawn == null)
            {
                spawn = new GameObject("spawnpoint").transform;
                spawn.SetParent(clone.transform, false);
            }
            // The respawn position follows the bundle's sleep marker, with its rotation reset.
            spawn.localPosition = sleep.localPosition;
            spawn.localRotation = Quaternion.identity;
            bed.m_spawnPoint = spawn;
        }

        static void WireCache(PieceDef def, GameObject clone, Transform art)
        {
            Container container = clone.GetComponent<Container>();
            if (!IsAlive(container))
            {
                Plugin.Log.LogError("GuildyMcWarface: vanilla piece_chest has no Container any more - the supply cache cannot hold anything.");
                return;
            }
            container.m_name = "$gmw_" + def.Key + "_name";
            // Both are cleared because they may refer to donor visuals that EnsureClone has
            // stripped.
            container.m_open = null;
            container.m_closed = null;
        }

        static void WireBrazier(PieceDef def, GameObject clone, Transform art)
        {
            Fireplace fireplace = clone.GetComponent<Fireplace>();
            Transform fire = art.Find("markers/fire");
            if (!IsAlive(fireplace) || fire == null)
            {
                Plugin.Log.LogError("GuildyMcWarface: the brazier has no Fireplace or no fire point - it cannot burn.");
                return;
            }
            fireplace.m_name = "$gmw_" + def.Key + "_name";
            // These flame children survive stripping through KeepChildren and are moved onto the
            // fire marker. A missing one is skipped quietly.
            foreach (string flame in new[] { "_enabled", "_enabled_high", "_enabled_low" })
            {
                Transform flamePart = clone.transform.Find(flame);
                if (flamePart != null)
                    flamePart.localPosition = fire.localPosition;
            }
            // The cover check starts 0.3 units above the fire point's local height.
            fireplace.m_coverCheckOffset = fire.localPosition.y + 0.3f;
        }

        // Register the clone under its own hash; never overwrite another owner's.
        static bool RegisterInZNetScene(PieceDef def)
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null || scene.m_namedPrefabs == null)
                return false;
            // There are three cases. Another live object under the hash is refused. This clone
            // already registered returns true. An absent or destroyed entry is overwritten.
            if (scene.m_namedPrefabs.TryGetValue(def.Hash, out GameObject existing))
            {
                if (IsAlive(existing) && existing != def.Clone)
                {
                    Plugin.Log.LogError("GuildyMcWarface: prefab hash collision on '" + def.Prefab + "' - another mod or vanilla object owns it. Refusing to overwrite.");
                    return false;
                }
                if (existing == def.Clone)
                    return true;
            }
            scene.m_namedPrefabs[def.Hash] = def.Clone;
            // The Contains check keeps repeated calls from adding the clone to m_prefabs twice.
            if (!scene.m_prefabs.Contains(def.Clone))
                scene.m_prefabs.Add(def.Clone);
            return true;
        }

        public static PieceTable HammerTable()
        {
            GameObject hammer = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("Hammer") : null;
            if (!IsAlive(hammer))
                return null;
            // The null-conditional chain returns null if the item, its data or its shared data is
            // missing.
            return hammer.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
        }

        static void AddToHammer()
        {
            PieceTable table = HammerTable();
            if (table == null)
                return;
            foreach (PieceDef d in Defs)
            {
                // Clones that failed to build are skipped, and the Contains check stops a piece
                // from being listed twice when TryRegister runs again.
                if (IsAlive(d.Clone) && !table.m_pieces.Contains(d.Clone))
                    table.m_pieces.Add(d.Clone);
            }
            HammerTab.Apply();
        }

        // Health and cost from the server's settings, onto every clone and
        // every copy already standing; logged once per change.
        public static void ApplySettings()
        {
            try
            {
                if (!ObjectDbReady())
                    return;
                foreach (PieceDef def in Defs)
                {
                    if (!IsAlive(def.Clone))
                        continue;
                    Piece p = def.Clone.GetComponent<Piece>();
                    WearNTear w = def.Clone.GetComponent<WearNTear>();
                    // Other pieces take donor health times the configured multiplier, or the def's
                    // own if none is configured. For example, a donor at 1000 with 1.25 gives
                    // 1250. The standard uses its setting, or 20000 when that setting is unbound.
                    // Mathf.Max keeps the result at 1 or more.
                    float health = def.IsStandard ? (Configuration.standardHealth != null ? Configuration.standardHealth.Value : 20000f) : def.DonorHealth * (Configuration.HealthMultiplier.TryGetValue(def.Prefab, out ConfigEntry<float> multiplier) ? multiplier.Value : def.HealthMultiplier);
                    health = Mathf.Max(1f, health);
                    w.m_health = health;
                    string costText = Configuration.Cost.TryGetValue(def.Prefab, out ConfigEntry<string> cost) ? cost.Value : def.DefaultCost;
                    List<string> costGaps = new List<string>();
                    Piece.Requirement[] costs = BuildCost(costText, costGaps);
                    // If the configured text yields no usable item, the def's default cost is
                    // charged. The problems found are still logged below.
                    bool defaulted = costs.Length == 0;
                    if (defaulted)
                        costs = BuildCost(def.DefaultCost, null);
                    p.m_resources = costs;
                    if (def.IsStandard)
                        p.m_enabled = Configuration.playersMayBuildStandard == null || Configuration.playersMayBuildStandard.Value;
                    int placed = 0;
                    // settings apply to the clone and to every copy already standing
                    foreach (Piece entry in Piece.s_allPieces)
                    {
                        if (!IsAlive(entry) || ReferenceEquals(entry, p) || Utils.GetPrefabName(entry.gameObject) != def.Prefab)
                            continue;
                        entry.m_resources = costs;
                        WearNTear instanceWear = entry.GetComponent<WearNTear>();
                        if (IsAlive(instanceWear))
                            instanceWear.m_health = Game.m_worldLevel > 0 && Game.instance != null ? health + Game.m_worldLevel * Game.instance.m_worldLevelPieceHPMultiplier * health : health;
                        placed++;
                    }
                    // The fingerprint covers health, cost, enabled state and cost problems. The
                    // log below repeats only when one of them changes.
                    string fingerprint = string.Format("{0:0.#}|{1}|{2}|{3}", health, DescribeCost(costs), p.m_enabled, string.Join(";", costGaps));
                    if (!CostSaid.TryGetValue(def.Prefab, out string said) || said != fingerprint)
                    {
                        CostSaid[def.Prefab] = fingerprint;
                        foreach (string gap in costGaps)
                            Plugin.Log.LogWarning("GuildyMcWarface: " + def.DisplayName + " cost: " + gap + ".");
                        if (defaulted)
                            Plugin.Log.LogWarning("GuildyMcWarface: " + def.DisplayName + " cost '" + costText + "' has no usable entry - charging the default instead (" + DescribeCost(costs) + ").");
                        Plugin.Log.LogInfo(string.Format("GuildyMcWarface: {0}: health {1:0.#} (vanilla {2} {3:0.#}), cost {4} (vanilla {5}: {6})", def.Prefab, health, def.Donor, def.DonorHealth, DescribeCost(costs), def.Donor, def.DonorCost) + (def.IsStandard ? string.Format(CultureInfo.InvariantCulture, ", players may build it: {0}", p.m_enabled) : "") + (placed > 0 ? string.Format(CultureInfo.InvariantCulture, "; {0} standing updated.", placed) : "."));
                    }
                }
                // The dependent systems are refreshed after every def has been updated. The local
                // player's recipe list is rebuilt so the build menu shows the new costs.
                LadderLift.Refresh();
                HammerTab.Apply();
                ClothTint.RefreshAll();
                if (Player.m_localPlayer != null)
                    Player.m_localPlayer.UpdateKnownRecipesList();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(string.Format(CultureInfo.InvariantCulture, "GuildyMcWarface: applying the server's settings failed (the pieces keep what they had). Reason: {0}", e));
            }
        }

        // Reads `Name:amount` items separated by commas. Bad items are
        // skipped and described in problems (when given); the first of a
        // repeated name counts, amounts over the cap are charged at the cap.
        public static List<KeyValuePair<string, int>> ParseCost(string text, List<string> problems)
        {
            // Items are kept in text order. For example,
            // "Wood:6,Wood:2,Stone:x,Resin:0,Iron:1500,Flint:1,Coal:2,Tar:3" gives Wood 6, Iron
            // 999, Flint 1 and Coal 2, and reports Wood twice, Stone, Resin, the Iron cap and Tar
            // past four.
            List<KeyValuePair<string, int>> items = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrWhiteSpace(text))
                return items;
            foreach (string raw in text.Split(','))
            {
                string entry = raw.Trim();
                if (entry.Length == 0)
                    continue;
                // The last colon splits name from amount, and colon must be above 0, so ":5" is
                // rejected as having no name.
                int colon = entry.LastIndexOf(':');
                string name = colon > 0 ? entry.Substring(0, colon).Trim() : "";
                string amountText = colon > 0 ? entry.Substring(colon + 1).Trim() : "";
                // An amount that overflows int fails TryParse and is reported as not written
                // Name:amount.
                if (name.Length == 0 || !int.TryParse(amountText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int amount))
                {
                    problems?.Add("'" + entry + "' is not written Name:amount");
                }
                else if (amount < 1)
                {
                    problems?.Add("'" + entry + "' has an amount below 1");
                }
                else if (items.Any(item => string.Equals(item.Key, name, StringComparison.Ordinal)))
                {
                    problems?.Add("'" + name + "' is listed twice (the first one counts)");
                }
                else if (items.Count >= MaxCostEntries)
                {
                    problems?.Add(string.Format("'{0}' is past the {1} items the build panel can show", entry, MaxCostEntries));
                }
                else
                {
                    // The amount is capped only after the item has passed every other check.
                    if (amount > MaxCostAmount)
                    {
                        problems?.Add(string.Format("'{0}' is over {1} (charged as {2})", entry, MaxCostAmount, MaxCostAmount));
                        amount = MaxCostAmount;
                    }
                    items.Add(new KeyValuePair<string, int>(name, amount));
                }
            }
            return items;
        }

        static Piece.Requirement[] BuildCost(string text, List<string> problems)
        {
            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            foreach (KeyValuePair<string, int> item in ParseCost(text, problems))
            {
                // The four-item limit has already been applied in ParseCost, so an unknown name
                // still takes up one of the four places.
                GameObject prefab = ObjectDB.instance.GetItemPrefab(item.Key);
                ItemDrop drop = IsAlive(prefab) ? prefab.GetComponent<ItemDrop>() : null;
                if (!IsAlive(drop))
                {
                    problems?.Add("'" + item.Key + "' is not an item this game knows (prefab names are case-sensitive)");
                    continue;
                }
                // m_recover is true for every requirement built here.
                requirements.Add(new Piece.Requirement { m_resItem = drop, m_amount = item.Value, m_recover = true });
            }
            return requirements.ToArray();
        }

        public static string DescribeCost(Piece.Requirement[] reqs)
        {
            // Null and empty arrays both read "nothing".
            if (reqs == null || reqs.Length == 0)
                return "nothing";
            // Entries with no item are left out. The rest read as amount then prefab name, for
            // example "6 Wood, 2 RoundLog".
            return string.Join(", ", reqs
                .Where(r => r != null && r.m_resItem != null)
                .Select(r => string.Format("{0} {1}", r.m_amount, r.m_resItem.gameObject.name)));
        }
    }
}
