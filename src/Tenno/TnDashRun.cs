using System;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    // One motion: a body moved along a direction at a set speed, with its
    // remaining distance and time.
    internal sealed class TnDashRun
    {
        public Player Owner;
        public CharacterData Data;
        public PlayerVelocity Pv;
        public Vector2 Dir;
        public Vector2 StartPos;
        public float Speed;
        /// <summary>
        /// Left is remaining distance and TimeLeft remaining time; either running out can end the
        /// motion.
        /// </summary>
        public float Left;
        public float TimeLeft;
        public float ExitKeep;
        public float StartedAt;
        public int Ticks;
        public bool Seen;
        public string Tag;
        /// <summary>
        /// Called each step with two positions, then OnEnd once when the motion finishes.
        /// </summary>
        public Action<Vector2, Vector2> OnStep;
        public Action OnEnd;
    }
}
