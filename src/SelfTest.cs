/*
 * Runs a one-time diagnostic of the mod's building pieces, switched on by an environment variable,
 * and logs one OK or FAIL line per check. OnRegistered checks every definition in Kit.Defs at once
 * through Prefab, counts how many clones the hammer's piece table holds, then starts the Spawn
 * coroutine. Spawn waits for the networked world, instantiates each clone, inspects it through
 * Woke and removes it, then runs Outpost and Capture in that order. Outpost and Capture build
 * their objects at separate far-off points, count passes through a local Report, and remove what
 * they made in a finally block, so a throw still cleans up and still logs an end line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GuildyMcWarface
{
    // GMW_SELFTEST=1 runs these checks once the pieces are registered: every kit piece resolves by
    // name and by hash and is complete (colliders, meshes, cost, health), and the hammer's table is
    // counted. Then each piece is spawned and removed again (ZNetScene.Destroy), followed by the
    // outpost and capture checks. Every check logs a named OK/FAIL line. Drives no UI and no player.
    public static class SelfTest
    {
        /// <summary>
        /// Set on the first call that passes the switch, so later calls to OnRegistered return at
        /// once and the tests run at most once per process, even if registration happens again.
        /// </summary>
        static bool _started;

        /// <summary>
        /// Read fresh on every access, so the switch only counts when its value is exactly the
        /// string 1; any other value, or no variable at all, keeps the self-test off.
        /// </summary>
        public static bool On
        {
            get { return Environment.GetEnvironmentVariable("GMW_SELFTEST") == "1"; }
        }

        /// <summary>
        /// Entry point once the pieces are registered. The synchronous part covers name and hash
        /// lookups and the hammer table. Everything that needs a live world is handed to the Spawn
        /// coroutine.
        /// </summary>
        public static void OnRegistered()
        {
            if (!On || _started)
                return;
            _started = true;

            // Wraps only the synchronous checks and the coroutine start. An exception thrown
            // later, inside Spawn after its first yield, surfaces through Unity's coroutine runner
            // and is not caught here.
            try
            {
                Plugin.Log.LogInfo(string.Format("GuildyMcWarface: selftest begin (headless {0}, Guilds installed {1}, own hammer entry wanted {2}, in the menu {3})", Kit.Headless, GuildColours.Installed, HammerTab.Wanted, HammerTab.Ready));

                // Counts definitions whose Prefab check passed. Prefab logs its own detailed line
                // per piece, so this total is only the summary.
                int good = 0;
                foreach (PieceDef def in Kit.Defs)
                    if (Prefab(def)) good++;
                // The total is reported against Kit.Defs.Length, so 9 of 10 means exactly one
                // piece logged a FAIL line above.
                Plugin.Log.LogInfo(string.Format("GuildyMcWarface: selftest prefabs: {0} of {1} resolve on this {2}", good, Kit.Defs.Length, Kit.Headless ? "server" : "client"));

                // A null table makes both counts below zero instead of throwing, so a missing
                // hammer shows up as 0 pieces rather than ending the run.
                PieceTable table = Kit.HammerTable();
                // A piece counts only if its clone is still alive and the very same object sits in
                // m_pieces; a dead clone is never counted even if a stale reference remains in the
                // table.
                int inTable = table != null ? Kit.Defs.Count(d => Kit.IsAlive(d.Clone) && table.m_pieces.Contains(d.Clone)) : 0;
                Plugin.Log.LogInfo(string.Format("GuildyMcWarface: selftest hammer: {0} of {1} pieces in the hammer's table ({2} pieces in all)", inTable, Kit.Defs.Length, table != null ? table.m_pieces.Count : 0));

                // Runs on the plugin's MonoBehaviour so the coroutine lives as long as the plugin
                // does; SelfTest is static and cannot host one itself.
                Plugin.Instance.StartCoroutine(Spawn());
            }
            catch (Exception e)
            {
                // Any exception in the checks above ends the synchronous phase, and Spawn never
                // starts because the throw comes before this line.
                Plugin.Log.LogError("GuildyMcWarface: selftest FAIL: " + e);
            }
        }

        // Everything crafting needs is present on the clone: its Piece, WearNTear, ZNetView,
        // colliders and meshes; its snap points are counted.
        static bool Prefab(PieceDef def)
        {
            // Collects every problem found rather than stopping at the first, so one FAIL line
            // lists all that is wrong with the piece.
            var bad = new List<string>();
            // The scene must hand back the exact clone object for both the name and the hash; a
            // different live object with the same name still counts as a failure.
            GameObject byName = ZNetScene.instance.GetPrefab(def.Prefab);
            GameObject byHash = ZNetScene.instance.GetPrefab(def.Hash);
            if (!Kit.IsAlive(byName) || byName != def.Clone) bad.Add("does not resolve by name");
            if (!Kit.IsAlive(byHash) || byHash != def.Clone) bad.Add("does not resolve by hash");

            GameObject go = def.Clone;
            // Stops early when the clone was never built, because every check below reads its
            // components; the lookup problems gathered above are not logged in that case.
            if (!Kit.IsAlive(go)) { Plugin.Log.LogError("GuildyMcWarface: selftest prefab " + def.Prefab + " FAIL: never built"); return false; }

            Piece piece = go.GetComponent<Piece>();
            WearNTear wnt = go.GetComponent<WearNTear>();
            // Only solid colliders under the art child count. Trigger volumes and anything outside
            // that subtree are left out of both the counts and the leaky-tag rule below.
            Collider[] cols = go.GetComponentsInChildren<Collider>(true).Where(c => !c.isTrigger && c.transform.IsChildOf(go.transform.Find(Kit.ArtChild))).ToArray();
            // The box and convex counts feed both the shape rule and the log line.
            int boxes = cols.Count(c => c is BoxCollider);
            // A MeshCollider counts here only when it is convex and has a mesh assigned.
            int convex = cols.Count(c => c is MeshCollider mc && mc.convex && mc.sharedMesh != null);
            MeshFilter[] meshes = go.GetComponentsInChildren<MeshFilter>(true);
            // Counts filters with no mesh assigned; inactive children are included because of the
            // true argument.
            int missingMesh = meshes.Count(f => f.sharedMesh == null);
            // Snap points are only counted and reported, never required: a piece with none still
            // passes.
            int snap = go.GetComponentsInChildren<Transform>(true).Count(t => t.gameObject.CompareTag("snappoint"));
            int leaky = cols.Count(c => c.gameObject.CompareTag("leaky"));

            if (piece == null) bad.Add("no Piece");
            if (wnt == null) bad.Add("no WearNTear");
            if (go.GetComponent<ZNetView>() == null) bad.Add("no ZNetView");
            if (cols.Length == 0) bad.Add("no collider");
            // Every collider must be a box or a convex mesh. For example, 4 colliders of which 3
            // are boxes and none convex give the message 1 collider(s) neither box nor convex.
            if (boxes + convex != cols.Length) bad.Add((cols.Length - boxes - convex) + " collider(s) neither box nor convex");
            // Fails both when the piece has no mesh filters at all and when any filter lacks its
            // mesh; with no filters the message reads 0 of 0 meshes missing.
            if (meshes.Length == 0 || missingMesh > 0) bad.Add(missingMesh + " of " + meshes.Length + " meshes missing");
            if (piece != null)
            {
                if (piece.m_resources == null || piece.m_resources.Length == 0) bad.Add("no cost");
            }
            if (piece != null && piece.m_craftingStation == null) bad.Add("no crafting station");
            if (wnt != null)
            {
                // Health must be strictly positive, so a zero from the donor fails just as a
                // missing model does.
                if (wnt.m_new == null || wnt.m_health <= 0) bad.Add("WearNTear has no model or no health");
            }
            // Roof pieces must have no leaky-tagged solid collider, and every other piece must
            // have all of them tagged. A wall with 3 colliders, 2 of them tagged, gives leaky 2
            // against 3 and fails.
            if (def.Roof ? leaky != 0 : leaky != cols.Length) bad.Add(def.Roof ? "a roof collider is tagged leaky" : "a collider is not tagged leaky");

            string detail = "";
            // Pieces with behaviour of their own get extra component checks; any prefab name not
            // listed here gets only the common checks above.
            switch (def.Prefab)
            {
                case "OP_Standard":
                    // Only reports the Piece's enabled flag as whether it is offered in the
                    // hammer; it adds no failure.
                    detail = "; in the hammer " + (piece != null && piece.m_enabled);
                    break;
                case "OP_PalisadeGate":
                    // The Door, its Animator and the two leaves.
                    if (go.GetComponent<Door>() == null) bad.Add("no Door");
                    if (go.GetComponentInChildren<Animator>(true) == null) bad.Add("no Animator for Door");
                    // The gate needs its GateSwing component and both leaf transforms at these
                    // exact child paths, which Woke later turns by the Door state.
                    if (go.GetComponent<GateSwing>() == null || go.transform.Find("OP/model/LeafL") == null || go.transform.Find("OP/model/LeafR") == null) bad.Add("leaves not wired");
                    detail = "; Door + Animator + 2 leaves";
                    break;
                case "OP_Bedroll":
                    // The game's Bed and its sleep point.
                    Bed bed = go.GetComponent<Bed>();
                    // Breaking out of the case on failure leaves the detail empty, since the sleep
                    // point's height cannot be read without a Bed.
                    if (bed == null || bed.m_spawnPoint == null) { bad.Add("no Bed or no sleep point"); break; }
                    detail = "; Bed, sleep point " + bed.m_spawnPoint.localPosition.y.ToString("0.00") + " m up";
                    break;
                case "OP_SupplyCache":
                    // The game's Container.
                    Container chest = go.GetComponent<Container>();
                    if (chest == null) { bad.Add("no Container"); break; }
                    // Reports the prefab's configured width and height; Woke later checks that a
                    // live instance actually builds an inventory.
                    detail = "; Container " + chest.m_width + " x " + chest.m_height;
                    break;
                case "OP_SignalBrazier":
                    // The game's Fireplace and its fire object.
                    Fireplace fire = go.GetComponent<Fireplace>();
                    if (fire == null || fire.m_enabledObject == null) { bad.Add("no Fireplace or no fire objects"); break; }
                    // A missing fuel item is reported as none and is not a failure; only a missing
                    // Fireplace or fire object fails.
                    detail = "; Fireplace, fuel " + (fire.m_fuelItem != null ? fire.m_fuelItem.name : "none") + " x " + fire.m_maxFuel.ToString("0") + ", fire at " + fire.m_enabledObject.transform.localPosition.y.ToString("0.00") + " m";
                    break;
                case "OP_WatchPlatform":
                    AutoJumpLedge lift = go.GetComponentInChildren<AutoJumpLedge>(true);
                    if (lift == null) { bad.Add("no ladder lift"); break; }
                    // Reports the two velocities only; no value range is enforced on them.
                    detail = "; ladder lift up " + lift.m_upVel.ToString("0.0") + " forward " + lift.m_forwardVel.ToString("0.0") + " m/s";
                    break;
            }
            // Only definitions flagged Tinted must carry ClothTint; an untinted piece without it
            // is fine.
            if (def.Tinted && go.GetComponent<ClothTint>() == null) bad.Add("no ClothTint");
            if (snap > 0) detail += "; " + snap + " snap points";

            // Health and cost fall back to 0 and ? when the components are missing, so the line
            // can still be built for a broken piece.
            string line = "selftest prefab " + def.Prefab + " " + (bad.Count == 0 ? "OK" : "FAIL") + ": donor " + def.Donor + ", health " + (wnt != null ? wnt.m_health : 0f).ToString("0.#") + ", cost " + (piece != null ? Kit.DescribeCost(piece.m_resources) : "?") + ", " + boxes + " boxes + " + convex + " convex colliders, " + meshes.Length + " meshes" + detail + (bad.Count > 0 ? " -- " + string.Join("; ", bad) : "");
            if (bad.Count == 0) Plugin.Log.LogInfo("GuildyMcWarface: " + line);
            else Plugin.Log.LogError("GuildyMcWarface: " + line);
            // True only when no problem was recorded, which is what OnRegistered counts as
            // resolving.
            return bad.Count == 0;
        }

        /// <summary>
        /// Everything in here runs across frames. After the per-piece spawn loop it calls Outpost
        /// and then Capture, each in a single frame.
        /// </summary>
        static IEnumerator Spawn()
        {
            // The world must be up before an object is created: ZNet.instance, ZDOMan.instance,
            // ZNetScene.instance and a ZoneSystem.
            float until = Time.realtimeSinceStartup + 120f;
            // Polls once per frame against real time, so a paused or slowed game clock does not
            // stretch the 120-second limit.
            while ((ZNet.instance == null || ZDOMan.instance == null || ZNetScene.instance == null || ZoneSystem.instance == null) && Time.realtimeSinceStartup < until)
                yield return null;
            // The five-second wait always follows, even when the world was already up on the first
            // frame.
            yield return new WaitForSeconds(5f);
            // Only ZNet and ZDOMan decide whether the spawn, outpost and capture phases are
            // skipped; all three are then logged as not assessed rather than failed.
            if (ZNet.instance == null || ZDOMan.instance == null)
            {
                Plugin.Log.LogInfo("GuildyMcWarface: selftest spawn NOT ASSESSED: no world came up within 120 s");
                Plugin.Log.LogInfo("GuildyMcWarface: selftest outpost NOT ASSESSED: no world came up within 120 s");
                Plugin.Log.LogInfo("GuildyMcWarface: selftest capture NOT ASSESSED: no world came up within 120 s");
                yield break;
            }

            Plugin.Log.LogInfo("GuildyMcWarface: selftest spawn begin");
            int spawned = 0;
            // Advances only for pieces whose clone is alive, so each instantiated piece gets its
            // own spot along x.
            int slot = 0;
            foreach (PieceDef def in Kit.Defs)
            {
                GameObject made = null;
                string problem = null;
                string extra = "";
                try
                {
                    // A piece never built is counted as a failed spawn and its slot is not used.
                    if (!Kit.IsAlive(def.Clone)) problem = "never built";
                    else
                    {
                        // far apart, above the ground: nothing of ours stands near it
                        made = UnityEngine.Object.Instantiate(def.Clone, new Vector3(20f * (slot++), 500f, 0f), Quaternion.identity);
                        // Woke returns null when the instance passes, otherwise the first problem
                        // it found; extra carries detail for the OK line.
                        problem = Woke(def, made, out extra);
                    }
                }
                catch (Exception e) { problem = "threw " + e.GetType().Name + ": " + e.Message; }
                if (problem == null)
                {
                    spawned++;
                    Plugin.Log.LogInfo("GuildyMcWarface: selftest spawn " + def.Prefab + " OK: a live instance with a valid ZDO whose hash resolves" + extra);
                }
                else Plugin.Log.LogError("GuildyMcWarface: selftest spawn " + def.Prefab + " FAIL: " + problem);
                // Removal is tried whatever the outcome above, so a failed instance does not stay
                // in the world; a failed removal is logged but never changes the piece's result.
                try { if (Kit.IsAlive(made)) ZNetScene.instance.Destroy(made); }
                catch (Exception e) { Plugin.Log.LogError("GuildyMcWarface: selftest spawn " + def.Prefab + ": removing it threw " + e.Message); }
            }
            // spawned counts only the instances that passed Woke, out of all definitions,
            // including ones never built.
            Plugin.Log.LogInfo("GuildyMcWarface: selftest spawn end: " + spawned + " of " + Kit.Defs.Length + " pieces spawned and woke");

            // The outpost standard: colours its own kind nearby, tracks a restyle, stops being
            // listed on removal.
            Outpost();

            // Capturing's rules, on a standard made the way the server makes one:
            // a ZDO with its keys set, woken by ZNetScene.CreateObject.
            Capture();
        }

        // What is wrong with a fresh instance, or null; extra describes what was found.
        static string Woke(PieceDef def, GameObject made, out string extra)
        {
            // Assigned first so the out value is empty whichever return below is taken.
            extra = "";
            ZNetView view = made.GetComponent<ZNetView>();
            WearNTear wnt = made.GetComponent<WearNTear>();
            // A valid ZNetView is required before any ZDO read below, since the later checks call
            // GetZDO on it.
            if (view == null || !view.IsValid()) return "no valid ZNetView";
            // The instance's ZDO must carry the definition's hash, and that hash must lead back to
            // the registered clone. Together these confirm that a peer receiving the ZDO would
            // build the same prefab.
            if (view.GetZDO().GetPrefab() != def.Hash) return "its ZDO carries another prefab hash";
            if (ZNetScene.instance.GetPrefab(view.GetZDO().GetPrefab()) != def.Clone) return "its hash does not lead back to the prefab";
            // Unity names an instance after its source with a suffix, so only the start of the
            // name is compared, using an ordinal comparison.
            if (!made.name.StartsWith(def.Prefab, StringComparison.Ordinal)) return "wrong name " + made.name;
            // The pieces are the game's Piece, WearNTear and ZNetView on a clone; what is checked
            // here is that they woke on the instance.
            if (made.GetComponent<Piece>() == null || wnt == null || wnt.m_nview == null) return "Piece or WearNTear did not wake";
            // An instance starts at full health.
            if (wnt.GetHealthPercentage() < 0.999f) return "it starts at " + wnt.GetHealthPercentage().ToString("0.00") + " of its health";

            // The remaining checks only apply to pieces with game behaviour; any other prefab
            // passes once the common checks above hold.
            switch (def.Prefab)
            {
                case "OP_PalisadeGate":
                    Door gate = made.GetComponent<Door>();
                    GateSwing gs = made.GetComponent<GateSwing>();
                    Transform leafL0 = made.transform.Find("OP/model/LeafL");
                    Transform leafR0 = made.transform.Find("OP/model/LeafR");
                    if (gate == null || gate.m_animator == null) return "the Door did not find its Animator";
                    if (gs == null || leafL0 == null || leafR0 == null) return "the leaves are not wired";
                    // start closed, then open one way and the other, straight from the ZDO (s_state)
                    gs.Step(0f);
                    float closedL = Quaternion.Angle(leafL0.localRotation, Quaternion.identity);
                    view.GetZDO().Set(ZDOVars.s_state, 1);
                    gs.Step(1f);
                    float openL = Quaternion.Angle(leafL0.localRotation, Quaternion.identity);
                    float openR = Quaternion.Angle(leafR0.localRotation, Quaternion.identity);
                    // Kept so the second opening can be compared against the first pose as well as
                    // against rest.
                    Quaternion oneWayL = leafL0.localRotation;
                    view.GetZDO().Set(ZDOVars.s_state, -1);
                    gs.Step(1f);
                    float backL = Quaternion.Angle(leafL0.localRotation, Quaternion.identity);
                    // The other way lies past rest from the first: at -100 the left leaf is 160
                    // degrees from where it stood at 100, and 0 from it if the state's sign is lost.
                    bool otherWay = Quaternion.Angle(leafL0.localRotation, oneWayL) > 90f;
                    // The right leaf's yaw must mirror the left leaf's within 1 degree; DeltaAngle
                    // keeps a wrap such as 359 against -1 from counting as a large difference.
                    bool opposite = Mathf.Abs(Mathf.DeltaAngle(leafL0.localEulerAngles.y, -leafR0.localEulerAngles.y)) < 1f;
                    // To pass, the closed leaf must be within 1 degree of rest, each open reading
                    // must be at least 90 degrees, and the second opening must go the other way.
                    if (closedL > 1f || openL < 90f || openR < 90f || backL < 90f || !otherWay || !opposite) return "leaves at " + closedL.ToString("0") + " closed, " + openL.ToString("0") + "/" + openR.ToString("0") + " open, " + backL.ToString("0") + " open the other way (want 0, 100/100, 100; the other way: " + otherWay + ", turning opposite ways: " + opposite + ")";
                    // Only the left leaf's first opening angle appears in the OK text.
                    extra = "; its leaves swung open with the Door's state (" + openL.ToString("0") + " degrees each way)";
                    break;
                case "OP_Bedroll":
                    Bed bed = made.GetComponent<Bed>();
                    if (bed == null || bed.m_spawnPoint == null) return "the Bed has no sleep point";
                    // The height is taken from the live spawn point in world space, minus the
                    // instance's own height, so it is measured from the origin after placement.
                    extra = "; Bed's sleep point " + (bed.GetSpawnPoint().y - made.transform.position.y).ToString("0.00") + " m above its origin";
                    break;
                case "OP_SupplyCache":
                    Container chest = made.GetComponent<Container>();
                    // The live inventory is checked here, unlike Prefab, which only read the
                    // configured size.
                    if (chest == null || chest.GetInventory() == null) return "the Container has no inventory";
                    extra = "; Container with " + chest.GetInventory().GetWidth() + " x " + chest.GetInventory().GetHeight() + " slots";
                    break;
                case "OP_SignalBrazier":
                    Fireplace fire = made.GetComponent<Fireplace>();
                    if (fire == null || fire.m_nview == null || !fire.m_nview.IsValid()) return "the Fireplace did not wake";
                    // Whether it burns is only reported; a Fireplace that is awake but not burning
                    // still passes.
                    extra = "; Fireplace awake, burning " + fire.IsBurning();
                    break;
            }
            return null;
        }

        // The named outpost checks, in the order they run.
        public static readonly string[] OutpostChecks = { "registry", "near", "height", "far", "own", "follow", "nearest", "second-gone", "uncoloured", "off", "removed", "nothing-written" };

        /// <summary>
        /// Builds one standard and three tents at a spot used only by this test, checks how tents
        /// take the standard's colour, and then removes them all. The checks run in one frame and
        /// in a fixed order, because each one starts from the state the previous ones left.
        /// </summary>
        static void Outpost()
        {
            Plugin.Log.LogInfo("GuildyMcWarface: selftest outpost begin");
            var spawned = new List<GameObject>();
            int ok = 0;
            int n = 0;

            // Shared tally: n counts every reported check and ok the passes. The catch below also
            // adds one to n, so a throw shows as a missing pass in the end line.
            void Report(string check, bool pass, string detail)
            {
                n++;
                if (pass) ok++;
                string line = "GuildyMcWarface: selftest outpost " + check + " " + (pass ? "OK" : "FAIL") + ": " + detail;
                if (pass) Plugin.Log.LogInfo(line);
                else Plugin.Log.LogError(line);
            }

            // When set, the finally block logs this reason instead of a count, marking the whole
            // phase as not assessed rather than failed.
            string stopped = null;
            try
            {
                PieceDef standardDef = Kit.Defs.FirstOrDefault(d => d.IsStandard);
                PieceDef tentDef = Kit.Defs.FirstOrDefault(d => d.Prefab == "OP_WarTent");
                float radius = OutpostColours.Radius;
                if (standardDef == null || !Kit.IsAlive(standardDef.Clone) || tentDef == null || !Kit.IsAlive(tentDef.Clone)) { stopped = "GuildyMcWarface: selftest outpost NOT ASSESSED: the standard or the war tent was never built"; return; }
                // Radius 0 switches the outpost rule off, so none of the checks below would mean
                // anything.
                if (radius <= 0f) { stopped = "GuildyMcWarface: selftest outpost NOT ASSESSED: OutpostRadius is 0 on this server (the rule is off)"; return; }

                // Three distinct colour strings: the standard's first colour, the near tent's own
                // colour, and the one the standard is later changed to.
                const string holder = "2060C0";
                const string other = "C0A020";
                const string next = "30A050";
                // Chosen apart from the spawn row and from Capture's point, so these tents are not
                // inside another test's standard's radius.
                Vector3 at = new Vector3(-400f, 500f, 400f);
                // The key a tint resolves to when neither it nor any standard gives a colour; the
                // far, high-after-removal and uncoloured checks compare against it.
                string byDefault = ClothDesign.Default().CacheKey;

                // Every object made goes into spawned, so the finally block can remove it even if
                // a later step throws.
                GameObject Make(PieceDef def, Vector3 where)
                {
                    GameObject go = UnityEngine.Object.Instantiate(def.Clone, where, Quaternion.identity);
                    spawned.Add(go);
                    return go;
                }
                ZDO Zdo(GameObject go)
                {
                    return go.GetComponent<ZNetView>().GetZDO();
                }
                ClothTint Tint(GameObject go)
                {
                    return go.GetComponent<ClothTint>();
                }
                string Shows(GameObject go)
                {
                    // Reads the colour the tint resolves to now, bindings included, rather than
                    // what its own ZDO stores.
                    return Tint(go).Resolve().CacheKey;
                }
                // Both colour keys on one ZDO: OP_tint and OP_design.
                string Stored(GameObject go)
                {
                    // The slash joins both values into one string, so a single comparison catches
                    // a change to either key.
                    return Zdo(go).GetString(Kit.TintKey, "") + "/" + Zdo(go).GetString(Kit.DesignKey, "");
                }

                // Puts tents well inside the circle. With a radius of 30 m, the near tent is 12 m
                // out, the high tent 12 m out and 90 m up, and the far tent 38 m out, 8 m past the
                // edge.
                float inside = radius * 0.4f;
                // A standard, a tent inside its radius with its own colour, a higher one and a far one.
                GameObject standard = Make(standardDef, at);
                Zdo(standard).Set(Kit.TintKey, holder);
                GameObject near = Make(tentDef, at + new Vector3(inside, 0f, 0f));
                Zdo(near).Set(Kit.TintKey, other);
                GameObject high = Make(tentDef, at + new Vector3(-inside, radius * 3f, 0f));
                GameObject far = Make(tentDef, at + new Vector3(radius + 8f, 0f, 0f));
                // Revisions and stored keys are taken before any binding changes, and
                // nothing-written compares against them at the end.
                uint nearRev = Zdo(near).DataRevision;
                uint highRev = Zdo(high).DataRevision;
                uint farRev = Zdo(far).DataRevision;
                string nearBefore = Stored(near);
                string highBefore = Stored(high);
                string farBefore = Stored(far);

                OutpostStandard os = standard.GetComponent<OutpostStandard>();
                // the plugin counts the standard the moment it is created, before Start has run
                Report("registry", os != null && OutpostColours.Standards.Contains(os) && os.IsStanding,
                    "the standard is counted the moment Instantiate returns, before Start: component " + (os != null) + ", in the registry " + (os != null && OutpostColours.Standards.Contains(os)) + ", standing " + (os != null && os.IsStanding));
                // The near tent has its own colour set, yet must show the standard's; a binding
                // outranks the tent's own colour.
                Report("near", Shows(near) == holder, "a tent " + inside.ToString("0.#") + " m from the standard (radius " + radius.ToString("0.#") + " m), its own colour " + other + ", shows " + Shows(near) + " (want the standard's " + holder + ")");
                // The high tent is inside on the flat, so passing shows the distance rule ignores
                // height.
                Report("height", Shows(high) == holder, "a tent " + inside.ToString("0.#") + " m away on the flat but " + (radius * 3f).ToString("0.#") + " m above shows " + Shows(high) + " (want " + holder + ": height is ignored)");
                Report("far", Shows(far) == byDefault, "a tent " + (radius + 8f).ToString("0.#") + " m away (outside) shows " + Shows(far) + " (want the default " + byDefault + ")");
                // The standard's own tint must not be bound to any standard, itself included.
                bool bindsItself = OutpostColours.TryFor(Tint(standard), out _);
                Report("own", Shows(standard) == holder && !bindsItself, "the standard shows its own " + Shows(standard) + " (want " + holder + "), takes an outpost colour itself: " + bindsItself + " (want False)");
                // The tents nearby follow a change of the standard's colour.
                Zdo(standard).Set(Kit.TintKey, next);
                Report("follow", Shows(near) == next && Shows(high) == next, "after OP_tint on the standard is rewritten " + holder + " -> " + next + ": near tent " + Shows(near) + ", high tent " + Shows(high) + " (want " + next + ")");
                // A second standard, inside the first's radius, takes the tents near it, and gives them back.
                GameObject second = Make(standardDef, at + new Vector3(inside + 2f, 0f, 0f));
                Zdo(second).Set(Kit.TintKey, "802080");
                Report("nearest", Shows(near) == "802080" && Shows(second) == "802080" && Shows(standard) == next, "a second standard 2 m from the near tent (" + inside.ToString("0.#") + " m from the first): near tent " + Shows(near) + " (want the nearer 802080); the second standard shows " + Shows(second) + " (want its own 802080, inside the first's radius); the first " + Shows(standard) + " (want " + next + ")");
                // Destroyed in the same frame as it was made, which checks that removal takes it
                // out of the bindings at once, not on some later update.
                ZNetScene.instance.Destroy(second);
                Report("second-gone", Shows(near) == next, "the second standard removed (ZNetScene.Destroy, same frame): near tent " + Shows(near) + " (want the first standard's " + next + ")");
                // An unset colour wears nothing of its own, and shows the default.
                Zdo(standard).Set(Kit.TintKey, "");
                Report("uncoloured", Shows(near) == byDefault && Shows(standard) == byDefault, "a standard with no colour of its own: it shows " + Shows(standard) + ", the near tent " + Shows(near) + " (want the default " + byDefault + " for both, not the tent's own " + other + ")");
                Zdo(standard).Set(Kit.TintKey, next);
                // Radius 0 is the rule off
                bool offBefore = OutpostColours.TryFor(Tint(near), 0f, out _);
                bool onAgain = OutpostColours.TryFor(Tint(near), radius, out _);
                Report("off", offBefore == false && onAgain, "radius 0: outpost colour " + offBefore + " (want False); radius " + radius.ToString("0.#") + ": " + onAgain + " (want True)");
                // The standard stays in spawned. It goes at the end of the frame, so the cleanup
                // destroys it a second time, which does nothing more.
                ZNetScene.instance.Destroy(standard);
                // The bound ends with the standard; each tent wears its own word again
                Report("removed", Shows(near) == other && Shows(high) == byDefault && Shows(far) == byDefault, "the standard removed: near tent " + Shows(near) + " (want its own " + other + "), high tent " + Shows(high) + ", far tent " + Shows(far) + " (want the default " + byDefault + ")");
                // Nothing was written on any tent's ZDO, on any change of the bindings
                bool nothing = Zdo(near).DataRevision == nearRev && Zdo(high).DataRevision == highRev && Zdo(far).DataRevision == farRev && Stored(near) == nearBefore && Stored(high) == highBefore && Stored(far) == farBefore;
                Report("nothing-written", nothing, "the tents' own ZDOs through all of it: revisions " + nearRev + "->" + Zdo(near).DataRevision + ", " + highRev + "->" + Zdo(high).DataRevision + ", " + farRev + "->" + Zdo(far).DataRevision + "; OP_tint/OP_design '" + Stored(near) + "', '" + Stored(high) + "', '" + Stored(far) + "' (want unchanged)");
            }
            catch (Exception e) { n++; Plugin.Log.LogError("GuildyMcWarface: selftest outpost FAIL: threw " + e); }
            finally
            {
                // Destroys everything still alive in spawned, whether the checks ran to the end,
                // stopped early or threw.
                foreach (GameObject go in spawned)
                    try { if (Kit.IsAlive(go)) ZNetScene.instance.Destroy(go); }
                    catch (Exception e) { Plugin.Log.LogError("GuildyMcWarface: selftest outpost: removing " + go.name + " threw " + e.Message); }
                // The not-assessed reason replaces the count line, so an early stop never reads as
                // 0 of 0 checks OK.
                if (stopped != null) Plugin.Log.LogInfo(stopped);
                else Plugin.Log.LogInfo("GuildyMcWarface: selftest outpost end: " + ok + " of " + n + " checks OK (radius " + OutpostColours.Radius.ToString("0.#") + " m, " + OutpostChecks.Length + " expected)");
            }
        }

        // The named capture checks, in the order they run. The standards are made as the server
        // makes one (no builder, no health key) and woken by ZNetScene.CreateObject; the tents are
        // plain instances. All of them, and the authored ZDOs, are removed at the end.
        public static readonly string[] CaptureChecks = { "authored", "creator-zero", "health", "tint", "registry", "follow", "facts", "no-outpost", "hover", "holder-paints", "owner-checks", "builder-rule", "auto-design" };

        /// <summary>
        /// Builds standards the way the server does and checks how they wake, what they show, what
        /// they report on hover, and who may paint what. Like Outpost, the checks run in order
        /// within one frame and share the state earlier ones leave. Besides objects, it creates
        /// ZDOs directly, and these are removed separately in the finally block.
        /// </summary>
        static void Capture()
        {
            Plugin.Log.LogInfo("GuildyMcWarface: selftest capture begin");
            var spawned = new List<GameObject>();
            // ZDOs created here directly. They are destroyed at the end through ZDOMan, apart from
            // the game objects.
            var authored = new List<ZDO>();
            int ok = 0;
            int n = 0;

            void Report(string check, bool pass, string detail)
            {
                n++;
                if (pass) ok++;
                string line = "GuildyMcWarface: selftest capture " + check + " " + (pass ? "OK" : "FAIL") + ": " + detail;
                if (pass) Plugin.Log.LogInfo(line);
                else Plugin.Log.LogError(line);
            }

            string stopped = null;
            try
            {
                PieceDef standardDef = Kit.Defs.FirstOrDefault(d => d.IsStandard);
                PieceDef tentDef = Kit.Defs.FirstOrDefault(d => d.Prefab == "OP_WarTent");
                float radius = OutpostColours.Radius;
                if (standardDef == null || !Kit.IsAlive(standardDef.Clone) || tentDef == null || !Kit.IsAlive(tentDef.Clone)) { stopped = "GuildyMcWarface: selftest capture NOT ASSESSED: the standard or the war tent was never built"; return; }
                if (radius <= 0f) { stopped = "GuildyMcWarface: selftest capture NOT ASSESSED: OutpostRadius is 0 on this server (the rule is off)"; return; }

                const string holder = "2060C0";
                const string next = "30A050";
                // Chosen apart from Outpost's point and the spawn row, so Outpost's tents and
                // standards play no part here.
                Vector3 at = new Vector3(-800f, 500f, 800f);
                float inside = radius * 0.4f;
                // The card's words in English, with $1 filled in
                Func<string, string, string> say = (token, word) => GmwText.English[token.Substring(1)].Replace("$1", word ?? "");
                // Made as the server makes one: a new ZDO with its keys already set, then
                // ZNetScene.CreateObject on it.
                GameObject Author(Vector3 where, Action<ZDO> keys)
                {
                    // Every key, including prefab, position and rotation, is set before
                    // CreateObject, so the standard's components wake with the server's values
                    // already present.
                    ZDO zdo = ZDOMan.instance.CreateNewZDO(where, standardDef.Hash);
                    authored.Add(zdo);
                    zdo.SetPrefab(standardDef.Hash);
                    zdo.SetPosition(where);
                    zdo.SetRotation(Quaternion.Euler(0f, 90f, 0f));
                    zdo.Persistent = true;
                    // Set as a standard ZDO that is saved with the world and not marked distant.
                    zdo.Distant = false;
                    zdo.Type = ZDO.ObjectType.Default;
                    // The caller's keys are written last, after the common fields, and before the
                    // sector is marked dirty and the object is built.
                    keys(zdo);
                    ZDOMan.instance.SetDirtySector(zdo);

                    GameObject go = ZNetScene.instance.CreateObject(zdo);
                    // A null result is not recorded; the check after the tents are made reports it
                    // as the authored failure.
                    if (go != null) spawned.Add(go);
                    return go;
                }
                GameObject MakeTent(Vector3 where)
                {
                    GameObject go = UnityEngine.Object.Instantiate(tentDef.Clone, where, Quaternion.identity);
                    spawned.Add(go);
                    return go;
                }
                ZDO Zdo(GameObject go)
                {
                    return go.GetComponent<ZNetView>().GetZDO();
                }
                string Shows(GameObject go)
                {
                    return go.GetComponent<ClothTint>().Resolve().CacheKey;
                }
                // Asks whether the given player, as admin or not, may paint that tent, through its
                // paint mark.
                bool May(GameObject tent, long player, bool admin)
                {
                    return ClothPainter.MayPaint(tent.GetComponent<ClothPaintMark>(), player, admin);
                }

                string byDefault = ClothDesign.Default().CacheKey;
                // A real sealed design text, used below as both the written design and the
                // player's own design.
                string designText = new ClothDesign { Pattern = "quartered", Main = new Color32(192, 64, 32, 255) }.Seal().Text;

                // The first one as the server makes it, colours and guild already in the ZDO.
                GameObject srv = Author(at, z =>
                {
                    z.Set(Kit.TintKey, "2060C0");
                    z.Set(Kit.GuildIdKey, 12);
                    z.Set(Kit.GuildNameKey, "Ravens");
                    z.Set(Kit.OutpostKey, 7);
                    z.Set(Kit.HolderPlayerKey, 7001L);
                    z.Set(Kit.HolderNameKey, "Bjorn <b>the</b> Holder");
                    z.Set(Kit.ShieldKey, 1);
                    z.Set(Kit.ShieldWhyKey, 1); // taken
                });
                // A second one, far away, with holder keys but no OP_outpost.
                GameObject srvPlain = Author(at + new Vector3(0f, 0f, radius * 5f), z =>
                {
                    z.Set(Kit.TintKey, next);
                    z.Set(Kit.HolderPlayerKey, 7001L);
                    z.Set(Kit.HolderNameKey, "Nobody Special");
                    z.Set(Kit.ShieldKey, 1);
                    z.Set(Kit.ShieldWhyKey, 2); // held, but away
                });
                // The card's eight situations, worded as written (no ZDO: values are given straight)
                string cases = "";
                bool hoverOk = true;
                // Compares the lines built from the given facts with the wanted text; every case
                // is run even after one fails, and hoverOk records whether all matched.
                void Hover(string label, OutpostFacts facts, string wantText)
                {
                    string got = OutpostStandard.HoverLines(facts, say);
                    bool fine = got == wantText;
                    hoverOk = hoverOk && fine;
                    if (!fine)
                        cases += " [" + label + ": got '" + got.Replace("\n", "|") + "' want '" + wantText.Replace("\n", "|") + "']";
                }
                GameObject near = MakeTent(at + new Vector3(inside, 0f, 0f));
                GameObject far = MakeTent(at + new Vector3(radius + 8f, 0f, 0f));

                // This return still runs the finally block. Because stopped stays null, the end
                // line reports 0 of 1 checks OK rather than the NOT ASSESSED message.
                if (srv == null || srvPlain == null)
                {
                    // Only one check is reported before returning, so the end line shows 0 of 1
                    // checks OK.
                    Report("authored", false, "ZNetScene.CreateObject returned no object for the server-authored standard (outpost one " + (srv != null) + ", plain one " + (srvPlain != null) + "): the prefab hash does not lead to a prefab");
                    return;
                }
                ZNetView view = srv.GetComponent<ZNetView>();
                Piece piece = srv.GetComponent<Piece>();
                WearNTear wnt = srv.GetComponent<WearNTear>();
                OutpostStandard os = srv.GetComponent<OutpostStandard>();
                // Compares with the very ZDO created by Author: CreateObject must attach the
                // object to that ZDO, not make a new one.
                bool onZdo = view != null && view.IsValid() && view.GetZDO() == authored[0];
                // Membership in Piece.s_allPieces shows the Piece ran its wake-up registration,
                // and the painter's mark is checked through ClothPaintable.
                bool woke = piece != null && wnt != null && wnt.m_nview != null && Piece.s_allPieces.Contains(piece) && srv.GetComponent<ClothTint>() != null && srv.GetComponent<ClothPaintable>() != null && os != null;
                Report("authored", onZdo && woke && srv.name.StartsWith(standardDef.Prefab, StringComparison.Ordinal) && view.IsOwner(), "made as the server makes one (no builder, no health key) and woken by ZNetScene.CreateObject: it lives on the ZDO the server authored " + onZdo + ", Piece, WearNTear, ClothTint, OutpostStandard and the painter's mark all woke " + woke + ", this game owns it " + (view != null && view.IsOwner()));
                // No builder: creator 0, not placed by a player; only an admin may paint it
                ClothPaintMark m = srv.GetComponent<ClothPaintMark>();
                // Both the Piece and the painter must see creator 0, since a standard made this
                // way has no builder.
                bool noBuilder = piece.GetCreator() == 0L && !piece.IsPlacedByPlayer() && ClothPainter.Creator(m) == 0L;
                // Player id 0 is refused even though the creator is 0, so an id of 0 never matches
                // a builderless piece.
                bool refusesIdZero = !ClothPainter.MayPaint(m, 0L, false);
                bool refusesStranger = !ClothPainter.MayPaint(m, 7002L, false);
                bool adminPaints = ClothPainter.MayPaint(m, 0L, true);
                Report("creator-zero", noBuilder && refusesIdZero && refusesStranger && adminPaints, "creator " + piece.GetCreator() + " (want 0), placed by a player " + piece.IsPlacedByPlayer() + " (want False); player id 0 may paint it " + !refusesIdZero + " (want False), a stranger " + !refusesStranger + " (want False), an admin " + adminPaints + " (want True); nothing threw");
                // The Health setting, raised by the world level
                float hpMax = Mathf.Max(1f, Configuration.standardHealth != null ? Configuration.standardHealth.Value : 20000f);
                // Adds the world-level bonus on top. With 20000 health, world level 2 and a
                // multiplier of 0.5, the expected value is 20000 + 2 × 0.5 × 20000 = 40000.
                if (Game.m_worldLevel > 0 && Game.instance != null) hpMax += Game.m_worldLevel * Game.instance.m_worldLevelPieceHPMultiplier * hpMax;
                // A missing key reads back as the -1 default, so true means the server's ZDO still
                // has no health value written.
                bool valueFromDonor = Zdo(srv).GetFloat(ZDOVars.s_health, -1f) == -1f;
                // The live health must be within 0.5 of the expected maximum and at full
                // percentage, while the ZDO still carries no health key.
                Report("health", Mathf.Abs(wnt.m_health - hpMax) < 0.5f && wnt.GetHealthPercentage() >= 0.999f && valueFromDonor, "it wakes with " + wnt.m_health.ToString("0.#") + " health (the Health setting, world level " + Game.m_worldLevel + ": want " + hpMax.ToString("0.#") + "), " + (wnt.GetHealthPercentage() * 100f).ToString("0") + "% of it, and the server's ZDO still carries no health key " + valueFromDonor + " (want True)");
                // Own returns the standard's stored colour, so non-null shows the colour came from
                // its own ZDO and not from a binding.
                Report("tint", Shows(srv) == holder && srv.GetComponent<ClothTint>().Own() != null, "the ZDO's OP_tint " + holder + " is what it shows: " + Shows(srv) + " (its own colour stored: " + (srv.GetComponent<ClothTint>().Own() != null) + ")");
                // counted as soon as it exists, and never follows another standard itself
                bool counted = OutpostColours.Standards.Contains(os) && os.IsStanding;
                bool bindsItself = OutpostColours.TryFor(srv.GetComponent<ClothTint>(), out _);
                Report("registry", counted && !bindsItself, "counted by the outpost colours the moment CreateObject returns, before Start: in the registry " + OutpostColours.Standards.Contains(os) + ", standing " + os.IsStanding + "; follows another standard itself " + bindsItself + " (want False)");
                // Read before the colour change, so follow checks both the starting binding and
                // the change.
                bool near1 = Shows(near) == holder;
                bool far1 = Shows(far) == byDefault;
                Zdo(srv).Set(Kit.TintKey, next);
                bool follows = Shows(near) == next && Shows(srv) == next;
                // Restored at once, because the facts and paint checks below expect the first
                // colour.
                Zdo(srv).Set(Kit.TintKey, holder); // back for the facts below
                Report("follow", near1 && far1 && follows, "a tent " + inside.ToString("0.#") + " m from it shows " + holder + ": " + near1 + "; a tent " + (radius + 8f).ToString("0.#") + " m away shows the default " + byDefault + ": " + far1 + "; after the server rewrites OP_tint to " + next + " the tent and the standard show it: " + follows);
                // Every fact the tooltip reads, as the server wrote them, read back from the ZDO
                OutpostFacts facts = os.Facts;
                // The plain standard carries holder keys but no outpost number, so its facts must
                // read as no outpost while keeping the holder id.
                OutpostFacts plain = srvPlain.GetComponent<OutpostStandard>().Facts;
                Report("facts", facts.IsOutpost && facts.Outpost == 7 && facts.HolderPlayer == 7001L && facts.HolderName == "Bjorn <b>the</b> Holder" && facts.Shielded && facts.ShieldWhy == 1 && !plain.IsOutpost && plain.HolderPlayer == 7001L, "read back from the ZDO: outpost " + facts.Outpost + " (want 7), holder " + facts.HolderPlayer + " (want " + 7001L + "), name '" + facts.HolderName + "', shielded " + facts.Shielded + " why " + facts.ShieldWhy + " (want True, 1); the standard with no OP_outpost reads as no outpost: " + !plain.IsOutpost);
                string hoverLines = OutpostStandard.HoverLines(plain, say);
                // The listed holder of a standard that is not an outpost gets no paint rights from
                // being listed.
                bool noOutpostCase = !ClothPainter.MayPaint(srvPlain.GetComponent<ClothPaintMark>(), 7001L, false);
                bool noOutpostDesign = !ClothPainter.WantsAutoDesign(plain, 7001L, "", designText, true, false);
                Report("no-outpost", hoverLines.Length == 0 && noOutpostCase && noOutpostDesign, "holder keys but no OP_outpost: hover lines '" + hoverLines + "' (want none), its listed holder may paint " + !noOutpostCase + " (want False), its design goes up by itself " + !noOutpostDesign + " (want False)");
                const string lineBreak = "\n";
                // The test's holder name contains angle-bracket tags, and the wanted held line
                // uses the name with the brackets removed, as CleanName does.
                string heldLine = "\n" + say("$gmw_outpost_held", "Bjorn bthe/b Holder");
                // The authored facts give shield reason 1, which should pick the taken wording.
                Hover("taken", facts, heldLine + "\n" + say("$gmw_outpost_shield_taken", null));
                Hover("away", new OutpostFacts(7, 7001L, "Mira", true, 2), lineBreak + say("$gmw_outpost_held", "Mira") + "\n" + say("$gmw_outpost_shield_away", null));
                // Reasons 0 and 9 both expect the generic wording, so any reason besides 1 and 2
                // falls back to it.
                Hover("generic0", new OutpostFacts(7, 0L, "Ravens", true, 0), lineBreak + say("$gmw_outpost_held", "Ravens") + "\n" + say("$gmw_outpost_shield_generic", null));
                Hover("generic9", new OutpostFacts(7, 0L, "Ravens", true, 9), lineBreak + say("$gmw_outpost_held", "Ravens") + "\n" + say("$gmw_outpost_shield_generic", null));
                // Not shielded: only the held line, no shield line.
                Hover("open", new OutpostFacts(7, 7001L, "Mira", false, 2), lineBreak + say("$gmw_outpost_held", "Mira"));
                // An empty holder name drops the held line and keeps only the shield line after
                // the break.
                Hover("nameless", new OutpostFacts(7, 0L, "", true, 1), lineBreak + say("$gmw_outpost_shield_taken", null));
                // Outpost number 0 means no lines at all, whatever the other facts say.
                Hover("not-outpost", new OutpostFacts(0, 7001L, "Mira", true, 1), "");
                // A 100-character name is expected to come out cut to 40 characters in the held
                // line.
                Hover("long-name", new OutpostFacts(7, 0L, new string('x', 100), false, 0), lineBreak + say("$gmw_outpost_held", new string('x', 40)));
                // every token the card and the painter's message use has English
                bool noted = new[] { "gmw_outpost_held", "gmw_outpost_shield_taken", "gmw_outpost_shield_away", "gmw_outpost_shield_generic", "gmw_paint_msg_not_holder" }.All(GmwText.English.ContainsKey);
                Report("hover", hoverOk && noted && !OutpostStandard.CleanName("Bjorn <b>the</b> Holder").Contains("<"), "8 situations of the lines under the standard's name" + (hoverOk ? " all as wanted" : cases) + "; the name's angle brackets are cut ('" + OutpostStandard.CleanName("Bjorn <b>the</b> Holder") + "'); every token has English: " + noted);
                // Paint: the holder may paint the standard and the tents in its radius, a stranger may not.
                bool holderOwn = May(srv, 7001L, false);
                bool strangerBefore = !May(srv, 7002L, false);
                bool holderFar = May(near, 7001L, false);
                bool strangerFar = !May(near, 7002L, false);
                bool notTheOutpost = !May(far, 7001L, false);
                bool notIdZero = !May(srv, 0L, false);
                // Clearing the holder id takes paint rights away from the holder on both the
                // standard and the near tent. The id is restored right after, so the next toggle
                // tests one missing key at a time.
                Zdo(srv).Set(Kit.HolderPlayerKey, 0L);
                bool notWithoutHolder = !May(srv, 7001L, false) && !May(near, 7001L, false);
                Zdo(srv).Set(Kit.HolderPlayerKey, 7001L);
                // Setting outpost 0 takes the same rights away while the holder id is present;
                // outpost 7 is restored for the checks below.
                Zdo(srv).Set(Kit.OutpostKey, 0);
                bool notOutpost = !May(srv, 7001L, false) && !May(near, 7001L, false);
                Zdo(srv).Set(Kit.OutpostKey, 7);
                Report("holder-paints", holderOwn && strangerBefore && holderFar && strangerFar && notTheOutpost && notIdZero && notWithoutHolder && notOutpost, "holder paints the standard " + holderOwn + ", a stranger not " + strangerBefore + "; holder paints the tent " + inside.ToString("0.#") + " m away " + holderFar + ", a stranger not " + strangerFar + "; holder not the tent " + (radius + 8f).ToString("0.#") + " m away " + notTheOutpost + "; id 0 not " + notIdZero + "; holder id cleared: neither " + notWithoutHolder + "; OP_outpost cleared: neither " + notOutpost + " (all want True)");
                // ... and a write that is not theirs changes nothing on the ZDO
                uint revBefore = Zdo(far).DataRevision;
                // The stranger is refused first, while the design key is still empty; moving this
                // after the holder's write would break the empty-string check.
                bool refusedStranger = !ClothPainter.WriteDesign(m, view, 7002L, false, designText) && Zdo(srv).GetString(Kit.DesignKey, "") == "";
                bool wroteHolder = ClothPainter.WriteDesign(m, view, 7001L, false, designText) && Zdo(srv).GetString(Kit.DesignKey, "") == designText;
                ZNetView nearView = near.GetComponent<ZNetView>();
                // The holder may write to a tent inside the radius as well, through that tent's
                // own view.
                bool wroteTent = ClothPainter.WriteDesign(near.GetComponent<ClothPaintMark>(), nearView, 7001L, false, designText) && Zdo(near).GetString(Kit.DesignKey, "") == designText;
                bool refusedFar = !ClothPainter.WriteDesign(far.GetComponent<ClothPaintMark>(), far.GetComponent<ZNetView>(), 7001L, false, designText) && Zdo(far).DataRevision == revBefore;
                // An admin with id 0 may write even on the tent outside any outpost.
                bool wroteAdmin = ClothPainter.WriteDesign(far.GetComponent<ClothPaintMark>(), far.GetComponent<ZNetView>(), 0L, true, designText) && Zdo(far).GetString(Kit.DesignKey, "") == designText;
                // Writing an empty design clears the key, leaving the standard without a design
                // for the auto-design checks below.
                bool wroteReset = ClothPainter.WriteDesign(m, view, 7001L, false, "") && Zdo(srv).GetString(Kit.DesignKey, "") == "";
                Report("owner-checks", view.IsOwner() && refusedStranger && wroteHolder && wroteTent && refusedFar && wroteAdmin && wroteReset, "this game owns it " + view.IsOwner() + "; a stranger's request refused " + refusedStranger + "; the holder's written on the standard " + wroteHolder + " and on the near tent " + wroteTent + "; the holder's on the far tent refused " + refusedFar + "; an admin's written " + wroteAdmin + "; the holder's reset taken off " + wroteReset + " (all want True)");
                // ... and with a player builder on the plain standard
                Piece plainPiece = srvPlain.GetComponent<Piece>();
                // The creator is set directly on the Piece to play a player builder and set back
                // to 0 right after, so the other pieces' state stays unchanged.
                plainPiece.m_creator = 555L;
                ClothPaintMark plainMark = srvPlain.GetComponent<ClothPaintMark>();
                // A builder may paint their own piece even though it lists a different holder,
                // while a stranger may not and an admin may.
                bool builderOwn = ClothPainter.MayPaint(plainMark, 555L, false);
                bool builderStranger = !ClothPainter.MayPaint(plainMark, 7002L, false);
                bool builderAdmin = ClothPainter.MayPaint(plainMark, 7002L, true);
                plainPiece.m_creator = 0L;
                Report("builder-rule", builderOwn && builderStranger && builderAdmin, "a builder paints their own standard " + builderOwn + ", a stranger not " + builderStranger + ", an admin does " + builderAdmin + " (all want True)");
                // ... and the standard's own design going up by itself: the holder, with no design on it yet
                bool auto = ClothPainter.WantsAutoDesign(facts, 7001L, "", designText, true, false);
                // Each of the seven calls that follow changes one thing from the passing call:
                // another player, a design already worn, no own design, each of the two flags
                // flipped, no outpost, and player 0 against a guild-only holder.
                bool stops = !ClothPainter.WantsAutoDesign(facts, 7002L, "", designText, true, false)
                    && !ClothPainter.WantsAutoDesign(facts, 7001L, designText, designText, true, false)
                    && !ClothPainter.WantsAutoDesign(facts, 7001L, "", "", true, false)
                    && !ClothPainter.WantsAutoDesign(facts, 7001L, "", designText, false, false)
                    && !ClothPainter.WantsAutoDesign(facts, 7001L, "", designText, true, true)
                    && !ClothPainter.WantsAutoDesign(new OutpostFacts(0, 7001L, "x", false, 0), 7001L, "", designText, true, false)
                    && !ClothPainter.WantsAutoDesign(new OutpostFacts(7, 0L, "Ravens", false, 0), 0L, "", designText, true, false);
                Report("auto-design", auto && stops, "put up when the local player holds it, it wears none, they have their own, no guild, painter on: " + auto + " (want True); each missing condition on its own stops it: " + stops + " (want True)");
            }
            catch (Exception e) { n++; Plugin.Log.LogError("GuildyMcWarface: selftest capture FAIL: threw " + e); }
            finally
            {
                // Objects are destroyed first and the authored ZDOs afterwards, each in its own
                // try, so one failed removal does not keep the rest in place.
                foreach (GameObject go in spawned)
                    try { if (Kit.IsAlive(go)) ZNetScene.instance.Destroy(go); }
                    catch (Exception e) { Plugin.Log.LogError("GuildyMcWarface: selftest capture: removing " + go.name + " threw " + e.Message); }
                // Only ZDOs still known to ZDOMan are destroyed, since destroying an object may
                // already have removed its ZDO.
                foreach (ZDO zdo in authored)
                    try { if (ZDOMan.instance.GetZDO(zdo.m_uid) != null) ZDOMan.instance.DestroyZDO(zdo); }
                    catch (Exception e) { Plugin.Log.LogError("GuildyMcWarface: selftest capture: removing an authored ZDO threw " + e.Message); }
                // As in Outpost, a not-assessed reason replaces the count line.
                if (stopped != null) Plugin.Log.LogInfo(stopped);
                else Plugin.Log.LogInfo("GuildyMcWarface: selftest capture end: " + ok + " of " + n + " checks OK (" + CaptureChecks.Length + " expected)");
            }
        }
    }
}
