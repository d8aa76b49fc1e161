/*
 * Generic policy that samples a noise table at x, y and draws a random T.
 */
namespace NORDEVEX
{
    public interface INoisePolicy<T>
    {
        public float Sample(float x, float y, INoiseTable<T> NoiseTable);
        public T GetRandom(URandom uRandom);
    }
}
