// Stand-in for the game Valheim: ZNet, this process's network session (a client, or with no
// graphics device a dedicated server, which is the host), with the host's admin list.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ZNet : MonoBehaviour
{
    public struct CrossNetworkUserInfo
    {
        public string m_id;
    }

    public struct PlayerInfo
    {
        public ZDOID m_characterID;
        public CrossNetworkUserInfo m_userInfo;
    }

    public static ZNet instance;

    // The host's admin list (platform user ids) and this process's own user id.
    internal static readonly List<string> s_adminList = new List<string>();
    internal static readonly string s_localUserId = "Local_" + Environment.UserName;

    private bool m_dedicated;

    private void Awake()
    {
        instance = this;
        m_dedicated = SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;
        new ZDOMan(new System.Random().NextInt64(1L, long.MaxValue));
    }

    private void OnDestroy()
    {
        if (ZDOMan.instance != null)
        {
            ZDOMan.instance.ShutDown();
        }
        if (instance == this)
        {
            instance = null;
        }
    }

    public bool IsServer()
    {
        return m_dedicated;
    }

    public bool PlayerIsAdmin(string userId)
    {
        return s_adminList.Contains(userId);
    }

    public bool LocalPlayerIsAdminOrHost()
    {
        return IsServer() || PlayerIsAdmin(s_localUserId);
    }

    // The players in the session: on a client, its own player; a dedicated server has no peers.
    public List<PlayerInfo> GetPlayerList()
    {
        List<PlayerInfo> players = new List<PlayerInfo>();
        Player player = Player.m_localPlayer;
        ZNetView view = player != null ? player.GetComponent<ZNetView>() : null;
        if (view != null && view.IsValid())
        {
            PlayerInfo info = new PlayerInfo();
            info.m_characterID = view.GetZDO().m_uid;
            info.m_userInfo.m_id = s_localUserId;
            players.Add(info);
        }
        return players;
    }
}
