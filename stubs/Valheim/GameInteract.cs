// Stand-in for the game Valheim: the things a player hovers and uses (Door, Bed, Container, Fireplace) and AutoJumpLedge.
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();

    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

public class Door : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "door";
    [System.NonSerialized]
    public Animator m_animator;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_animator = GetComponentInChildren<Animator>(true);
    }

    public string GetHoverText()
    {
        bool shut = m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetInt(ZDOVars.s_state, 0) == 0;
        return Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] " + (shut ? "$piece_door_open" : "$piece_door_close"));
    }

    public string GetHoverName()
    {
        return m_name;
    }

    // A shut door opens to the side the user stands on (1 in front, -1 behind); an open one shuts.
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || m_nview == null || !m_nview.IsValid())
        {
            return false;
        }
        ZDO zdo = m_nview.GetZDO();
        int state = 0;
        if (zdo.GetInt(ZDOVars.s_state, 0) == 0)
        {
            float side = Vector3.Dot(character.transform.position - transform.position, transform.forward);
            state = side >= 0f ? 1 : -1;
        }
        zdo.Set(ZDOVars.s_state, state);
        return true;
    }
}

public class Bed : MonoBehaviour, Hoverable, Interactable
{
    public Transform m_spawnPoint;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public Vector3 GetSpawnPoint()
    {
        return m_spawnPoint.position;
    }

    private long GetOwner()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_owner, 0L) : 0L;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string owner = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_ownerName, "") : "";
        return Localization.instance.Localize(GetHoverName() + " ( " + (owner.Length > 0 ? owner : "$piece_bed_unclaimed") + " )\n[<color=yellow><b>$KEY_Use</b></color>] $piece_bed_setspawn");
    }

    public string GetHoverName()
    {
        return "$piece_bed";
    }

    // Using the bed makes it the user's spawn point.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool repeat, bool alt)
    {
        Player player = human as Player;
        if (repeat || player == null || m_nview == null || !m_nview.IsValid())
        {
            return false;
        }
        // This only claims the bed and sets the spawn point, unlike the game's bed, which can also
        // put its owner to sleep at night.
        if (GetOwner() != player.GetPlayerID())
        {
            m_nview.GetZDO().Set(ZDOVars.s_owner, player.GetPlayerID());
            m_nview.GetZDO().Set(ZDOVars.s_ownerName, player.GetPlayerName());
        }
        player.Message(MessageHud.MessageType.Center, "$msg_spawnpointset");
        return true;
    }
}

public class Container : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public GameObject m_open;
    public GameObject m_closed;

    private Inventory m_inventory;

    private void Awake()
    {
        m_inventory = new Inventory(m_width, m_height);
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_container_open");
    }

    public string GetHoverName()
    {
        return m_name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || InventoryGui.instance == null)
        {
            return false;
        }
        InventoryGui.instance.Show(this);
        return true;
    }
}

// Burns its fuel (kept on the ZDO) and shows its flame children while it burns.
public class Fireplace : MonoBehaviour
{
    public string m_name = "Fire";
    public float m_coverCheckOffset = 0.5f;
    public GameObject m_enabledObject;
    public GameObject m_enabledObjectLow;
    public GameObject m_enabledObjectHigh;
    public ItemDrop m_fuelItem;
    public float m_maxFuel = 10f;
    public float m_startFuel = 3f;
    public float m_secPerFuel = 3f;
    [System.NonSerialized]
    public ZNetView m_nview;

    private const float Every = 2f;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsOwner() && m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, -1f) < 0f)
        {
            m_nview.GetZDO().Set(ZDOVars.s_fuel, m_startFuel);
        }
        Show();
        InvokeRepeating("Burn", Every, Every);
    }

    private float GetFuel()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f) : 0f;
    }

    public bool IsBurning()
    {
        return GetFuel() > 0f;
    }

    private void Burn()
    {
        if (m_nview != null && m_nview.IsOwner() && IsBurning())
        {
            m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Max(0f, GetFuel() - Every / m_secPerFuel));
        }
        Show();
    }

    private void Show()
    {
        bool burning = IsBurning();
        bool high = GetFuel() > m_maxFuel * 0.5f;
        if (m_enabledObject != null)
        {
            m_enabledObject.SetActive(burning);
        }
        if (m_enabledObjectHigh != null)
        {
            m_enabledObjectHigh.SetActive(burning && high);
        }
        if (m_enabledObjectLow != null)
        {
            m_enabledObjectLow.SetActive(burning && !high);
        }
    }
}

public class AutoJumpLedge : MonoBehaviour
{
    public bool m_forwardOnly = true;
    public float m_upVel = 1f;
    public float m_forwardVel = 1f;
}
