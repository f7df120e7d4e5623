// Stand-in for the game Valheim: the screens (Hud, Menu, InventoryGui, Minimap, MessageHud) and GameCamera's mouse capture.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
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

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

// The pause menu: Esc shows it, Esc again hides it; an open inventory takes the Esc first.
public class Menu : MonoBehaviour
{
    public static Menu instance;

    private bool m_visible;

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

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }
        if (m_visible)
        {
            Hide();
        }
        else if (InventoryGui.IsVisible())
        {
            InventoryGui.instance.Hide();
        }
        else
        {
            Show();
        }
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show()
    {
        m_visible = true;
    }

    public void Hide()
    {
        m_visible = false;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    private Container m_currentContainer;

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

    public static bool IsVisible()
    {
        return instance != null && instance.m_currentContainer != null;
    }

    public void Show(Container container)
    {
        m_currentContainer = container;
    }

    public void Hide()
    {
        m_currentContainer = null;
    }
}

// The map: M opens and closes the large map.
public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    private bool m_open;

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

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            m_open = !m_open;
        }
    }

    public static bool IsOpen()
    {
        return instance != null && instance.m_open;
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    // The wheel zooms the camera between these distances from the player.
    public float m_distance = 4f;
    public float m_minDistance = 1f;
    public float m_maxDistance = 6f;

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

    private void LateUpdate()
    {
        m_distance = Mathf.Clamp(m_distance - ZInput.GetMouseScrollWheel(), m_minDistance, m_maxDistance);
        UpdateMouseCapture();
    }

    // The cursor is captured while the local player takes input, and free otherwise.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMouseCapture()
    {
        Player player = Player.m_localPlayer;
        bool capture = player != null && player.TakeInput();
        Cursor.lockState = capture ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !capture;
    }
}
