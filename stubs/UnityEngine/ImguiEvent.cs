// Stand-in for the Unity engine: IMGUI events (Event, EventType).
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        KeyDown = 4,
        Repaint = 7,
        Layout = 8,
        Used = 12,
    }

    public sealed class Event
    {
        internal Event(EventType type)
        {
            this.type = type;
        }

        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }

        // The mouse in the coordinates of the current window, area or scroll view.
        public Vector2 mousePosition => new Vector2(GuiFrame.MouseX - GuiFrame.Current.OriginX, GuiFrame.MouseY - GuiFrame.Current.OriginY);

        public void Use()
        {
            type = EventType.Used;
        }
    }
}
