using ElnoTix.Core;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    /// <summary>A strike materializing: who declared it, where and when it lands, and how
    /// hard it hits.</summary>
    internal sealed class BlStrike
    {
        public int OwnerID;
        public int Kind;
        public Vector2 Pos;
        public float LandAt;
        public float Damage;
        public float Radius;
        public float Width;
        public float Knock;
        /// <summary>
        /// Effect for this strike, which may be unset.
        /// </summary>
        public BlStrikeFx Fx;
    }
}
