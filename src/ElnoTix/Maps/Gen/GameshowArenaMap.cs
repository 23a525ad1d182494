/*
 * Builds the data for one fixed arena map whose layout is mirrored left to right about x = 0. A
 * single Build call fills a new MapKitMap with solid pieces (a few with keyframe lists), ropes,
 * spawn points and visual layers, all made through the MK helper factories, and returns it. The
 * arrays are linked by position and index: type-4 layers point at entries of Pieces by index, and
 * the header's reference values repeat the ground piece. Nothing is kept between calls.
 */
using UnityEngine;

namespace ElnoTix.Maps.Gen
{
    [MapKitData]
    internal static class GameshowArenaMap
    {
        /// <summary>
        /// Takes no input and creates the map and all four of its arrays inside the call, so each
        /// caller gets its own arrays to change.
        /// </summary>
        internal static MapKitMap Build()
        {
            // RefObject 0 and RefX/RefY (0, -18) repeat the index and position of the GROUND
            // piece, the first entry of Pieces. ObjectCount 68 equals the 54 pieces, 8 ropes and 6
            // spawns below added together. If any of these arrays gains or loses entries, this
            // number no longer matches that sum. ViewportPx is the same as HeightPx.
            var m = new MapKitMap
            {
                Key = "gameshow_arena",
                Id = "lel.gv.gameshow_arena.v1",
                Name = "Showdown Plaza",
                DressId = null,
                WidthPx = 1920,
                HeightPx = 1080,
                ViewportPx = 1080,
                ObjectCount = 68,
                RefObject = 0,
                RefX = 0f,
                RefY = -18f,
                HideThemeParticles = true,
            };
            // Order matters here because type-4 layers name pieces by index. Indices 0 and 25–29
            // sit at x = 0, 1–24 form the left half, and 30–53 repeat 1–24 in the same order with
            // x negated. Inserting a piece shifts every later index and breaks those links. In
            // each keyframe list, the first MK.K repeats the piece's own position and size with 1f
            // as its sixth argument. BROADCAST-CONSOLE and PODIUM share the sixth-argument
            // sequence 1, 2, 4.5, 2, 4.5 and the same 12-unit rise (-12.4 to -0.4, and -10.8 to
            // 1.2). Their vertical gap of 1.6 is therefore the same at every key. The two
            // TOWER-CAP lists step out symmetrically around x = ±26.5, by 2.1723 and then 3.0343
            // to each side.
            m.Pieces = new MapKitPiece[]
            {
                MK.P(0,0f,-18f,71.1f,4f,0f,null, z: true), // GROUND
                MK.P(0,-30.775f,-12.1f,9.55f,0.6f,0f,null, z: true), // STEP-1
                MK.P(0,-26.25f,-7.9f,9.5f,0.6f,0f,null, z: true), // STEP-2
                MK.P(0,-30.775f,-3.7f,9.55f,0.6f,0f,null, z: true), // STEP-3
                MK.P(0,-26.25f,0.5f,9.5f,0.6f,0f,null, z: true), // STEP-4
                MK.P(0,-32.775f,4.7f,5.55f,0.6f,0f,null, z: true), // STEP-5
                MK.P(0,-18.4f,-7.1f,1f,12.2f,0f,null, z: true), // FENCE-POST-1
                MK.P(0,-14.2f,-7.1f,1f,12.2f,0f,null, z: true), // FENCE-POST-2
                MK.P(0,-9f,-8.3f,3f,0.6f,0f,null, z: true), // FENCE-BEAM-1
                MK.P(0,-9f,-0.3f,3f,0.6f,0f,null, z: true), // FENCE-BEAM-2
                MK.P(0,-7f,4.3f,3f,0.6f,0f,null, z: true), // FENCE-BEAM-3
                MK.P(0,-23.5f,3.65f,2.6f,0.5f,0f,new[]{MK.K(-23.5f,3.65f,2.6f,0.5f,0f,1f), MK.K(-23.5f,3.65f,2.6f,0.5f,0f,1.3f), MK.K(-10.3f,8.35f,2.6f,0.5f,0f,3.6f,3), MK.K(-10.3f,8.35f,2.6f,0.5f,0f,1.3f), MK.K(-23.5f,3.65f,2.6f,0.5f,0f,3.6f,3)}, z: true), // BLIMP-STAND
                MK.P(0,-26.5f,8.9f,3.6f,0.6f,0f,new[]{MK.K(-26.5f,8.9f,3.6f,0.6f,0f,1f), MK.K(-24.3277f,9.1967f,3.6f,0.6f,0f,0.9f), MK.K(-23.4657f,9.4898f,3.6f,0.6f,0f,0.9f,2), MK.K(-24.3277f,9.1967f,3.6f,0.6f,0f,0.9f,1), MK.K(-26.5f,8.9f,3.6f,0.6f,0f,0.9f), MK.K(-28.6723f,9.1967f,3.6f,0.6f,0f,0.9f), MK.K(-29.5343f,9.4898f,3.6f,0.6f,0f,0.9f,2), MK.K(-28.6723f,9.1967f,3.6f,0.6f,0f,0.9f,1), MK.K(-26.5f,8.9f,3.6f,0.6f,0f,0.9f)}, z: true), // TOWER-CAP
                MK.P(0,-16.5f,9.25f,3f,0.5f,0f,null, z: true), // SPEAKER
                MK.P(3,-30f,-10.99f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-1
                MK.P(3,-30f,-9.38f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-2
                MK.P(3,-29f,-2.59f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-3
                MK.P(3,-29f,-0.98f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-4
                MK.P(3,-22.6f,-6.39f,1f,2.4f,0f,null, z: true), // RED-BOLLARD
                MK.P(3,-29.6f,-6.79f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-5
                MK.P(3,-29.6f,-5.18f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-6
                MK.P(3,-23.5f,-15.29f,1.4f,1.4f,0f,null, z: true), // RED-SEAT-7
                MK.P(3,-30.3f,1.51f,1.4f,1.4f,0f,null, z: true), // RED-SEAT-8
                MK.P(3,-16.3f,-0.74f,5.2f,0.5f,0f,null, z: true), // RED-PROP
                MK.P(3,-11.5f,-15.44f,2.4f,1.1f,0f,null, z: true), // GIFT-BOX
                MK.P(0,0f,-12.4f,8f,0.8f,0f,new[]{MK.K(0f,-12.4f,8f,0.8f,0f,1f), MK.K(0f,-12.4f,8f,0.8f,0f,2f), MK.K(0f,-0.4f,8f,0.8f,0f,4.5f,3), MK.K(0f,-0.4f,8f,0.8f,0f,2f), MK.K(0f,-12.4f,8f,0.8f,0f,4.5f,3)}, z: true), // BROADCAST-CONSOLE
                MK.P(0,0f,-10.8f,1.4f,2.4f,0f,new[]{MK.K(0f,-10.8f,1.4f,2.4f,0f,1f), MK.K(0f,-10.8f,1.4f,2.4f,0f,2f), MK.K(0f,1.2f,1.4f,2.4f,0f,4.5f,3), MK.K(0f,1.2f,1.4f,2.4f,0f,2f), MK.K(0f,-10.8f,1.4f,2.4f,0f,4.5f,3)}, z: true), // PODIUM
                MK.P(2,0f,-15.29f,1.4f,1.4f,0f,null, z: true), // PODIUM-SEAT
                MK.P(0,0f,8.7f,13f,0.6f,0f,null, z: true), // JUMBO-BEAM
                MK.P(3,0f,9.26f,5.6f,0.5f,0f,null, z: true), // JUMBOTRON
                MK.P(0,30.775f,-12.1f,9.55f,0.6f,0f,null, z: true), // STEP-1
                MK.P(0,26.25f,-7.9f,9.5f,0.6f,0f,null, z: true), // STEP-2
                MK.P(0,30.775f,-3.7f,9.55f,0.6f,0f,null, z: true), // STEP-3
                MK.P(0,26.25f,0.5f,9.5f,0.6f,0f,null, z: true), // STEP-4
                MK.P(0,32.775f,4.7f,5.55f,0.6f,0f,null, z: true), // STEP-5
                MK.P(0,18.4f,-7.1f,1f,12.2f,0f,null, z: true), // FENCE-POST-1
                MK.P(0,14.2f,-7.1f,1f,12.2f,0f,null, z: true), // FENCE-POST-2
                MK.P(0,9f,-8.3f,3f,0.6f,0f,null, z: true), // FENCE-BEAM-1
                MK.P(0,9f,-0.3f,3f,0.6f,0f,null, z: true), // FENCE-BEAM-2
                MK.P(0,7f,4.3f,3f,0.6f,0f,null, z: true), // FENCE-BEAM-3
                MK.P(0,23.5f,3.65f,2.6f,0.5f,0f,new[]{MK.K(23.5f,3.65f,2.6f,0.5f,0f,1f), MK.K(23.5f,3.65f,2.6f,0.5f,0f,1.3f), MK.K(10.3f,8.35f,2.6f,0.5f,0f,3.6f,3), MK.K(10.3f,8.35f,2.6f,0.5f,0f,1.3f), MK.K(23.5f,3.65f,2.6f,0.5f,0f,3.6f,3)}, z: true), // BLIMP-STAND
                MK.P(0,26.5f,8.9f,3.6f,0.6f,0f,new[]{MK.K(26.5f,8.9f,3.6f,0.6f,0f,1f), MK.K(24.3277f,9.1967f,3.6f,0.6f,0f,0.9f), MK.K(23.4657f,9.4898f,3.6f,0.6f,0f,0.9f,2), MK.K(24.3277f,9.1967f,3.6f,0.6f,0f,0.9f,1), MK.K(26.5f,8.9f,3.6f,0.6f,0f,0.9f), MK.K(28.6723f,9.1967f,3.6f,0.6f,0f,0.9f), MK.K(29.5343f,9.4898f,3.6f,0.6f,0f,0.9f,2), MK.K(28.6723f,9.1967f,3.6f,0.6f,0f,0.9f,1), MK.K(26.5f,8.9f,3.6f,0.6f,0f,0.9f)}, z: true), // TOWER-CAP
                MK.P(0,16.5f,9.25f,3f,0.5f,0f,null, z: true), // SPEAKER
                MK.P(3,30f,-10.99f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-1
                MK.P(3,30f,-9.38f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-2
                MK.P(3,29f,-2.59f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-3
                MK.P(3,29f,-0.98f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-4
                MK.P(3,22.6f,-6.39f,1f,2.4f,0f,null, z: true), // RED-BOLLARD
                MK.P(3,29.6f,-6.79f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-5
                MK.P(3,29.6f,-5.18f,1.2f,1.6f,0f,null, z: true), // RED-SEAT-6
                MK.P(3,23.5f,-15.29f,1.4f,1.4f,0f,null, z: true), // RED-SEAT-7
                MK.P(3,30.3f,1.51f,1.4f,1.4f,0f,null, z: true), // RED-SEAT-8
                MK.P(3,16.3f,-0.74f,5.2f,0.5f,0f,null, z: true), // RED-PROP
                MK.P(3,11.5f,-15.44f,2.4f,1.1f,0f,null, z: true), // GIFT-BOX
            };
            // The first four ropes are on the left and the last four repeat them with every x
            // negated. Two ropes end at (∓23.5, 3.75), which is 0.1 above the BLIMP-STAND's
            // starting centre of 3.65. Their other ends sit 0.75 above the centres of the "post"
            // layers at the same x: 1.7538 + 0.75 = 2.5038 and 9.053 + 0.75 = 9.803. The vertical
            // ropes at x = ∓27.8 and ∓25.2 run from y 17 down to 8.9, the TOWER-CAP's y. Each lies
            // within 1.3 of the cap's x of ∓26.5, which is less than half of its 3.6 width.
            m.Ropes = new MapKitRope[]
            {
                MK.R(-27f, 2.5038f, -23.5f, 3.75f), // GUY-WIRE
                MK.R(-6.5f, 9.803f, -23.5f, 3.75f), // GUY-WIRE
                MK.R(-27.8f, 17f, -27.8f, 8.9f), // GUY-WIRE
                MK.R(-25.2f, 17f, -25.2f, 8.9f), // GUY-WIRE
                MK.R(27f, 2.5038f, 23.5f, 3.75f), // GUY-WIRE
                MK.R(6.5f, 9.803f, 23.5f, 3.75f), // GUY-WIRE
                MK.R(27.8f, 17f, 27.8f, 8.9f), // GUY-WIRE
                MK.R(25.2f, 17f, 25.2f, 8.9f), // GUY-WIRE
            };
            // The six spawns come in pairs with the same y and opposite x. The first argument
            // counts 0 to 5. The second argument is 0 for every spawn with negative x and 1 for
            // every spawn with positive x.
            m.Spawns = new MapKitSpawn[]
            {
                MK.S(0,0,-31f,-14.9f), MK.S(1,1,31f,-14.9f), MK.S(2,0,-26.5f,-6.5f), MK.S(3,1,26.5f,-6.5f), MK.S(4,0,-28.4f,1.9f), MK.S(5,1,28.4f,1.9f),
            };
            // The first layer's 568.8889 × 320 has the same 16:9 ratio as 1920 × 1080, since 320 ×
            // 16 / 9 ≈ 568.8889. Type-1 layers after "bg" get ids 100–123 in order. Each odd id is
            // the mirror of the id before it: x is negated, and so are the width argument and,
            // where non-zero, the twelfth argument (for example 16f and -16f). Each type-4 "skin"
            // layer copies the position and size of one piece, and its tenth argument is that
            // piece's index. For example, skin7 at (0, -12.4, 8, 0.8) points to 25,
            // BROADCAST-CONSOLE. Unlike the type-1 layers, mirrored skins keep a positive width.
            // For moving pieces (11, 25, 26, 40), the skin copies the start position, which is
            // also the first keyframe.
            m.Layers = new MapKitLayer[]
            {
                MK.L(0,null,0f,0f,568.8889f,320.0f,0f,0,117839615u),
                MK.L(1,"bg",0,0,77.1111f,46f),
                MK.L(1,"search",-27,-13.5f,8,44,0,100,4294967244u,-1,3,16f,9f,0f), MK.L(1,"search",27,-13.5f,-8,44,0,101,4294967244u,-1,3,-16f,9f,0f), MK.L(1,"search",-12,-13.5f,8,44,0,102,4294967193u,-1,3,12f,11f,2f), MK.L(1,"search",12,-13.5f,-8,44,0,103,4294967193u,-1,3,-12f,11f,2f), // LANE SEARCH LIGHTS
                MK.L(1,"jumbotron",0,15,15,7.5f,0,104,4294967198u,-1,6,0.01f,4f,0f), // CEILING JUMBOTRON
                MK.L(1,"holo",0,4.6f,5.6f,5.6f,0,105,4294967180u,-1,1,25,0,0), // GIANT HOLOGRAM
                MK.L(1,"star",-33.2f,-9.6f,2.2f,2.2f,0,106,4294967295u,-1,4,0.3f,1.7f,0f), MK.L(1,"star",33.2f,-9.6f,-2.2f,2.2f,0,107,4294967295u,-1,4,0.3f,1.7f,0f), // HANGING NEON STARS
                MK.L(1,"diamond",-24,-1.2f,1.8f,2.2f,0,108,4294967295u,-1,4,0.25f,2.3f,0.4f), MK.L(1,"diamond",24,-1.2f,-1.8f,2.2f,0,109,4294967295u,-1,4,0.25f,2.3f,0.4f), // HANGING NEON DIAMONDS
                MK.L(1,"chevrons",-27.8f,-14.2f,3,1.4f,0,110,4294967295u,-1,4,0.35f,1.1f,0.2f), MK.L(1,"chevrons",27.8f,-14.2f,-3,1.4f,0,111,4294967295u,-1,4,0.35f,1.1f,0.2f), // WALL CHEVRON LIGHTS
                MK.L(1,"zigzag",-33,2.9f,3,1.4f,0,112,4294967295u,-1,4,0.3f,2.9f,0.7f), MK.L(1,"zigzag",33,2.9f,-3,1.4f,0,113,4294967295u,-1,4,0.3f,2.9f,0.7f), // STEP LIGHT STRIPS
                MK.L(1,"coins",-24.6f,-5.6f,1.8f,2.4f,0,114,4294967295u,-1,6,0.06f,1.6f,0f), MK.L(1,"coins",24.6f,-5.6f,-1.8f,2.4f,0,115,4294967295u,-1,6,0.06f,1.6f,0f), // GLOWING COIN DRIFT
                MK.L(1,"flood",-4.2f,6.9f,3.8f,4.4f,0,116,4294967270u,-1,4,0.08f,3.1f,0f), MK.L(1,"flood",4.2f,6.9f,-3.8f,4.4f,0,117,4294967270u,-1,4,0.08f,3.1f,0f), // SPOTLIGHT FLOODS
                MK.L(1,"drone",-15,13,2,1,0,118,4294967295u,-1,2,0.5f,3.4f,0),
                MK.L(1,"drone",15,13,-2,1,0,119,4294967295u,-1,2,0.5f,3.4f,0),
                MK.L(1,"post",-27.0000f,1.7538f,1.0000f,3.2000f,0,120,4294967295u), MK.L(1,"post",27.0000f,1.7538f,-1.0000f,3.2000f,0,121,4294967295u), MK.L(1,"post",-6.5000f,9.0530f,1.0000f,3.2000f,0,122,4294967295u), MK.L(1,"post",6.5000f,9.0530f,-1.0000f,3.2000f,0,123,4294967295u),
                MK.L(3,"paint",0,-5.25f,71.7f,30.1f),
                MK.L(4,"skin0",-23.5000f,3.6500f,2.6000f,0.5000f,0,0,4294967295u,11,0,0f,0f,0f), MK.L(4,"skin1",-26.5000f,8.9000f,3.6000f,0.6000f,0,0,4294967295u,12,0,0f,0f,0f), MK.L(4,"skin2",-30.0000f,-10.9900f,1.2000f,1.6000f,0,0,4294967295u,14,0,0f,0f,0f), MK.L(4,"skin2",-30.0000f,-9.3800f,1.2000f,1.6000f,0,0,4294967295u,15,0,0f,0f,0f), MK.L(4,"skin2",-29.0000f,-2.5900f,1.2000f,1.6000f,0,0,4294967295u,16,0,0f,0f,0f), MK.L(4,"skin2",-29.0000f,-0.9800f,1.2000f,1.6000f,0,0,4294967295u,17,0,0f,0f,0f), MK.L(4,"skin3",-22.6000f,-6.3900f,1.0000f,2.4000f,0,0,4294967295u,18,0,0f,0f,0f), MK.L(4,"skin2",-29.6000f,-6.7900f,1.2000f,1.6000f,0,0,4294967295u,19,0,0f,0f,0f), MK.L(4,"skin2",-29.6000f,-5.1800f,1.2000f,1.6000f,0,0,4294967295u,20,0,0f,0f,0f), MK.L(4,"skin4",-23.5000f,-15.2900f,1.4000f,1.4000f,0,0,4294967295u,21,0,0f,0f,0f), MK.L(4,"skin4",-30.3000f,1.5100f,1.4000f,1.4000f,0,0,4294967295u,22,0,0f,0f,0f), MK.L(4,"skin5",-16.3000f,-0.7400f,5.2000f,0.5000f,0,0,4294967295u,23,0,0f,0f,0f), MK.L(4,"skin6",-11.5000f,-15.4400f,2.4000f,1.1000f,0,0,4294967295u,24,0,0f,0f,0f), MK.L(4,"skin7",0.0000f,-12.4000f,8.0000f,0.8000f,0,0,4294967295u,25,0,0f,0f,0f), MK.L(4,"skin8",0.0000f,-10.8000f,1.4000f,2.4000f,0,0,4294967295u,26,0,0f,0f,0f), MK.L(4,"skin9",0.0000f,-15.2900f,1.4000f,1.4000f,0,0,4294967295u,27,0,0f,0f,0f), MK.L(4,"skin10",0.0000f,9.2600f,5.6000f,0.5000f,0,0,4294967295u,29,0,0f,0f,0f), MK.L(4,"skin0",23.5000f,3.6500f,2.6000f,0.5000f,0,0,4294967295u,40,0,0f,0f,0f), MK.L(4,"skin1",26.5000f,8.9000f,3.6000f,0.6000f,0,0,4294967295u,41,0,0f,0f,0f), MK.L(4,"skin2",30.0000f,-10.9900f,1.2000f,1.6000f,0,0,4294967295u,43,0,0f,0f,0f), MK.L(4,"skin2",30.0000f,-9.3800f,1.2000f,1.6000f,0,0,4294967295u,44,0,0f,0f,0f), MK.L(4,"skin2",29.0000f,-2.5900f,1.2000f,1.6000f,0,0,4294967295u,45,0,0f,0f,0f), MK.L(4,"skin2",29.0000f,-0.9800f,1.2000f,1.6000f,0,0,4294967295u,46,0,0f,0f,0f), MK.L(4,"skin3",22.6000f,-6.3900f,1.0000f,2.4000f,0,0,4294967295u,47,0,0f,0f,0f), MK.L(4,"skin2",29.6000f,-6.7900f,1.2000f,1.6000f,0,0,4294967295u,48,0,0f,0f,0f), MK.L(4,"skin2",29.6000f,-5.1800f,1.2000f,1.6000f,0,0,4294967295u,49,0,0f,0f,0f), MK.L(4,"skin4",23.5000f,-15.2900f,1.4000f,1.4000f,0,0,4294967295u,50,0,0f,0f,0f), MK.L(4,"skin4",30.3000f,1.5100f,1.4000f,1.4000f,0,0,4294967295u,51,0,0f,0f,0f), MK.L(4,"skin5",16.3000f,-0.7400f,5.2000f,0.5000f,0,0,4294967295u,52,0,0f,0f,0f), MK.L(4,"skin6",11.5000f,-15.4400f,2.4000f,1.1000f,0,0,4294967295u,53,0,0f,0f,0f),
                MK.L(5,"confetti",0,4f,66f,30f,0,0,4294967104u,-1,2,1.2f,7f,0f),
            };
            // All four arrays (pieces, ropes, spawns and layers) are assigned before the map is
            // returned.
            return m;
        }
    }
}
