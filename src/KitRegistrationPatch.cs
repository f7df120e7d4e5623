/*
 * Harmony postfixes call Kit.TryRegister after ObjectDB.Awake, ObjectDB.CopyOtherDB and
 * ZNetScene.Awake, so registration runs several times on each load, once at each point where
 * either database comes up.
 */
using HarmonyLib;

namespace GuildyMcWarface
{
    /// Registers the kit's pieces whenever the object database or the scene comes up.
    [HarmonyPatch]
    public static class KitRegistrationPatch
    {
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        [HarmonyPostfix]
        public static void ObjectDB_Awake_Postfix()
        {
            Kit.TryRegister();
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        [HarmonyPostfix]
        public static void ObjectDB_CopyOtherDB_Postfix()
        {
            Kit.TryRegister();
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        [HarmonyPostfix]
        public static void ZNetScene_Awake_Postfix()
        {
            Kit.TryRegister();
        }
    }
}
