using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Samples fractal Perlin noise (0..1) on the prop grid by NoiseSettings. Init draws a random
    /// offset per octave, so each room gets its own pattern.
    /// </summary>
    public class NoiseGenerator
    {
        private readonly NoiseSettings _settings;
        private Vector2[] _octaveOffsets;

        public NoiseGenerator(NoiseSettings settings)
        {
            _settings = settings ?? new NoiseSettings();
        }

        public void Init(URandom random)
        {
            var octaves = Mathf.Max(1, _settings.octaves);
            _octaveOffsets = new Vector2[octaves];
            for (var i = 0; i < octaves; i++)
            {
                _octaveOffsets[i] = new Vector2(random.NextFloat(-10000f, 10000f), random.NextFloat(-10000f, 10000f)) + _settings.offset;
            }
        }

        // value is the noise at the cell; true when it reaches the threshold.
        public bool Generate(Vector2 position, ref float value)
        {
            var scale = _settings.scale > 0f ? _settings.scale : 1f;
            var amplitude = 1f;
            var frequency = 1f;
            var noise = 0f;
            var maxAmplitude = 0f;
            foreach (var octaveOffset in _octaveOffsets)
            {
                var sample = position / scale * frequency + octaveOffset;
                noise += Mathf.PerlinNoise(sample.x, sample.y) * amplitude;
                maxAmplitude += amplitude;
                amplitude *= _settings.persistence;
                frequency *= _settings.lacunarity;
            }

            value = maxAmplitude > 0f ? noise / maxAmplitude : 0f;
            return value >= _settings.threshold;
        }
    }
}
