// Stand-in for the game Valheim: Character, Humanoid, Player (the local player) and PlayerController.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 25f;

    public bool IsDead()
    {
        return m_health <= 0f;
    }
}

public class Humanoid : Character
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    private static readonly List<Player> s_players = new List<Player>();

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public bool m_inCutscene;
    // The pieces the player can build: the enabled ones of every build table the items offer.
    [NonSerialized]
    public List<Piece> m_knownPieces = new List<Piece>();

    internal long m_playerID;
    internal string m_playerName = "";
    internal GameObject m_hovering;

    private ZNetView m_nview;

    private void Awake()
    {
        s_players.Add(this);
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsOwner())
        {
            m_nview.GetZDO().Set(ZDOVars.s_playerID, m_playerID);
            m_nview.GetZDO().Set(ZDOVars.s_playerName, m_playerName);
        }
    }

    private void Start()
    {
        UpdateKnownRecipesList();
    }

    private void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    // Use (E) on what the player hovers; with the alt key (left shift) held it is the alt-use.
    private void Update()
    {
        if (this != m_localPlayer || !Input.GetKeyDown(KeyCode.E) || !TakeInput() || m_hovering == null)
        {
            return;
        }
        Interactable target = m_hovering.GetComponentInParent<Interactable>();
        if (target != null)
        {
            target.Interact(this, false, Input.GetKey(KeyCode.LeftShift));
        }
    }

    public static List<Player> GetAllPlayers()
    {
        return s_players;
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public string GetPlayerName()
    {
        return m_playerName;
    }

    public bool InCutscene()
    {
        return m_inCutscene;
    }

    public GameObject GetHoverObject()
    {
        return m_hovering;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        // Unlike the game's check, this ignores m_inCutscene as well as chat and console input.
        // Only death, the pause menu, an open container and the large map block input here.
        return !IsDead() && !Menu.IsVisible() && !InventoryGui.IsVisible() && !Minimap.IsOpen();
    }

    // Shown localized; the stand-in keeps each message and writes it to the console.
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool priority = false)
    {
        string text = Localization.instance != null ? Localization.instance.Localize(msg) : msg;
        if (amount > 1)
        {
            text += " x" + amount;
        }
        ValheimStandIn.Messages.Add(text);
        Console.WriteLine("[Message:" + type + "] " + text);
    }

    public void UpdateKnownRecipesList()
    {
        m_knownPieces.Clear();
        if (ObjectDB.instance == null)
        {
            return;
        }
        foreach (GameObject item in ObjectDB.instance.m_items)
        {
            ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
            PieceTable table = drop != null ? drop.m_itemData.m_shared.m_buildPieces : null;
            if (table == null)
            {
                continue;
            }
            foreach (GameObject prefab in table.m_pieces)
            {
                Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (piece != null && piece.m_enabled && !m_knownPieces.Contains(piece))
                {
                    m_knownPieces.Add(piece);
                }
            }
        }
    }
}

public class PlayerController : MonoBehaviour
{
    private Player m_character;

    private void Awake()
    {
        m_character = GetComponent<Player>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        return m_character != null && m_character == Player.m_localPlayer && m_character.TakeInput();
    }
}
