using HarmonyLib;
using UnityEngine;

namespace GuildyMcWarface
{
    /// <summary>Patches:
    ///  1. hover text: a paintable bed or container gets the paint hint for a
    ///     player who may paint it;
    ///  2. alt-use: the Bed.Interact / Container.Interact prefixes open the
    ///     palette on the alt press instead of the vanilla action;
    ///  3. input: while open the local player takes no input (wheel, click, zoom),
    ///     the cursor stays free, and Menu.Show cannot open until the window is
    ///     closed and the frame of the Esc press has passed.</summary>
    [HarmonyPatch]
    public static class PainterPatches
    {
        [HarmonyPatch(typeof(Bed), nameof(Bed.Interact))]
        [HarmonyPrefix]
        public static bool Bed_Interact_Prefix(Bed __instance, Humanoid human, bool repeat, bool alt, ref bool __result)
        {
            if (!alt || repeat || __instance == null) return true;
            var mark = __instance.GetComponent<ClothPaintMark>();
            if (mark == null) return true;
            if (!ClothPainter.LocalMayPaint(mark)) return true;
            ClothPainter.TryOpen(mark, human);
            __result = false;
            return false;
        }

        [HarmonyPatch(typeof(Container), nameof(Container.Interact))]
        [HarmonyPrefix]
        public static bool Container_Interact_Prefix(Container __instance, Humanoid character, bool hold, bool alt, ref bool __result)
        {
            if (!alt || hold || __instance == null) return true;
            var mark = __instance.GetComponent<ClothPaintMark>();
            if (mark == null) return true;
            if (!ClothPainter.LocalMayPaint(mark)) return true;
            ClothPainter.TryOpen(mark, character);
            __result = false;
            return false;
        }

        /// <summary>Adds the paint hint to a paintable bed's hover text.</summary>
        [HarmonyPatch(typeof(Bed), nameof(Bed.GetHoverText))]
        [HarmonyPostfix]
        public static void Bed_GetHoverText_Postfix(Bed __instance, ref string __result) => AddAltHint(__instance, ref __result);

        /// <summary>Adds the paint hint to a paintable container's hover text.</summary>
        [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
        [HarmonyPostfix]
        public static void Container_GetHoverText_Postfix(Container __instance, ref string __result) => AddAltHint(__instance, ref __result);

        private static void AddAltHint(Component c, ref string text)
        {
            try
            {
                if (c == null || c.GetComponent<ClothPaintMark>() == null || Localization.instance == null) return;
                if (!ClothPainter.LocalMayPaint(c)) return;
                text += Localization.instance.Localize("\n[<color=yellow><b>" + ClothPainter.AltUseKeys() + "</b></color>] $gmw_paint_hover");
            }
            catch { /* defensive */ }
        }

        /// <summary>Local player receives no input while the palette is open.</summary>
        [HarmonyPatch(typeof(Player), nameof(Player.TakeInput))]
        [HarmonyPostfix]
        public static void Player_TakeInput_Postfix(ref bool __result) => __result &= !PainterPanel.IsOpen;

        [HarmonyPatch(typeof(PlayerController), nameof(PlayerController.TakeInput))]
        [HarmonyPostfix]
        public static void PlayerController_TakeInput_Postfix(ref bool __result) => __result &= !PainterPanel.IsOpen;

        /// <summary>While the palette is open the camera's mouse capture is skipped
        /// and the cursor is kept free.</summary>
        [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateMouseCapture))]
        [HarmonyPrefix]
        public static bool GameCamera_UpdateMouseCapture_Prefix()
        {
            if (!PainterPanel.IsOpen) return true;
            PainterPanel.FreeCursor();
            return false;
        }

        [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateMouseCapture))]
        [HarmonyPostfix]
        public static void GameCamera_UpdateMouseCapture_Postfix() => PainterPanel.FreeCursor();

        /// <summary>Any camera or UI code that reads the wheel while the window is
        /// open sees nothing.</summary>
        [HarmonyPatch(typeof(ZInput), nameof(ZInput.Internal_GetMouseScrollWheel))]
        [HarmonyPostfix]
        public static void ZInput_MouseScrollWheel_Postfix(ref float __result)
        {
            if (PainterPanel.IsOpen) __result = 0f;
        }

        /// <summary>The vanilla pause menu cannot open under the panel, nor in the
        /// frame in which Esc closed it.</summary>
        [HarmonyPatch(typeof(Menu), nameof(Menu.Show))]
        [HarmonyPrefix]
        public static bool Menu_Show_Prefix() => !PainterPanel.IsOpen && Time.frameCount != PainterPanel.ClosedByEscFrame;
    }
}
