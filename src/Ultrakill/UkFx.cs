/*
 * Two shared visual helpers built from Fx calls: a jagged lightning line made of short beams, and
 * a layered blast of a flash, two expanding rings and sparks.
 */
using System;
using UnityEngine;
using ElnoTix.Core;

namespace ElnoTix.Sections.Ultrakill
{
    internal static class UkFx
    {
        /// <summary>
        /// Splits a to b into equal pieces and shifts each inner point sideways by up to jitter.
        /// The last point is exactly b, so the line ends on target. Spans under 0.02 units, or a
        /// segment count of zero or less, draw nothing.
        /// </summary>
        internal static void Lightning(Vector2 a, Vector2 b, Color color, float width, float life, int segments, float jitter)
        {
            Vector2 span = b - a;
            if (span.sqrMagnitude < 0.0004f) return;
            Vector2 normal = new Vector2(-span.y, span.x).normalized;
            Vector2 from = a;
            for (int i = 1; i <= segments; i++)
            {
                float t = (float)i / segments;
                Vector2 to = a + span * t + (i < segments ? normal * UnityEngine.Random.Range(-jitter, jitter) : Vector2.zero);
                Fx.Beam(from, to, width, color, life);
                from = to;
            }
        }

        internal static void Blast(Vector2 at, float radius, Color main, Color hot)
        {
            Fx.Flash(at, radius * 1.3f, UkColors.A(hot, 0.9f), 0.14f);
            Fx.Ring(at, radius * 0.3f, radius * 2.1f, UkColors.A(main, 0.9f), 0.28f);
            Fx.Ring(at, radius * 0.2f, radius * 1.4f, UkColors.A(hot, 0.7f), 0.2f);
            Fx.Sparks(at, Vector2.up, 360f, 16, 6f, 18f, main, 0.35f, 0.14f);
        }
    }
}
