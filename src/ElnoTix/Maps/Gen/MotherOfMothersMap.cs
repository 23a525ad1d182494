/*
 * Builds a new MapKitMap for "mother_of_mothers" on each call from fixed tables. The layout
 * mirrors about x = 0: pieces 11 to 18 repeat pieces 1 to 3 and 6 to 10 with x negated, while
 * pieces 0, 4 and 5 lie on x = 0. Break, pad and skin-layer entries carry numbers matching
 * positions in Pieces, so reordering Pieces breaks that match.
 */
using MapsExt.Maps;
using UnityEngine;

namespace ElnoTix.Maps.Gen
{
    [MapKitData]
    internal static class MotherOfMothersMap
    {
        internal static MapKitMap Build()
        {
            // RefX and RefY match piece 0, and ObjectCount 23 equals the 19 pieces plus the 4
            // spawns.
            var m = new MapKitMap
            {
                Key = "mother_of_mothers",
                Id = "dalvovik.gv.mother_of_mothers.v2",
                Name = "Mother of Mothers",
                DressId = null,
                WidthPx = 1620, HeightPx = 911, ViewportPx = 911, ObjectCount = 23, RefObject = 0,
                RefX = 0f, RefY = -14.9250f,
                HideThemeParticles = true,
                PadColor = MK.C(2824228095u),
            };
            // Pieces 9 and 17 carry MK.K entries whose y alternates between -8.5 and -6.5, with
            // sixth arguments 1.0, 1.4, 1.8, 1.4 and 1.8. Both pieces begin at the lower y. The
            // entries with last argument 3 are exactly those whose y differs from the entry
            // before.
            m.Pieces = new MapKitPiece[]
            {
                MK.P(0, 0.0000f, -14.9250f, 60.0000f, 3.8500f, 0.0000f, null, true),
                MK.P(0, -27.0000f, -12.7250f, 6.0000f, 8.2500f, 0.0000f, null, true),
                MK.P(0, -29.5500f, -3.0500f, 0.9000f, 11.1000f, 0.0000f, null, true),
                MK.P(0, -19.9000f, -4.6500f, 7.2000f, 0.9000f, 0.0000f, null, true),
                MK.P(0, 0.0000f, -13.8250f, 14.0000f, 6.0500f, 0.0000f, null, true),
                MK.P(0, 0.0000f, -12.7250f, 9.0000f, 8.2500f, 0.0000f, null, true),
                MK.P(0, -19.5000f, -12.3500f, 3.0000f, 1.3000f, 0.0000f, null, true),
                MK.P(0, -3.6500f, -7.5000f, 0.9000f, 2.2000f, 0.0000f, null, true),
                MK.P(0, -19.9500f, -3.3000f, 1.2000f, 1.8000f, 0.0000f, null, true),
                MK.P(0, -10.5000f, -8.5000f, 2.4000f, 2.2000f, 0.0000f, new[] {
                    MK.K(-10.5000f, -8.5000f, 2.4000f, 2.2000f, 0.0000f, 1.0000f, 0), MK.K(-10.5000f, -8.5000f, 2.4000f, 2.2000f, 0.0000f, 1.4000f, 0), MK.K(-10.5000f, -6.5000f, 2.4000f, 2.2000f, 0.0000f, 1.8000f, 3), MK.K(-10.5000f, -6.5000f, 2.4000f, 2.2000f, 0.0000f, 1.4000f, 0), MK.K(-10.5000f, -8.5000f, 2.4000f, 2.2000f, 0.0000f, 1.8000f, 3), }, true),
                MK.P(0, -14.0000f, -12.7000f, 2.4000f, 0.6000f, 0.0000f, null, true),
                MK.P(0, 27.0000f, -12.7250f, 6.0000f, 8.2500f, 0.0000f, null, true),
                MK.P(0, 29.5500f, -3.0500f, 0.9000f, 11.1000f, 0.0000f, null, true),
                MK.P(0, 19.9000f, -4.6500f, 7.2000f, 0.9000f, 0.0000f, null, true),
                MK.P(0, 19.5000f, -12.3500f, 3.0000f, 1.3000f, 0.0000f, null, true),
                MK.P(0, 3.6500f, -7.5000f, 0.9000f, 2.2000f, 0.0000f, null, true),
                MK.P(0, 19.9500f, -3.3000f, 1.2000f, 1.8000f, 0.0000f, null, true),
                MK.P(0, 10.5000f, -8.5000f, 2.4000f, 2.2000f, 0.0000f, new[] {
                    MK.K(10.5000f, -8.5000f, 2.4000f, 2.2000f, 0.0000f, 1.0000f, 0), MK.K(10.5000f, -8.5000f, 2.4000f, 2.2000f, 0.0000f, 1.4000f, 0), MK.K(10.5000f, -6.5000f, 2.4000f, 2.2000f, 0.0000f, 1.8000f, 3), MK.K(10.5000f, -6.5000f, 2.4000f, 2.2000f, 0.0000f, 1.4000f, 0), MK.K(10.5000f, -8.5000f, 2.4000f, 2.2000f, 0.0000f, 1.8000f, 3), }, true),
                MK.P(0, 14.0000f, -12.7000f, 2.4000f, 0.6000f, 0.0000f, null, true),
            };
            // An empty array rather than null, as no ropes are used.
            m.Ropes = new MapKitRope[0];
            // Mirrored pairs at x ±26.3 and ±5.75, with the second argument alternating 0 and 1.
            m.Spawns = new MapKitSpawn[]
            {
                MK.S(0, 0, -26.3000f, -7.4500f), MK.S(1, 1, 26.3000f, -7.4500f),
                MK.S(2, 0, -5.7500f, -9.6500f), MK.S(3, 1, 5.7500f, -9.6500f),
            };
            // Lists pieces 6 to 8 and their mirrors 14 to 16, and each mirrored pair repeats the
            // same values. Only "brk2" uses 165, where the others use 110.
            m.Breaks = new MapKitBreakSpec[]
            {
                MK.Brk(6, 110.0000f, -1.0000f, "brk0", true, 1481525503u), 
                MK.Brk(7, 110.0000f, -1.0000f, "brk1", true, 1852466431u), 
                MK.Brk(8, 165.0000f, -1.0000f, "brk2", true, 1852466431u), 
                MK.Brk(14, 110.0000f, -1.0000f, "brk0", true, 1481525503u), 
                MK.Brk(15, 110.0000f, -1.0000f, "brk1", true, 1852466431u), 
                MK.Brk(16, 165.0000f, -1.0000f, "brk2", true, 1852466431u), 
            };
            // Numbers 10 and 18 match the pieces at (±14, -12.7), and the two entries are
            // otherwise identical.
            m.Pads = new MapKitPad[]
            {
                MK.Pad(10, 169.8850f, 11.0000f, "pad0", 0.5000f, 0.0000f, 0.0000f, 0.0000f),
                MK.Pad(18, 169.8850f, 11.0000f, "pad0", 0.5000f, 0.0000f, 0.0000f, 0.0000f),
            };
            // The first entry keeps the 1620:911 ratio of WidthPx to HeightPx, and "retablo" alone
            // has 100 as its eighth argument. The two "skin0" entries copy pieces 9 and 17, each
            // numbered in the entry's tenth argument.
            m.Layers = new MapKitLayer[]
            {
                MK.L(0, null, 0f, 0f, 480.0000f, 269.9259f, 0f, 0, 705830911u, -1, 0, 0f, 0f, 0f),
                MK.L(1, "bg", 0f, 0f, 66.0000f, 39.7407f, 0f, 0, 4294967295u, -1, 0, 0f, 0f, 0f),
                MK.L(1, "retablo", 0f, 1.5000f, 13.6000f, 20.2000f, 0f, 100, 4294967295u, -1, 0, 0f, 0f, 0f),
                MK.L(3, "paint", 0f, -7.1750f, 60.6000f, 19.9500f, 0f, 0, 4294967295u, -1, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", -10.5000f, -8.5000f, 2.4000f, 2.2000f, 0f, 0, 4294967295u, 9, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", 10.5000f, -8.5000f, 2.4000f, 2.2000f, 0f, 0, 4294967295u, 17, 0, 0f, 0f, 0f),
            };
            return m;
        }
    }
}
