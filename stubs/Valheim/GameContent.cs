// Stand-in for the game Valheim: the vanilla prefabs (pieces and items) that the scene and the object database hold.
using System.Collections.Generic;
using UnityEngine;

internal static class VanillaContent
{
    private static GameObject s_holder;
    private static readonly List<GameObject> s_pieces = new List<GameObject>();
    private static readonly List<GameObject> s_items = new List<GameObject>();
    private static readonly Dictionary<string, ItemDrop> s_itemByName = new Dictionary<string, ItemDrop>();

    internal static void FillScene(ZNetScene scene)
    {
        Build();
        foreach (GameObject prefab in s_pieces)
        {
            if (!scene.m_prefabs.Contains(prefab))
            {
                scene.m_prefabs.Add(prefab);
            }
        }
        foreach (GameObject prefab in s_items)
        {
            if (!scene.m_prefabs.Contains(prefab))
            {
                scene.m_prefabs.Add(prefab);
            }
        }
    }

    internal static void FillObjectDB(ObjectDB db)
    {
        Build();
        foreach (GameObject item in s_items)
        {
            if (!db.m_items.Contains(item))
            {
                db.m_items.Add(item);
            }
        }
    }

    // Built once, under an inactive holder kept across loads, so the prefabs never wake.
    private static void Build()
    {
        if (s_holder != null)
        {
            return;
        }
        s_holder = new GameObject("_VanillaPrefabs");
        s_holder.SetActive(false);
        Object.DontDestroyOnLoad(s_holder);
        s_pieces.Clear();
        s_items.Clear();
        s_itemByName.Clear();

        foreach (string name in new[] { "Wood", "RoundLog", "Iron", "LeatherScraps", "TrophyDraugrElite", "IronNails", "Resin", "DeerHide", "Coal" })
        {
            Item(name);
        }

        GameObject workbench = MakePiece("piece_workbench", "$piece_workbench", Piece.PieceCategory.Crafting, 1000f, null, "Wood:10");
        workbench.AddComponent<CraftingStation>();
        Child(workbench, "PlayerBase", false, true);
        CraftingStation station = workbench.GetComponent<CraftingStation>();

        MakePiece("stake_wall", "$piece_stakewall", Piece.PieceCategory.BuildingWorkbench, 400f, station, "Wood:4");
        MakePiece("wood_floor", "$piece_woodfloor", Piece.PieceCategory.BuildingWorkbench, 200f, station, "Wood:1");
        MakePiece("wood_roof", "$piece_woodroof", Piece.PieceCategory.BuildingWorkbench, 200f, station, "Wood:2");

        GameObject gate = MakePiece("wood_gate", "$piece_woodgate", Piece.PieceCategory.BuildingWorkbench, 400f, station, "Wood:10");
        gate.AddComponent<BoxCollider>();
        gate.AddComponent<Door>().m_name = "$piece_woodgate";
        gate.AddComponent<Animator>();

        GameObject bed = MakePiece("bed", "$piece_bed", Piece.PieceCategory.Furniture, 200f, station, "Wood:8");
        Comfort(bed, 1, Piece.ComfortGroup.Bed);
        Bed bedPart = bed.AddComponent<Bed>();
        bedPart.m_spawnPoint = Child(bed, "spawnpoint", false, false).transform;
        bedPart.m_spawnPoint.localPosition = new Vector3(0f, 0.5f, 0f);
        Child(bed, "PlayerBase", false, true);

        GameObject chest = MakePiece("piece_chest", "$piece_chest", Piece.PieceCategory.Furniture, 400f, station, "Wood:10");
        Container container = chest.AddComponent<Container>();
        container.m_name = "$piece_chest";
        container.m_width = 5;
        container.m_height = 2;
        container.m_open = Child(chest, "open", true, false);
        container.m_open.SetActive(false);
        container.m_closed = Child(chest, "closed", true, false);

        MakePiece("sign_notext", "$piece_sign", Piece.PieceCategory.Furniture, 100f, station, "Wood:1");

        GameObject brazier = MakePiece("piece_brazierfloor01", "$piece_brazierfloor01", Piece.PieceCategory.Furniture, 200f, station, "Iron:2,Coal:2");
        Comfort(brazier, 1, Piece.ComfortGroup.Fire);
        Fireplace fire = brazier.AddComponent<Fireplace>();
        fire.m_name = "$piece_brazierfloor01";
        fire.m_enabledObject = Child(brazier, "_enabled", false, false);
        fire.m_enabledObjectHigh = Child(brazier, "_enabled_high", false, false);
        fire.m_enabledObjectLow = Child(brazier, "_enabled_low", false, false);
        fire.m_fuelItem = s_itemByName["Coal"];
        fire.m_maxFuel = 5f;
        fire.m_startFuel = 1f;
        fire.m_secPerFuel = 5000f;
        fire.m_coverCheckOffset = 0.5f;
        Child(brazier, "PlayerBase", false, true);

        GameObject banner = MakePiece("piece_banner01", "$piece_banner01", Piece.PieceCategory.Furniture, 100f, station, "Wood:2,LeatherScraps:2");
        Comfort(banner, 1, Piece.ComfortGroup.Banner);

        // The hammer and its build table, listing every piece above.
        GameObject tableObject = Prefab("_HammerPieceTable");
        PieceTable table = tableObject.AddComponent<PieceTable>();
        table.m_pieces.AddRange(s_pieces);
        table.m_categories.AddRange(new[] { Piece.PieceCategory.Misc, Piece.PieceCategory.Crafting, Piece.PieceCategory.BuildingWorkbench, Piece.PieceCategory.BuildingStonecutter, Piece.PieceCategory.Furniture });
        table.m_categoryLabels.AddRange(new[] { "$hud_misc", "$hud_crafting", "$hud_building", "$hud_stonecutter", "$hud_furniture" });
        Item("Hammer").m_itemData.m_shared.m_buildPieces = table;
    }

    private static GameObject Prefab(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(s_holder.transform, false);
        return go;
    }

    private static ItemDrop Item(string name)
    {
        GameObject go = Prefab(name);
        go.AddComponent<ZNetView>();
        go.AddComponent<BoxCollider>();
        ItemDrop drop = go.AddComponent<ItemDrop>();
        s_items.Add(go);
        s_itemByName[name] = drop;
        return drop;
    }

    // A piece as the game ships it: ZNetView, Piece and WearNTear on the root, a new, worn and
    // broken look and a collider under it.
    private static GameObject MakePiece(string name, string token, Piece.PieceCategory category, float health, CraftingStation station, string cost)
    {
        GameObject go = Prefab(name);
        go.AddComponent<ZNetView>();
        Piece piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_description = token + "_description";
        piece.m_category = category;
        piece.m_craftingStation = station;
        List<Piece.Requirement> requirements = new List<Piece.Requirement>();
        foreach (string entry in cost.Split(','))
        {
            string[] parts = entry.Split(':');
            requirements.Add(new Piece.Requirement { m_resItem = s_itemByName[parts[0]], m_amount = int.Parse(parts[1]), m_recover = true });
        }
        piece.m_resources = requirements.ToArray();
        WearNTear wear = go.AddComponent<WearNTear>();
        wear.m_health = health;
        wear.m_new = Child(go, "new", true, false);
        wear.m_worn = Child(go, "worn", true, false);
        wear.m_broken = Child(go, "broken", true, false);
        wear.m_worn.SetActive(false);
        wear.m_broken.SetActive(false);
        wear.m_damages.m_chop = HitData.DamageModifier.Weak;
        wear.m_damages.m_pierce = HitData.DamageModifier.Immune;
        wear.m_damages.m_fire = HitData.DamageModifier.Weak;
        wear.m_damages.m_frost = HitData.DamageModifier.Resistant;
        Child(go, "collider", false, false).AddComponent<BoxCollider>();
        s_pieces.Add(go);
        return go;
    }

    private static void Comfort(GameObject go, int comfort, Piece.ComfortGroup group)
    {
        Piece piece = go.GetComponent<Piece>();
        piece.m_comfort = comfort;
        piece.m_comfortGroup = group;
    }

    private static GameObject Child(GameObject parent, string name, bool look, bool trigger)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        if (look)
        {
            // These empty meshes stand in for the models the game's prefabs carry, so the pieces
            // have a look object but draw nothing.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = parent.name + "_" + name };
            go.AddComponent<MeshRenderer>();
        }
        if (trigger)
        {
            go.AddComponent<BoxCollider>().isTrigger = true;
        }
        return go;
    }
}
