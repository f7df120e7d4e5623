// Stand-in for the game Valheim: ZNetView, the link between an object and its ZDO, with its RPCs.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    internal static ZDO s_nextZDO;

    private ZDO m_zdo;
    private readonly Dictionary<int, Action<long, object[]>> m_functions = new Dictionary<int, Action<long, object[]>>();

    private void Awake()
    {
        if (s_nextZDO != null)
        {
            m_zdo = s_nextZDO;
            s_nextZDO = null;
            return;
        }
        if (ZDOMan.instance == null)
        {
            return;
        }
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
        m_zdo.SetRotation(transform.rotation);
    }

    public bool IsValid()
    {
        return m_zdo != null && m_zdo.IsValid();
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }

    public bool IsOwner()
    {
        return IsValid() && m_zdo.IsOwner();
    }

    internal void ResetZDO()
    {
        m_zdo = null;
    }

    public void Register(string name, Action<long> f)
    {
        m_functions.Add(name.GetStableHashCode(), (sender, args) => f(sender));
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions.Add(name.GetStableHashCode(), (sender, args) => f(sender, (T)args[0]));
    }

    // The RPC goes to the ZDO's owner; the only peer in this process is this one, so it runs here
    // when this session owns the ZDO and is lost otherwise.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!IsValid() || !m_zdo.IsOwner())
        {
            return;
        }
        if (m_functions.TryGetValue(method.GetStableHashCode(), out Action<long, object[]> f))
        {
            f(ZDOMan.GetSessionID(), parameters);
        }
    }
}
