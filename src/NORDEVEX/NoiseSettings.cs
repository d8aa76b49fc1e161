using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Perlin placement of a prop family (PropData.noiseSetting): a cell gets a prop where the
    /// fractal noise at it reaches threshold. scale is the size of a noise feature in cells.
    /// </summary>
    [Serializable]
    public class NoiseSettings
    {
        public float scale = 8f;
        [Range(1, 8)]
        public int octaves = 1;
        [Range(0f, 1f)]
        public float persistence = 0.5f;
        public float lacunarity = 2f;
        public Vector2 offset;
        [Range(0f, 1f)]
        public float threshold = 0.5f;
    }
}
