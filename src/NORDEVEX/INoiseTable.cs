/*
 * Generic table: Init with a size and a random source, a noise lookup and a cell fetch.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface INoiseTable<T>
    {
        void Init(int InSize, URandom uRandom);
        float GetNoise(float u, float v);
        NoiseTableCell<T> GetCell(float x, float y);
    }
}
