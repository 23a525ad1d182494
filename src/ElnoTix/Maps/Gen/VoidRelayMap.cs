/*
 * Describes one arena as data. Build returns a single MapKitMap made from fixed tables of pieces,
 * spawns and layers, and calls three helpers that build key arrays for the pieces that move. The
 * right half repeats each left-half entry with x negated. The static OrbitX/OrbitY tables feed the
 * orbit keys and are only read. The twelve layer entries in the fourth group carry an integer
 * equal to the Pieces index of the moving piece whose start position and size they repeat, so the
 * order of Pieces is shared between the two tables.
 */
using MapsExtended.API;
using MapsExtended.Data;
using MapsExtended.Scripting;
using UnityEngine;

namespace ElnoTix.Maps.Gen
{
    // "Orbital Relay": a central deck flanked by mirrored platform columns,
    // bobbing and sliding ledges, and four platforms that circle a point
    // behind the deck, over layered backdrop art with animated glows.
    [MapKitData]
    internal static class VoidRelayMap
    {
        // Stops of the orbit around (0, -2), counter-clockwise from (7, -2).
        private static readonly float[] OrbitX =
            { 7f, 6.0622f, 3.5f, 0f, -3.5f, -6.0622f, -7f, -6.0622f, -3.5f, 0f, 3.5f, 6.0622f };
        /// <summary>
        /// Paired by index with OrbitX. Each pair lies 7 units from (0, -2), 30 degrees apart:
        /// index 1 is (6.0622, 1.5), which is 6.0622 across and 3.5 up, and 6.0622² + 3.5² = 49.
        /// Both arrays must keep the same length, because OrbitKeys takes its count from OrbitX
        /// alone.
        /// </summary>
        private static readonly float[] OrbitY =
            { -2f, 1.5f, 4.0622f, 5f, 4.0622f, 1.5f, -2f, -5.5f, -8.0622f, -9f, -8.0622f, -5.5f };

        /// <summary>
        /// Every call builds a new map with new arrays, including fresh key arrays from the
        /// helpers, so separate calls never share instances.
        /// </summary>
        internal static MapKitMap Build()
        {
            // RefX and RefY equal the position of the first entry in Pieces. The four orbiting
            // pieces start at orbit stops 0, 3, 6 and 9, which are (7, -2), (0, 5), (-7, -2) and
            // (0, -9), so they stay a quarter lap apart. The skin layers name Pieces indices 5, 7,
            // 12, 14, 17, 19, 24, 26 and 28 to 31. Inserting or removing a piece before any of
            // these shifts the indices, and the numbers would no longer match. The right-hand
            // copies of layers also negate the width value, for example -3.4 against 3.4.
            var map = new MapKitMap
            {
                Key = "void_relay",
                Id = "lel.gv.void_relay.v1",
                Name = "Orbital Relay",
                DressId = null,
                WidthPx = 1920, HeightPx = 1080, ViewportPx = 1080,
                ObjectCount = 38,
                RefObject = 0, RefX = 0f, RefY = -18.25f,
                HideThemeParticles = true,
                Pieces = new[]
                {
                    // --- ground ---
                    MK.P(0, 0f, -18.25f, 71.1f, 3.5f, 0f, null, true),
                    MK.P(0, 0f, -15.85f, 19f, 1.3f, 0f, null, true),
                    MK.P(0, 0f, 10.65f, 6f, 0.7f, 0f, null, true),

                    // --- left side ---
                    MK.P(0, -4.4f, -11.65f, 2.6f, 0.5f, 0f, null, true),
                    MK.P(0, -27f, -12.45f, 2.6f, 0.5f, 0f, null, true),
                    MK.P(0, -21.5f, -8.25f, 2.6f, 0.5f, 0f,
                        BobKeys(-21.5f, -8.25f, 2.6f, 0.5f, -7.5429f, -7.25f, -8.9571f, -9.25f), true),
                    MK.P(0, -27f, -4.05f, 4f, 0.5f, 0f, null, true),
                    MK.P(0, -21.5f, 0.15f, 2.6f, 0.5f, 0f,
                        BobKeys(-21.5f, 0.15f, 2.6f, 0.5f, -0.5571f, -0.85f, 0.8571f, 1.15f), true),
                    MK.P(0, -27f, 4.35f, 2.6f, 0.5f, 0f, null, true),
                    MK.P(0, -15.6f, -3.8f, 1f, 15.6f, 0f, null, true),
                    MK.P(0, -11.4f, -3.8f, 1f, 15.6f, 0f, null, true),
                    MK.P(0, -21.75f, 8.4f, 6.5f, 0.8f, 0f, null, true),
                    MK.P(0, -19f, 12.2f, 3.6f, 0.8f, 0f,
                        SlideKeys(-19f, 12.2f, -9.5f, 12.2f, 3.6f, 0.8f, 1.4f, 3.4f), true),
                    MK.P(0, -35.25f, -0.75f, 0.6f, 31.5f, 0f, null, true),
                    MK.P(0, -33f, -14.3f, 3f, 0.8f, 0f,
                        SlideKeys(-33f, -14.3f, -33f, 8.4f, 3f, 0.8f, 1.3f, 5.2f), true),

                    // --- right side, mirrored across x = 0 ---
                    MK.P(0, 4.4f, -11.65f, 2.6f, 0.5f, 0f, null, true),
                    MK.P(0, 27f, -12.45f, 2.6f, 0.5f, 0f, null, true),
                    MK.P(0, 21.5f, -8.25f, 2.6f, 0.5f, 0f,
                        BobKeys(21.5f, -8.25f, 2.6f, 0.5f, -7.5429f, -7.25f, -8.9571f, -9.25f), true),
                    MK.P(0, 27f, -4.05f, 4f, 0.5f, 0f, null, true),
                    MK.P(0, 21.5f, 0.15f, 2.6f, 0.5f, 0f,
                        BobKeys(21.5f, 0.15f, 2.6f, 0.5f, -0.5571f, -0.85f, 0.8571f, 1.15f), true),
                    MK.P(0, 27f, 4.35f, 2.6f, 0.5f, 0f, null, true),
                    MK.P(0, 15.6f, -3.8f, 1f, 15.6f, 0f, null, true),
                    MK.P(0, 11.4f, -3.8f, 1f, 15.6f, 0f, null, true),
                    MK.P(0, 21.75f, 8.4f, 6.5f, 0.8f, 0f, null, true),
                    MK.P(0, 19f, 12.2f, 3.6f, 0.8f, 0f,
                        SlideKeys(19f, 12.2f, 9.5f, 12.2f, 3.6f, 0.8f, 1.4f, 3.4f), true),
                    MK.P(0, 35.25f, -0.75f, 0.6f, 31.5f, 0f, null, true),
                    MK.P(0, 33f, -14.3f, 3f, 0.8f, 0f,
                        SlideKeys(33f, -14.3f, 33f, 8.4f, 3f, 0.8f, 1.3f, 5.2f), true),

                    // --- centre: a fixed plate and four orbiting platforms ---
                    MK.P(0, 0f, -2.3f, 3.2f, 0.6f, 0f, null, true),
                    MK.P(0, 7f, -2f, 3f, 0.6f, 0f, OrbitKeys(0, 3f, 0.6f), true),
                    MK.P(0, 0f, 5f, 3f, 0.6f, 0f, OrbitKeys(3, 3f, 0.6f), true),
                    MK.P(0, -7f, -2f, 3f, 0.6f, 0f, OrbitKeys(6, 3f, 0.6f), true),
                    MK.P(0, 0f, -9f, 3f, 0.6f, 0f, OrbitKeys(9, 3f, 0.6f), true)
                },
                Ropes = new MapKitRope[0],
                Spawns = new[]
                {
                    MK.S(0, 0, -25f, -15.4f), MK.S(1, 1, 25f, -15.4f),
                    MK.S(2, 0, -27f, -2.7f), MK.S(3, 1, 27f, -2.7f),
                    MK.S(4, 0, -23.4f, 9.9f), MK.S(5, 1, 23.4f, 9.9f)
                },
                Layers = new[]
                {
                    // --- backdrop ---
                    MK.L(0, null, 0f, 0f, 568.8889f, 320f, 0f, 0, 0x02040BFFu, -1, 0, 0f, 0f, 0f),
                    MK.L(1, "bg", 0f, 0f, 77.1111f, 46f, 0f, 0, 0xFFFFFFFFu, -1, 0, 0f, 0f, 0f),

                    // --- rift behind the centre ---
                    MK.L(1, "rift", 0f, -2f, 10f, 10f, 0f, 100, 0xFFFFFFBFu, -1, 1, -30f, 0f, 0f),
                    MK.L(1, "gatering", 0f, -2f, 15.4f, 15.4f, 0f, 101, 0xFFFFFFFFu, -1, 1, 6f, 0f, 0f),

                    // --- lift beams at the outer walls ---
                    MK.L(1, "liftbeam", -33f, -2.85f, 3.4f, 26.7f, 0f, 102, 0xFFFFFFCCu, -1, 6, 0.05f, 2.4f, 0f),
                    MK.L(1, "liftbeam", 33f, -2.85f, -3.4f, 26.7f, 0f, 103, 0xFFFFFFCCu, -1, 6, 0.05f, 2.4f, 0f),

                    // --- rails ---
                    MK.L(1, "rail", -14.25f, 13.6f, 13.9f, 1.4f, 0f, 104, 0xFFFFFFFFu, -1, 0, 0f, 0f, 0f),
                    MK.L(1, "rail", 14.25f, 13.6f, -13.9f, 1.4f, 0f, 105, 0xFFFFFFFFu, -1, 0, 0f, 0f, 0f),

                    // --- pylon glow ---
                    MK.L(1, "pylonglow", -13.5f, 4.2f, 6f, 2.4f, 0f, 106, 0xFFFFFF80u, -1, 6, 0.12f, 1.8f, 0f),
                    MK.L(1, "pylonglow", 13.5f, 4.2f, -6f, 2.4f, 0f, 107, 0xFFFFFF80u, -1, 6, 0.12f, 1.8f, 0f),

                    // --- ship ---
                    MK.L(1, "ship", -8f, 15f, 3.6f, 1.6f, 0f, 108, 0xFFFFFFD9u, -1, 5, 0.6f, 34f, 0f),

                    // --- hover glows under the side platforms ---
                    MK.L(1, "hoverglow", -27f, -13.4f, 2.4f, 1.4f, 0f, 109, 0xFFFFFFD9u, -1, 4, 0.25f, 0.9f, 8.37f),
                    MK.L(1, "hoverglow", 27f, -13.4f, -2.4f, 1.4f, 0f, 110, 0xFFFFFFD9u, -1, 4, 0.25f, 0.9f, 8.37f),
                    MK.L(1, "hoverglow", -27f, -5f, 2.4f, 1.4f, 0f, 111, 0xFFFFFFD9u, -1, 4, 0.25f, 0.9f, 8.37f),
                    MK.L(1, "hoverglow", 27f, -5f, -2.4f, 1.4f, 0f, 112, 0xFFFFFFD9u, -1, 4, 0.25f, 0.9f, 8.37f),
                    MK.L(1, "hoverglow", -27f, 3.4f, 2.4f, 1.4f, 0f, 113, 0xFFFFFFD9u, -1, 4, 0.25f, 0.9f, 8.37f),
                    MK.L(1, "hoverglow", 27f, 3.4f, -2.4f, 1.4f, 0f, 114, 0xFFFFFFD9u, -1, 4, 0.25f, 0.9f, 8.37f),
                    MK.L(1, "hoverglow", -4.4f, -12.6f, 2.4f, 1.4f, 0f, 115, 0xFFFFFFD9u, -1, 4, 0.25f, 1.082f, 1.364f),
                    MK.L(1, "hoverglow", 4.4f, -12.6f, -2.4f, 1.4f, 0f, 116, 0xFFFFFFD9u, -1, 4, 0.25f, 1.082f, 1.364f),

                    // --- bob-field washes ---
                    MK.L(1, "bobfield", -21.5f, -10.1f, 2.4f, 3.8f, 0f, 117, 0xFFFFFFE6u, -1, 6, 0.06f, 1.4f, 0f),
                    MK.L(1, "bobfield", 21.5f, -10.1f, -2.4f, 3.8f, 0f, 118, 0xFFFFFFE6u, -1, 6, 0.06f, 1.4f, 0f),
                    MK.L(1, "bobfield", -21.5f, -1.7f, 2.4f, 3.8f, 0f, 119, 0xFFFFFFE6u, -1, 6, 0.06f, 1.4f, 0f),
                    MK.L(1, "bobfield", 21.5f, -1.7f, -2.4f, 3.8f, 0f, 120, 0xFFFFFFE6u, -1, 6, 0.06f, 1.4f, 0f),

                    // --- paint ---
                    MK.L(3, "paint", 0f, -2.5f, 71.7f, 35.6f, 0f, 0, 0xFFFFFFFFu, -1, 0, 0f, 0f, 0f),

                    // --- skins attached to the moving pieces ---
                    MK.L(4, "skin0", -21.5f, -8.25f, 2.6f, 0.5f, 0f, 0, 0xFFFFFFFFu, 5, 0, 0f, 0f, 0f),
                    MK.L(4, "skin0", -21.5f, 0.15f, 2.6f, 0.5f, 0f, 0, 0xFFFFFFFFu, 7, 0, 0f, 0f, 0f),
                    MK.L(4, "skin1", -19f, 12.2f, 3.6f, 0.8f, 0f, 0, 0xFFFFFFFFu, 12, 0, 0f, 0f, 0f),
                    MK.L(4, "skin2", -33f, -14.3f, 3f, 0.8f, 0f, 0, 0xFFFFFFFFu, 14, 0, 0f, 0f, 0f),
                    MK.L(4, "skin0", 21.5f, -8.25f, 2.6f, 0.5f, 0f, 0, 0xFFFFFFFFu, 17, 0, 0f, 0f, 0f),
                    MK.L(4, "skin0", 21.5f, 0.15f, 2.6f, 0.5f, 0f, 0, 0xFFFFFFFFu, 19, 0, 0f, 0f, 0f),
                    MK.L(4, "skin1", 19f, 12.2f, 3.6f, 0.8f, 0f, 0, 0xFFFFFFFFu, 24, 0, 0f, 0f, 0f),
                    MK.L(4, "skin2", 33f, -14.3f, 3f, 0.8f, 0f, 0, 0xFFFFFFFFu, 26, 0, 0f, 0f, 0f),
                    MK.L(4, "skin3", 7f, -2f, 3f, 0.6f, 0f, 0, 0xFFFFFFFFu, 28, 0, 0f, 0f, 0f),
                    MK.L(4, "skin3", 0f, 5f, 3f, 0.6f, 0f, 0, 0xFFFFFFFFu, 29, 0, 0f, 0f, 0f),
                    MK.L(4, "skin3", -7f, -2f, 3f, 0.6f, 0f, 0, 0xFFFFFFFFu, 30, 0, 0f, 0f, 0f),
                    MK.L(4, "skin3", 0f, -9f, 3f, 0.6f, 0f, 0, 0xFFFFFFFFu, 31, 0, 0f, 0f, 0f),

                    // --- rising motes ---
                    MK.L(5, "motes", 0f, 0f, 66f, 36f, 0f, 0, 0xFFFFFF33u, -1, 2, 0.6f, 10f, 0f)
                }
            };
            // The map is fully built by the initializer, so nothing else is set before it is
            // returned.
            return map;
        }

        // Rests, rises to the first offsets, returns, drops to the second
        // offsets and returns again.
        private static MapKitKey[] BobKeys(float x, float y, float w, float h,
            float firstNear, float firstFar, float secondNear, float secondFar)
        {
            // The four offset parameters are absolute y values, not distances. For y = -8.25, the
            // arguments -7.5429 and -7.25 lie 0.7071 and 1 above the rest point, so that piece
            // moves up first. For y = 0.15, the arguments -0.5571 and -0.85 lie below it, so that
            // piece moves down first. x, w and h never change, so the motion is vertical only. The
            // array starts and ends on (x, y), and each far point appears on two consecutive keys.
            return new MapKitKey[]
            {
                MK.K(x, y, w, h, 0f, 1f, 0),
                MK.K(x, firstNear, w, h, 0f, 0.7f, 0),
                MK.K(x, firstFar, w, h, 0f, 0.7f, 2),
                MK.K(x, firstFar, w, h, 0f, 0.5f, 0),
                MK.K(x, firstNear, w, h, 0f, 0.7f, 1),
                MK.K(x, y, w, h, 0f, 0.7f, 0),
                MK.K(x, secondNear, w, h, 0f, 0.7f, 0),
                MK.K(x, secondFar, w, h, 0f, 0.7f, 2),
                MK.K(x, secondFar, w, h, 0f, 0.5f, 0),
                MK.K(x, secondNear, w, h, 0f, 0.7f, 1),
                MK.K(x, y, w, h, 0f, 0.7f, 0)
            };
        }

        // Holds at the start, travels to the end, holds, travels back.
        private static MapKitKey[] SlideKeys(float x0, float y0, float x1, float y1,
            float w, float h, float hold, float travel)
        {
            // hold and travel go into the same argument slot that carries 1f and 0.7f in the other
            // helpers. The first two keys both sit at (x0, y0), and the fourth repeats (x1, y1).
            // For the upper left piece, x runs from -19 to -9.5 at a fixed y of 12.2. For the
            // outer left piece, y runs from -14.3 to 8.4 at x = -33.
            return new MapKitKey[]
            {
                MK.K(x0, y0, w, h, 0f, 1f, 0),
                MK.K(x0, y0, w, h, 0f, hold, 0),
                MK.K(x1, y1, w, h, 0f, travel, 3),
                MK.K(x1, y1, w, h, 0f, hold, 0),
                MK.K(x0, y0, w, h, 0f, travel, 3)
            };
        }

        // One full lap counter-clockwise from the given stop, a pause, then
        // one full lap clockwise back to it and another pause.
        private static MapKitKey[] OrbitKeys(int start, float w, float h)
        {
            // With 12 stops, n is 12.
            int n = OrbitX.Length;
            // The array holds 1 start key, n forward keys, 1 pause key, n backward keys and 1
            // final key. For n = 12 that is 2 × 12 + 3 = 27 entries.
            var keys = new MapKitKey[2 * n + 3];
            // k is the write cursor and ends equal to keys.Length. If a loop bound changes without
            // changing the array size, the writes either run past the end or leave trailing
            // entries unfilled.
            int k = 0;
            // start must be between 0 and n - 1. A value such as 12 makes this indexing throw
            // before any loop runs.
            keys[k++] = MK.K(OrbitX[start], OrbitY[start], w, h, 0f, 1f, 0);
            // The loop goes from 1 to n inclusive, so the last step wraps back onto start. For
            // start = 9, the stops are 10, 11, 0, 1 and so on through 8, then 9.
            for (int i = 1; i <= n; i++)
            {
                int idx = (start + i) % n;
                // Every step between neighbouring stops passes the same 0.75, so each 30-degree
                // segment is treated alike.
                keys[k++] = MK.K(OrbitX[idx], OrbitY[idx], w, h, 0f, 0.75f, 0);
            }
            // The final forward step already placed the piece at start, so this key repeats that
            // position with 1.2 instead of 0.75.
            keys[k++] = MK.K(OrbitX[start], OrbitY[start], w, h, 0f, 1.2f, 0);
            // This loop walks the same stops in reverse and again finishes on start.
            for (int i = 1; i <= n; i++)
            {
                // Adding n keeps the value non-negative before the modulo, since i never exceeds
                // n. For start = 0, i = 1 gives (0 - 1 + 12) % 12 = 11, and i = 12 gives 0.
                int idx = (start - i + n) % n;
                keys[k++] = MK.K(OrbitX[idx], OrbitY[idx], w, h, 0f, 0.75f, 0);
            }
            // The sequence ends on the same coordinates it began with, matching the first key.
            keys[k++] = MK.K(OrbitX[start], OrbitY[start], w, h, 0f, 1.2f, 0);
            return keys;
        }
    }
}
