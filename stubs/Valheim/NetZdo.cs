// Stand-in for the game Valheim: ZDOs (the networked object data), their ids and their manager.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps networked object data in one in-process manager. CreateNewZDO gives each ZDO an id made of
/// the session id and a rising counter, makes this session its owner and indexes it. DestroyZDO
/// removes it and sets its id to None, which is what IsValid checks. Each ZDO holds typed values
/// keyed by stable name hashes, and a Set that changes a value raises DataRevision while an
/// unchanged one does not. ShutDown on the current manager clears its ZDOs and zeroes the session
/// id, so IsOwner then answers false.
/// </summary>
public struct ZDOID : IEquatable<ZDOID>, IComparable<ZDOID>
{
    public static readonly ZDOID None = default(ZDOID);

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public long UserID { get; }

    public uint ID { get; }

    public bool IsNone()
    {
        return UserID == 0L && ID == 0u;
    }

    public int CompareTo(ZDOID other)
    {
        int byUser = UserID.CompareTo(other.UserID);
        return byUser != 0 ? byUser : ID.CompareTo(other.ID);
    }

    public bool Equals(ZDOID other)
    {
        return UserID == other.UserID && ID == other.ID;
    }

    public override bool Equals(object obj)
    {
        return obj is ZDOID other && Equals(other);
    }

    public override int GetHashCode()
    {
        return UserID.GetHashCode() ^ ID.GetHashCode();
    }
}

public class ZDO
{
    public enum ObjectType
    {
        Default
    }

    public ZDOID m_uid;
    private int m_prefab;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private long m_owner;
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

    public bool Persistent { get; set; }

    public bool Distant { get; set; }

    public ObjectType Type { get; set; }

    public uint DataRevision { get; private set; }

    public bool IsValid()
    {
        return !m_uid.IsNone();
    }

    public int GetPrefab()
    {
        return m_prefab;
    }

    public void SetPrefab(int prefab)
    {
        m_prefab = prefab;
    }

    public Vector3 GetPosition()
    {
        return m_position;
    }

    public void SetPosition(Vector3 position)
    {
        m_position = position;
    }

    public Quaternion GetRotation()
    {
        return m_rotation;
    }

    public void SetRotation(Quaternion rotation)
    {
        m_rotation = rotation;
    }

    public long GetOwner()
    {
        return m_owner;
    }

    public void SetOwner(long owner)
    {
        m_owner = owner;
    }

    public bool IsOwner()
    {
        return m_owner != 0L && m_owner == ZDOMan.GetSessionID();
    }

    public void Set(string name, string value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(string name, int value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(string name, long value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(int hash, string value)
    {
        Store(m_strings, hash, value ?? "");
    }

    public void Set(int hash, int value)
    {
        Store(m_ints, hash, value);
    }

    public void Set(int hash, long value)
    {
        Store(m_longs, hash, value);
    }

    public void Set(int hash, float value)
    {
        Store(m_floats, hash, value);
    }

    public string GetString(string name, string defaultValue = "")
    {
        return GetString(name.GetStableHashCode(), defaultValue);
    }

    public int GetInt(string name, int defaultValue = 0)
    {
        return GetInt(name.GetStableHashCode(), defaultValue);
    }

    public long GetLong(string name, long defaultValue = 0L)
    {
        return GetLong(name.GetStableHashCode(), defaultValue);
    }

    public string GetString(int hash, string defaultValue = "")
    {
        return Read(m_strings, hash, defaultValue);
    }

    public int GetInt(int hash, int defaultValue = 0)
    {
        return Read(m_ints, hash, defaultValue);
    }

    public long GetLong(int hash, long defaultValue = 0L)
    {
        return Read(m_longs, hash, defaultValue);
    }

    public float GetFloat(int hash, float defaultValue = 0f)
    {
        return Read(m_floats, hash, defaultValue);
    }

    private void Store<T>(Dictionary<int, T> values, int hash, T value)
    {
        if (values.TryGetValue(hash, out T old) && EqualityComparer<T>.Default.Equals(old, value))
        {
            return;
        }
        values[hash] = value;
        DataRevision++;
    }

    private static T Read<T>(Dictionary<int, T> values, int hash, T defaultValue)
    {
        return values.TryGetValue(hash, out T value) ? value : defaultValue;
    }
}

public class ZDOMan
{
    public static ZDOMan instance;
    private static long s_sessionID;
    private readonly Dictionary<ZDOID, ZDO> m_objects = new Dictionary<ZDOID, ZDO>();
    private uint m_nextUid = 1u;

    public ZDOMan(long sessionID)
    {
        instance = this;
        s_sessionID = sessionID;
    }

    public static long GetSessionID()
    {
        return s_sessionID;
    }

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        ZDO zdo = new ZDO();
        zdo.m_uid = new ZDOID(s_sessionID, m_nextUid++);
        zdo.SetPrefab(prefabHash);
        zdo.SetPosition(position);
        zdo.SetOwner(s_sessionID);
        m_objects.Add(zdo.m_uid, zdo);
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        return m_objects.TryGetValue(id, out ZDO zdo) ? zdo : null;
    }

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null || !m_objects.Remove(zdo.m_uid))
        {
            return;
        }
        zdo.m_uid = ZDOID.None;
    }

    public void SetDirtySector(ZDO zdo)
    {
        // One peer in this process: there is no other side to send the sector to.
    }

    internal void ShutDown()
    {
        m_objects.Clear();
        if (instance == this)
        {
            instance = null;
            s_sessionID = 0L;
        }
    }
}

public static class ZDOVars
{
    public static readonly int s_state = "state".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_playerID = "playerID".GetStableHashCode();
    public static readonly int s_playerName = "playerName".GetStableHashCode();
    public static readonly int s_owner = "owner".GetStableHashCode();
    public static readonly int s_ownerName = "ownerName".GetStableHashCode();
    public static readonly int s_fuel = "fuel".GetStableHashCode();
}
