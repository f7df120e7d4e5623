// Stand-in for the game Valheim: Piece, WearNTear, HitData, PieceTable and CraftingStation, the build pieces.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc = 0,
        Crafting = 1,
        BuildingWorkbench = 2,
        BuildingStonecutter = 3,
        Furniture = 4,
        Max = 5,
        All = 100
    }

    [Flags]
    public enum UsageTagFlags
    {
        Structure = 1,
        Wall = 2,
        Roof = 4,
        Door = 8,
        Defense = 16,
        Furniture = 32,
        Storage = 64,
        Fire = 128,
        Decoration = 256,
        Stationary = 512
    }

    public enum ComfortGroup
    {
        None,
        Fire,
        Bed,
        Banner
    }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    public static readonly List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_enabled = true;
    public string m_dlc = "";
    public PieceCategory m_category;
    public UsageTagFlags m_usage;
    public bool m_isUpgrade;
    public bool m_canRotate = true;
    public bool m_clipGround;
    public bool m_noInWater;
    public int m_comfort;
    public ComfortGroup m_comfortGroup;
    public GameObject m_comfortObject;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    [NonSerialized]
    public long m_creator;

    private ZNetView m_nview;

    private void Awake()
    {
        s_allPieces.Add(this);
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            m_creator = m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L);
        }
    }

    private void OnDestroy()
    {
        s_allPieces.Remove(this);
    }

    public long GetCreator()
    {
        return m_creator;
    }

    public bool IsPlacedByPlayer()
    {
        return GetCreator() != 0L;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        m_creator = uid;
        if (m_nview != null && m_nview.IsOwner())
        {
            m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
        }
    }

    // Each requirement's items land where the piece stands, one stack per requirement.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropResources()
    {
        if (m_resources == null)
        {
            return;
        }
        foreach (Requirement requirement in m_resources)
        {
            if (requirement == null || requirement.m_resItem == null || !requirement.m_recover || requirement.m_amount <= 0)
            {
                continue;
            }
            GameObject drop = Instantiate(requirement.m_resItem.gameObject, transform.position, Quaternion.identity);
            drop.GetComponent<ItemDrop>().m_itemData.m_stack = requirement.m_amount;
        }
    }
}

public class WearNTear : MonoBehaviour
{
    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public GameObject m_wet;
    public GameObject m_snow;
    public GameObject m_snowWorn;
    public GameObject m_snowBroken;
    public GameObject[] m_fragmentRoots;
    public List<Renderer> m_nonSolidRenderers = new List<Renderer>();
    public Vector3 m_comOffset;
    public float m_roofCheckOffset;
    public bool m_noRoofWear;
    public bool m_burnable = true;
    public bool m_supports = true;
    public float m_health = 100f;
    public HitData.DamageModifiers m_damages;
    [NonSerialized]
    public ZNetView m_nview;

    private Piece m_piece;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        if (Game.instance != null)
        {
            m_health += Game.m_worldLevel * Game.instance.m_worldLevelPieceHPMultiplier * m_health;
        }
    }

    public float GetHealthPercentage()
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return 1f;
        }
        return Mathf.Clamp01(m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) / m_health);
    }

    // A player taking the piece down: its cost comes back and it goes.
    public void Remove()
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        if (m_piece != null)
        {
            m_piece.DropResources();
        }
        ZNetScene.instance.Destroy(gameObject);
    }
}

public class HitData
{
    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune
    }

    [Serializable]
    public struct DamageModifiers
    {
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
        public DamageModifier m_fire;
        public DamageModifier m_frost;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public List<Piece.PieceCategory> m_categories = new List<Piece.PieceCategory>();
    public List<string> m_categoryLabels = new List<string>();
}

/// <summary>
/// CraftingStation has an empty body in this stub, unlike the game's class, which carries the
/// station's name and build range.
/// </summary>
public class CraftingStation : MonoBehaviour
{
}
