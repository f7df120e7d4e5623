// Stand-in for the game Valheim: ZInput, the game's input layer over Unity's Input.
using System.Runtime.CompilerServices;
using UnityEngine;

public static class ZInput
{
    // The stand-in has no gamepad: these stay as the host sets them.
    internal static bool s_gamepadActive;
    internal static bool s_nonClassicFunctionality;

    public static bool IsGamepadActive()
    {
        return s_gamepadActive;
    }

    public static bool IsNonClassicFunctionality()
    {
        return s_nonClassicFunctionality;
    }

    public static float GetMouseScrollWheel()
    {
        return Internal_GetMouseScrollWheel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float Internal_GetMouseScrollWheel()
    {
        return Input.mouseScrollDelta.y;
    }
}
