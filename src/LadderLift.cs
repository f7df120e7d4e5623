/*
 * Gives the watch platform's AutoJumpLedge a launch that carries a climber up the rise and across
 * the run. Set stores the rise and run in static fields shared with Refresh and applies them at
 * once. After a setting changes, Refresh reapplies them to the prefab and to every standing
 * platform. Refresh does nothing until Set has stored a positive rise, and it logs only when the
 * resulting numbers change.
 */
using UnityEngine;

namespace GuildyMcWarface
{
    /// Sets the watch platform ladder's jump so a climber clears the platform's rise and run.
    public static class LadderLift
    {
        private static float _rise;
        private static float _run;
        /// <summary>
        /// Last logged up, forward and enabled values, kept to suppress repeat log lines.
        /// </summary>
        private static string _said;

        public static void Set(AutoJumpLedge ledge, float rise, float run)
        {
            _rise = rise;
            _run = run;
            Apply(ledge);
        }

        private static void Apply(AutoJumpLedge ledge)
        {
            float boost = Configuration.ladderBoost != null ? Configuration.ladderBoost.Value : 1f;
            // Gravity is floored at 1 so the divisions below can never be by zero.
            float gravity = Mathf.Max(1f, Mathf.Abs(Physics.gravity.y));
            // The climber peaks 0.45 m above the rise. Example: gravity 20 and rise 2 give
            // sqrt(98) ≈ 9.90 m/s.
            float upVelocity = Mathf.Sqrt(2f * gravity * (_rise + 0.45f));
            // Time to the peak plus the time to fall 0.45 m back, since sqrt(2·0.45/g) =
            // sqrt(0.9/g). With g 20 this is 0.495 + 0.212 ≈ 0.71 s, so a 3 m run needs about 4.24
            // m/s.
            float airTime = upVelocity / gravity + Mathf.Sqrt(0.9f / gravity);
            ledge.m_upVel = upVelocity * boost;
            ledge.m_forwardVel = _run / airTime * boost;
            // A boost of 0 switches the ledge off instead of leaving it with zero velocities.
            ledge.enabled = boost > 0f;
        }

        public static void Refresh()
        {
            foreach (PieceDef def in Kit.Defs)
            {
                if (def.Prefab != "OP_WatchPlatform" || !Kit.IsAlive(def.Clone))
                    continue;
                AutoJumpLedge ledge = def.Clone.GetComponentInChildren<AutoJumpLedge>(true);
                // A rise of 0 or less means Set has not run yet, so there is nothing to reapply.
                if (!Kit.IsAlive(ledge) || _rise <= 0f)
                    continue;
                Apply(ledge);
                // Platforms already standing follow the setting too, as health and cost do.
                foreach (Piece standing in Piece.s_allPieces)
                {
                    AutoJumpLedge standingLedge = Kit.IsAlive(standing) && Utils.GetPrefabName(standing.gameObject) == def.Prefab ? standing.GetComponentInChildren<AutoJumpLedge>(true) : null;
                    if (Kit.IsAlive(standingLedge))
                        Apply(standingLedge);
                }
                string said = string.Format("{0:0.##}|{1:0.##}|{2}", ledge.m_upVel, ledge.m_forwardVel, ledge.enabled);
                if (said == _said)
                    continue;
                _said = said;
                Plugin.Log.LogInfo(string.Format("GuildyMcWarface: watch platform ladder: gravity {0:0.##}, rise {1:0.##} m, run {2:0.##} m -> up {3:0.##} m/s, forward {4:0.##} m/s (not yet tried by a player).",
                    Mathf.Abs(Physics.gravity.y), _rise, _run, ledge.m_upVel, ledge.m_forwardVel));
            }
        }
    }
}
