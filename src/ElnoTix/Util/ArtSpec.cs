/*
 * Holds a fixed table of layered card artwork keyed by a string label, where each card maps to an
 * ordered array of layers. Each layer gives an image file name, X and Y offsets, a Z value, and a
 * width and height.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElnoTix.Util
{
    internal static partial class ArtSpec
    {
        /// <summary>
        /// Within each card the layers are listed with Z rising from -20 to -5 in steps of 5. The
        /// last layer has a null file name and carries the CardsBanner kind instead, with identical
        /// values in both cards.
        /// </summary>
        internal static readonly Dictionary<string, ArtSpec.Layer[]> Cards = new Dictionary<string, ArtSpec.Layer[]>
        {
            {
                "R.E.V.", new ArtSpec.Layer[]
                {
                    new ArtSpec.Layer("desert-backdrop.png",              X:    0f, Y:    4f, Z: -20f, W: 153.45f, H: 155f),
                    new ArtSpec.Layer("dash-border2.png",                 X:    0f, Y:    0f, Z: -15f, W: 185f,    H: 275f),
                    new ArtSpec.Layer("rev-on-chair.png",                 X:    0f, Y:   -7f, Z: -10f, W: 153.45f, H: 140f),
                    new ArtSpec.Layer(null, ArtSpec.LayerKind.CardsBanner, X:    0f, Y:  115f, Z: -5f,  W: 153.45f, H: 45f),
                }
            },
            {
                "E.F.K.", new ArtSpec.Layer[]
                {
                    new ArtSpec.Layer("stambullets-backdrop.png",         X:    0f, Y:    1f, Z: -20f, W: 153.45f, H: 162f),
                    new ArtSpec.Layer("dash-border-EFK.png",              X:    1f, Y:    1f, Z: -15f, W: 181f,    H: 271f),
                    new ArtSpec.Layer("efk-on-chair.png",                 X:  -24f, Y:    0f, Z: -10f, W: 153.45f, H: 112f),
                    new ArtSpec.Layer(null, ArtSpec.LayerKind.CardsBanner, X:    0f, Y:  115f, Z: -5f,  W: 153.45f, H: 45f),
                }
            },
        };
    }
}
