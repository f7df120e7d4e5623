using System.Linq;
using HarmonyLib;

namespace GuildyMcWarface
{
    /// The kit's own tab in the hammer's build menu.
    public static class HammerTab
    {
        public const string Label = "$gmw_hammer_tab";

        /// <summary>A dedicated server has no build menu to show the tab in.</summary>
        public static bool Wanted
        {
            get { return !Kit.Headless; }
        }

        /// <summary>True once the build menu is up and the hammer's table lists the tab.</summary>
        public static bool Ready
        {
            get
            {
                PieceTable table = Kit.HammerTable();
                return Wanted && Hud.instance != null && table != null && table.m_categoryLabels.Contains(Label);
            }
        }

        /// <summary>Adds the tab when wanted and the menu is up, and puts each built piece in it,
        /// or in its fallback category otherwise.</summary>
        public static void Apply()
        {
            PieceTable table = Kit.HammerTable();
            if (table == null)
                return;
            if (Wanted && Hud.instance != null && !table.m_categoryLabels.Contains(Label))
            {
                int next = table.m_categories.Count > 0 ? table.m_categories.Max(c => (int)c) + 1 : 0;
                table.m_categories.Add((Piece.PieceCategory)System.Math.Max(next, (int)Piece.PieceCategory.Max + 1));
                table.m_categoryLabels.Add(Label);
            }
            bool ready = Ready;
            Piece.PieceCategory tab = ready ? table.m_categories[table.m_categoryLabels.IndexOf(Label)] : default(Piece.PieceCategory);
            foreach (PieceDef def in Kit.Defs)
            {
                Piece piece = Kit.IsAlive(def.Clone) ? def.Clone.GetComponent<Piece>() : null;
                if (piece != null)
                    piece.m_category = ready ? tab : def.FallbackCategory;
            }
        }
    }

    [HarmonyPatch]
    public static class HammerTabPatches
    {
        /// <summary>Runs when the game brings its build menu up.</summary>
        [HarmonyPatch(typeof(Hud), "Awake")]
        [HarmonyPostfix]
        public static void Hud_Awake_Postfix()
        {
            HammerTab.Apply();
        }
    }
}
