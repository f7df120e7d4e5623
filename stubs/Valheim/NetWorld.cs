// Stand-in for the game Valheim: Game (the running world) and ZoneSystem (its zones).
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;

    public float m_worldLevelPieceHPMultiplier = 1f;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
