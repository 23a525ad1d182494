/*
 * Builds a new MapKitMap for "cyber_grind" on each call from fixed tables, with no input or shared
 * state. The layout mirrors about x = 0: pieces 15 to 28 repeat pieces 0 to 8 and 10 to 14 with x
 * and the sixth argument negated. Piece 9 stands alone at x = 0. Break, pad and skin-layer entries
 * carry numbers that match positions in the Pieces array, so reordering Pieces breaks that match.
 */
using MapsExt.Maps;
using UnityEngine;

namespace ElnoTix.Maps.Gen
{
    [MapKitData]
    internal static class CyberGrindMap
    {
        internal static MapKitMap Build()
        {
            // RefX and RefY match the coordinates of piece 0, the RefObject. ObjectCount 33 equals
            // the 29 pieces plus the 4 spawns, and ViewportPx equals HeightPx.
            var m = new MapKitMap
            {
                Key = "cyber_grind",
                Id = "dalvovik.gv.cyber_grind.v6",
                Name = "Cyber Grind",
                DressId = null,
                WidthPx = 1620, HeightPx = 911, ViewportPx = 911, ObjectCount = 33, RefObject = 0,
                RefX = -20.6360f, RefY = -9.7676f,
                HideThemeParticles = true,
                PadColor = MK.C(1556534527u),
            };
            // Pieces 6, 7 and 8 and their mirrors 21, 22 and 23 each carry five MK.K entries whose
            // y alternates by 4 between -14.175 and -10.175, with sixth arguments 1.0, 3.0, 1.4,
            // 3.0 and 1.4. The entries whose last argument is 3 are exactly those whose y differs
            // from the entry before. The first entry repeats the piece's own values. Pieces 7 and
            // 22 begin at the upper y, while 6, 8, 21 and 23 begin at the lower one.
            m.Pieces = new MapKitPiece[]
            {
                MK.P(0, -20.6360f, -9.7676f, 4.7170f, 2.4000f, -32.0054f, null, true),
                MK.P(0, -20.4134f, -8.8454f, 2.0000f, 0.6000f, -32.0054f, null, true),
                MK.P(0, -28.0000f, -11.1750f, 4.0000f, 11.3500f, 0.0000f, null, true),
                MK.P(0, -24.0000f, -12.1750f, 4.0000f, 9.3500f, 0.0000f, null, true),
                MK.P(0, -20.0000f, -13.4250f, 4.0000f, 6.8500f, 0.0000f, null, true),
                MK.P(0, -12.0000f, -14.8500f, 12.0000f, 4.0000f, 0.0000f, null, true),
                MK.P(0, -16.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, new[] {
                    MK.K(-16.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.0000f, 0), MK.K(-16.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(-16.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), MK.K(-16.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(-16.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), }, true),
                MK.P(0, -12.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, new[] {
                    MK.K(-12.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 1.0000f, 0), MK.K(-12.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(-12.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), MK.K(-12.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(-12.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), }, true),
                MK.P(0, -8.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, new[] {
                    MK.K(-8.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.0000f, 0), MK.K(-8.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(-8.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), MK.K(-8.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(-8.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), }, true),
                MK.P(0, 0.0000f, -10.1750f, 12.0000f, 13.3500f, 0.0000f, null, true),
                MK.P(0, -0.6000f, -2.9000f, 1.2000f, 1.2000f, 0.0000f, null, true),
                MK.P(0, -0.6000f, -1.7000f, 1.2000f, 1.2000f, 0.0000f, null, true),
                MK.P(0, -0.6000f, -0.5000f, 1.2000f, 1.2000f, 0.0000f, null, true),
                MK.P(0, -22.4400f, -7.0600f, 0.8800f, 0.8800f, 0.0000f, null, true),
                MK.P(0, -22.4400f, -6.1800f, 0.8800f, 0.8800f, 0.0000f, null, true),
                MK.P(0, 20.6360f, -9.7676f, 4.7170f, 2.4000f, 32.0054f, null, true),
                MK.P(0, 20.4134f, -8.8454f, 2.0000f, 0.6000f, 32.0054f, null, true),
                MK.P(0, 28.0000f, -11.1750f, 4.0000f, 11.3500f, 0.0000f, null, true),
                MK.P(0, 24.0000f, -12.1750f, 4.0000f, 9.3500f, 0.0000f, null, true),
                MK.P(0, 20.0000f, -13.4250f, 4.0000f, 6.8500f, 0.0000f, null, true),
                MK.P(0, 12.0000f, -14.8500f, 12.0000f, 4.0000f, 0.0000f, null, true),
                MK.P(0, 16.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, new[] {
                    MK.K(16.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.0000f, 0), MK.K(16.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(16.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), MK.K(16.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(16.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), }, true),
                MK.P(0, 12.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, new[] {
                    MK.K(12.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 1.0000f, 0), MK.K(12.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(12.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), MK.K(12.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(12.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), }, true),
                MK.P(0, 8.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, new[] {
                    MK.K(8.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.0000f, 0), MK.K(8.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(8.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), MK.K(8.0000f, -10.1750f, 4.0000f, 5.3500f, 0.0000f, 3.0000f, 0), MK.K(8.0000f, -14.1750f, 4.0000f, 5.3500f, 0.0000f, 1.4000f, 3), }, true),
                MK.P(0, 0.6000f, -2.9000f, 1.2000f, 1.2000f, 0.0000f, null, true),
                MK.P(0, 0.6000f, -1.7000f, 1.2000f, 1.2000f, 0.0000f, null, true),
                MK.P(0, 0.6000f, -0.5000f, 1.2000f, 1.2000f, 0.0000f, null, true),
                MK.P(0, 22.4400f, -7.0600f, 0.8800f, 0.8800f, 0.0000f, null, true),
                MK.P(0, 22.4400f, -6.1800f, 0.8800f, 0.8800f, 0.0000f, null, true),
            };
            // An empty array rather than null, since this map has no ropes.
            m.Ropes = new MapKitRope[0];
            // Four entries numbered 0 to 3 whose second argument alternates 0 and 1. Each pair
            // mirrors at x ±23.8 and ±4.4 with a shared y.
            m.Spawns = new MapKitSpawn[]
            {
                MK.S(0, 0, -23.8000f, -6.4000f), MK.S(1, 1, 23.8000f, -6.4000f),
                MK.S(2, 0, -4.4000f, -2.4000f), MK.S(3, 1, 4.4000f, -2.4000f),
            };
            // All ten entries share the same values apart from the first number and the name.
            // Entries 10 to 12 and 24 to 26, the three stacked pieces at x ±0.6, use "brk0".
            // Entries 13, 14, 27 and 28, the pieces at x ±22.44, use "brk1".
            m.Breaks = new MapKitBreakSpec[]
            {
                MK.Brk(10, 110.0000f, -1.0000f, "brk0", true, 1868214527u), 
                MK.Brk(11, 110.0000f, -1.0000f, "brk0", true, 1868214527u), 
                MK.Brk(12, 110.0000f, -1.0000f, "brk0", true, 1868214527u), 
                MK.Brk(13, 110.0000f, -1.0000f, "brk1", true, 1868214527u), 
                MK.Brk(14, 110.0000f, -1.0000f, "brk1", true, 1868214527u), 
                MK.Brk(24, 110.0000f, -1.0000f, "brk0", true, 1868214527u), 
                MK.Brk(25, 110.0000f, -1.0000f, "brk0", true, 1868214527u), 
                MK.Brk(26, 110.0000f, -1.0000f, "brk0", true, 1868214527u), 
                MK.Brk(27, 110.0000f, -1.0000f, "brk1", true, 1868214527u), 
                MK.Brk(28, 110.0000f, -1.0000f, "brk1", true, 1868214527u), 
            };
            // Numbers 1 and 16 match the pieces at x ±20.4134. The two entries differ only in name
            // and in the sign of the sixth argument, which is positive for the left piece and
            // negative for the right.
            m.Pads = new MapKitPad[]
            {
                MK.Pad(1, 249.0870f, 7.6910f, "pad0", 0.5000f, 218.6930f, 119.2380f, 0.2520f),
                MK.Pad(16, 249.0870f, 7.6910f, "pad1", 0.5000f, -218.6930f, 119.2380f, 0.2520f),
            };
            // The unnamed first entry is 480 by 269.9259, the same ratio as WidthPx to HeightPx
            // (480 × 911 / 1620 = 269.9259). Each "skin0" entry copies the values of piece 6, 7,
            // 8, 21, 22 or 23, the number given as its tenth argument; the other entries pass -1
            // there.
            m.Layers = new MapKitLayer[]
            {
                MK.L(0, null, 0f, 0f, 480.0000f, 269.9259f, 0f, 0, 571484927u, -1, 0, 0f, 0f, 0f),
                MK.L(1, "bg", 0f, 0f, 66.0000f, 39.7407f, 0f, 0, 4294967295u, -1, 0, 0f, 0f, 0f),
                MK.L(3, "paint", 0f, -8.3750f, 60.6000f, 17.5500f, 0f, 0, 4294967295u, -1, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", -16.0000f, -14.1750f, 4.0000f, 5.3500f, 0f, 0, 4294967295u, 6, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", -12.0000f, -10.1750f, 4.0000f, 5.3500f, 0f, 0, 4294967295u, 7, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", -8.0000f, -14.1750f, 4.0000f, 5.3500f, 0f, 0, 4294967295u, 8, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", 16.0000f, -14.1750f, 4.0000f, 5.3500f, 0f, 0, 4294967295u, 21, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", 12.0000f, -10.1750f, 4.0000f, 5.3500f, 0f, 0, 4294967295u, 22, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", 8.0000f, -14.1750f, 4.0000f, 5.3500f, 0f, 0, 4294967295u, 23, 0, 0f, 0f, 0f),
            };
            return m;
        }
    }
}
