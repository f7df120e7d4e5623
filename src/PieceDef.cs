/*
 * Holds one build piece's settings as public mutable fields with no logic of its own, so other
 * code fills and reads them, including two callbacks.
 */
using System;
using UnityEngine;

namespace GuildyMcWarface
{
    public sealed class PieceDef
    {
        public string Prefab;
        public string Key;
        public string DisplayName;

        public string Donor;

        public string DefaultCost;

        public bool IsStandard;

        public float HealthMultiplier = 1.25f;
        public Piece.PieceCategory FallbackCategory;
        public Piece.UsageTagFlags Usage = Piece.UsageTagFlags.Stationary;

        public bool Tinted;
        public bool Roof;

        public bool KeepComfort;

        /// <summary>
        /// Starts as an empty array rather than null, so it can be iterated without a null check.
        /// </summary>
        public string[] KeepChildren = Array.Empty<string>();

        public string DonorCost = "";

        public Action<PieceDef, GameObject, Transform> Wire;
        public Action<Piece> Place;

        /// <summary>
        /// Has no initializer, so it stays null until assigned elsewhere.
        /// </summary>
        public GameObject Clone;
        public int Hash;
        public float DonorHealth;
    }
}
