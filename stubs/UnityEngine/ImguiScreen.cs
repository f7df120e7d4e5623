// Stand-in for the Unity engine: the screen size (1920x1080 unless StandIn sets another).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }
}
