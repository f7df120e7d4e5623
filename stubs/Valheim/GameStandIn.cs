// Stand-in for the game Valheim: the stand-in's own controls (none of the game's API) - bringing up the main scene and acting as the player.
using System.Collections.Generic;
using UnityEngine;

public static class ValheimStandIn
{
    // The local player made by LoadMainScene on a client.
    public static long PlayerId = 1L;
    public static string PlayerName = "Player";

    // Every message the players were shown, localized, oldest first.
    public static readonly List<string> Messages = new List<string>();

    // The host's admin list (user ids) and this process's own user id.
    public static List<string> AdminIds
    {
        get { return ZNet.s_adminList; }
    }

    public static string LocalUserId
    {
        get { return ZNet.s_localUserId; }
    }

    // The game's main scene, in the game's order; a dedicated server runs without graphics and
    // has no local player.
    public static void LoadMainScene(bool dedicated)
    {
        StandIn.Headless = dedicated;
        Localization.Initialize();
        new GameObject("_NetworkManager").AddComponent<ZNet>();
        new GameObject("_ObjectDB").AddComponent<ObjectDB>();
        new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        new GameObject("_GameMain").AddComponent<Game>();
        new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
        new GameObject("_Hud").AddComponent<Hud>();
        new GameObject("_GameCamera").AddComponent<GameCamera>();
        new GameObject("_Menu").AddComponent<Menu>();
        new GameObject("_InventoryGui").AddComponent<InventoryGui>();
        new GameObject("_Minimap").AddComponent<Minimap>();
        if (dedicated)
        {
            return;
        }
        GameObject go = new GameObject("Player");
        go.SetActive(false);
        go.AddComponent<ZNetView>();
        Player player = go.AddComponent<Player>();
        go.AddComponent<PlayerController>();
        player.m_playerID = PlayerId;
        player.m_playerName = PlayerName;
        Player.m_localPlayer = player;
        go.SetActive(true);
    }

    // A player building the prefab there.
    public static GameObject Place(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject go = Object.Instantiate(prefab, position, rotation);
        Piece piece = go.GetComponent<Piece>();
        if (piece != null)
        {
            piece.SetCreator(Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L);
        }
        return go;
    }

    // A player taking the piece down.
    public static void TakeDown(GameObject piece)
    {
        WearNTear wear = piece.GetComponent<WearNTear>();
        if (wear != null)
        {
            wear.Remove();
        }
    }

    public static void Hover(GameObject go)
    {
        Player.m_localPlayer.m_hovering = go;
    }

    public static string HoverText()
    {
        GameObject hovering = Player.m_localPlayer != null ? Player.m_localPlayer.GetHoverObject() : null;
        Hoverable hoverable = hovering != null ? hovering.GetComponentInParent<Hoverable>() : null;
        return hoverable != null ? hoverable.GetHoverText() : "";
    }
}
