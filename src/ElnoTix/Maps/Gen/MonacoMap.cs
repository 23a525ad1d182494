/*
 * Builds a new MapKitMap for "monaco" on each call from fixed tables. The layout mirrors about x =
 * 0: pieces 11 to 19 repeat pieces 1 to 8 and 10 with x negated, while pieces 0 and 9 lie on x =
 * 0. Break, pad and skin-layer entries carry numbers matching positions in Pieces, so reordering
 * Pieces breaks that match.
 */
using MapsExt.Maps;
using UnityEngine;

namespace ElnoTix.Maps.Gen
{
    [MapKitData]
    internal static class MonacoMap
    {
        internal static MapKitMap Build()
        {
            // RefX and RefY match piece 0, and ObjectCount 24 equals the 20 pieces plus the 4
            // spawns.
            var m = new MapKitMap
            {
                Key = "monaco",
                Id = "dalvovik.gv.monaco.v2",
                Name = "Monaco",
                DressId = null,
                WidthPx = 1620, HeightPx = 911, ViewportPx = 911, ObjectCount = 24, RefObject = 0,
                RefX = 0f, RefY = -14.4250f,
                HideThemeParticles = true,
                PadColor = MK.C(3819125759u),
            };
            // Only piece 9 has MK.K entries. Its y alternates between -8.7 and -3.7, with sixth
            // arguments 1.0, 1.8, 2.4, 1.8 and 2.4. The entries with last argument 3 are exactly
            // those whose y changed, and the first entry repeats the piece's own values.
            m.Pieces = new MapKitPiece[]
            {
                MK.P(0, 0.0000f, -14.4250f, 60.0000f, 4.8500f, 0.0000f, null, true),
                MK.P(0, -28.7500f, -7.5000f, 2.5000f, 9.0000f, 0.0000f, null, true),
                MK.P(0, -24.2500f, -8.0000f, 6.5000f, 1.0000f, 0.0000f, null, true),
                MK.P(0, -22.2500f, -3.5000f, 3.5000f, 1.0000f, 0.0000f, null, true),
                MK.P(0, -7.6000f, -3.5000f, 7.8000f, 1.0000f, 0.0000f, null, true),
                MK.P(0, -21.6000f, -5.9000f, 1.2000f, 3.2000f, 0.0000f, null, true),
                MK.P(0, -19.0000f, -3.5000f, 3.0000f, 1.0000f, 0.0000f, null, true),
                MK.P(0, -20.9500f, -2.2000f, 0.9000f, 1.6000f, 0.0000f, null, true),
                MK.P(0, -8.0000f, -11.2000f, 1.6000f, 1.6000f, 0.0000f, null, true),
                MK.P(0, 0.0000f, -8.7000f, 2.4000f, 1.4000f, 0.0000f, new[] {
                    MK.K(0.0000f, -8.7000f, 2.4000f, 1.4000f, 0.0000f, 1.0000f, 0), MK.K(0.0000f, -8.7000f, 2.4000f, 1.4000f, 0.0000f, 1.8000f, 0), MK.K(0.0000f, -3.7000f, 2.4000f, 1.4000f, 0.0000f, 2.4000f, 3), MK.K(0.0000f, -3.7000f, 2.4000f, 1.4000f, 0.0000f, 1.8000f, 0), MK.K(0.0000f, -8.7000f, 2.4000f, 1.4000f, 0.0000f, 2.4000f, 3), }, true),
                MK.P(0, -14.5000f, -11.7000f, 2.4000f, 0.6000f, 0.0000f, null, true),
                MK.P(0, 28.7500f, -7.5000f, 2.5000f, 9.0000f, 0.0000f, null, true),
                MK.P(0, 24.2500f, -8.0000f, 6.5000f, 1.0000f, 0.0000f, null, true),
                MK.P(0, 22.2500f, -3.5000f, 3.5000f, 1.0000f, 0.0000f, null, true),
                MK.P(0, 7.6000f, -3.5000f, 7.8000f, 1.0000f, 0.0000f, null, true),
                MK.P(0, 21.6000f, -5.9000f, 1.2000f, 3.2000f, 0.0000f, null, true),
                MK.P(0, 19.0000f, -3.5000f, 3.0000f, 1.0000f, 0.0000f, null, true),
                MK.P(0, 20.9500f, -2.2000f, 0.9000f, 1.6000f, 0.0000f, null, true),
                MK.P(0, 8.0000f, -11.2000f, 1.6000f, 1.6000f, 0.0000f, null, true),
                MK.P(0, 14.5000f, -11.7000f, 2.4000f, 0.6000f, 0.0000f, null, true),
            };
            // An empty array rather than null, as no ropes are used.
            m.Ropes = new MapKitRope[0];
            // Mirrored pairs at x ±25 and ±5.6, with the second argument alternating 0 and 1.
            m.Spawns = new MapKitSpawn[]
            {
                MK.S(0, 0, -25.0000f, -6.4000f), MK.S(1, 1, 25.0000f, -6.4000f),
                MK.S(2, 0, -5.6000f, -1.9000f), MK.S(3, 1, 5.6000f, -1.9000f),
            };
            // Lists pieces 5 to 8 and their mirrors 15 to 18, and each mirrored pair repeats the
            // same values. The four names run brk0 to brk3, with second arguments 165, 220, 165
            // and 110.
            m.Breaks = new MapKitBreakSpec[]
            {
                MK.Brk(5, 165.0000f, -1.0000f, "brk0", true, 2171884543u), 
                MK.Brk(6, 220.0000f, -1.0000f, "brk1", true, 2037541375u), 
                MK.Brk(7, 165.0000f, -1.0000f, "brk2", true, 2171884543u), 
                MK.Brk(8, 110.0000f, -1.0000f, "brk3", true, 3580116735u), 
                MK.Brk(15, 165.0000f, -1.0000f, "brk0", true, 2171884543u), 
                MK.Brk(16, 220.0000f, -1.0000f, "brk1", true, 2037541375u), 
                MK.Brk(17, 165.0000f, -1.0000f, "brk2", true, 2171884543u), 
                MK.Brk(18, 110.0000f, -1.0000f, "brk3", true, 3580116735u), 
            };
            // Numbers 10 and 19 match the pieces at (±14.5, -11.7). The two entries are identical
            // apart from that number.
            m.Pads = new MapKitPad[]
            {
                MK.Pad(10, 169.8850f, 11.0000f, "pad0", 0.5000f, 0.0000f, 0.0000f, 0.0000f),
                MK.Pad(19, 169.8850f, 11.0000f, "pad0", 0.5000f, 0.0000f, 0.0000f, 0.0000f),
            };
            // The first entry keeps the 1620:911 ratio of WidthPx to HeightPx, and "casino" alone
            // has 100 as its eighth argument. The "skin0" entry copies the values of piece 9, the
            // number given as its tenth argument.
            m.Layers = new MapKitLayer[]
            {
                MK.L(0, null, 0f, 0f, 480.0000f, 269.9259f, 0f, 0, 622804223u, -1, 0, 0f, 0f, 0f),
                MK.L(1, "bg", 0f, 0f, 66.0000f, 39.7407f, 0f, 0, 4294967295u, -1, 0, 0f, 0f, 0f),
                MK.L(1, "casino", 0f, -1.0000f, 17.0000f, 22.0000f, 0f, 100, 4294967295u, -1, 0, 0f, 0f, 0f),
                MK.L(3, "paint", 0f, -9.1250f, 60.6000f, 16.0500f, 0f, 0, 4294967295u, -1, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", 0f, -8.7000f, 2.4000f, 1.4000f, 0f, 0, 4294967295u, 9, 0, 0f, 0f, 0f),
            };
            return m;
        }
    }
}
