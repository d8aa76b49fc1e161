/*
 * Wraps a double so the time until the next cast keeps double precision.
 */
namespace NORDEVEX
{
    public struct CastingStamp
    {
        public double lifetimeToNextCasting;
    }
}
